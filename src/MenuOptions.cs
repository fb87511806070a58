using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Vertical option list of a menu screen, read from the screen's controller while it is ready.
/// Up and down move the selector (wrapping, 0.5 s before a held stick repeats), Submit runs
/// onSelect[i] of option i, so both arrays must stay the same length and order.
/// </summary>
public class MenuOptions : MonoBehaviour
{
    public ScreenState parentScreenState;
    public Transform[] options;
    public UnityEvent[] onSelect;
    public Transform selector;

    public Transform selectedMenuOption => options[_selected];

    private int _selected;
    private float _holdTimer;
    private float _lastInput;
    private bool _holding;

    private void OnEnable()
    {
        _selected = 0;
        UpdateSelector();
    }

    private void Update()
    {
        if (!parentScreenState.ready) return;
        Rewired.Player controller = parentScreenState.controller;

        float v = controller.GetAxis("Vertical");
        if (v != 0f)
        {
            // Same repeat as the title menu: at once, then after 0.5 s every 1/30 s.
            if (!_holding || Mathf.Sign(v) != Mathf.Sign(_lastInput))
            {
                _holding = true;
                MoveSelection((int)Mathf.Sign(v));
                _holdTimer = 0.5f;
            }
            else if (_holdTimer > 0)
            {
                _holdTimer -= Time.unscaledDeltaTime;
            }
            else
            {
                MoveSelection((int)Mathf.Sign(v));
                _holdTimer = 0.0333f;
            }
        }
        else
        {
            _holding = false;
        }
        _lastInput = v;

        if (controller.GetButtonDown("Submit"))
        {
            onSelect[_selected].Invoke();
        }
    }

    private void MoveSelection(int direction)
    {
        // Up (positive) moves to a lower index.
        _selected = (options.Length + _selected - direction) % options.Length;
        UpdateSelector();
    }

    private void UpdateSelector()
    {
        selector.position = new Vector2(selector.position.x, options[_selected].position.y);
    }
}
