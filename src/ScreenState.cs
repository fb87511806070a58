using System.Collections;
using Rewired;
using UnityEngine;

/// <summary>
/// Base of the menu screens. Screens hand control over by activating each other's GameObjects;
/// ReadyUpdate runs from the frame after the screen was enabled, so the press that opened it is
/// not read again, and stops while it hides.
/// </summary>
public class ScreenState : MonoBehaviour
{
    protected Rewired.Player _controller;
    public Rewired.Player controller => _controller;

    public bool ready => !_hiding && Time.frameCount > _enabledFrame;

    private int _enabledFrame;
    private bool _hiding;

    protected virtual void Start()
    {
        _controller = ReInput.players.GetSystemPlayer();
    }

    public virtual void OnEnable()
    {
        _enabledFrame = Time.frameCount;
        _hiding = false;
        transform.localScale = Vector3.one;
    }

    private void Update()
    {
        if (ready) ReadyUpdate();
    }

    public virtual void ReadyUpdate()
    {
    }

    /// <summary>
    /// Hides this screen, then shows nextState. The old screen stays active until then, so the
    /// screen beneath (the pause menu) does not read the same Cancel press.
    /// </summary>
    public void GoToState(GameObject nextState)
    {
        StartCoroutine(GoToStateRoutine(nextState));
    }

    private IEnumerator GoToStateRoutine(GameObject nextState)
    {
        yield return StartCoroutine(Hide());
        nextState.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shrinks the screen to nothing over 0.1 s of unscaled time, as the pause menu appears in
    /// reverse; input stops at once.
    /// </summary>
    public IEnumerator Hide()
    {
        _hiding = true;
        float timer = 0;
        float time = 0.1f;
        Vector3 start = transform.localScale;
        while (timer < time)
        {
            timer += Time.unscaledDeltaTime;
            transform.localScale = Vector3.Lerp(start, Vector3.zero, TweenTools.SmoothStart(timer / time));
            yield return null;
        }
        transform.localScale = Vector3.zero;
    }
}
