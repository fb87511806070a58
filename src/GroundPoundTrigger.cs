/*
 * A surface that raises onEnter when the player ground-pounds onto it, or on any qualifying
 * contact if touchOnly is set. It records state 1 with LevelController. With singleFire, state 1
 * disables the component, so restoring that state also blocks further firing.
 */
using System.Linq;
using Selmenex;
using UnityEngine;
using UnityEngine.Events;

public class GroundPoundTrigger : MonoBehaviour, ILevelStateObject
{
    public UnityEvent onEnter;

    public bool singleFire = true;

    public bool touchOnly;
    #region States
    public int id { get; set; }
    public int state { get; private set; }
    
    /// <summary>
    /// `record` controls whether the change is reported to LevelController.
    /// </summary>
    public void SetState(int state, bool record)
    {
        this.state = state;
        if (singleFire && state == 1)
        {
            enabled = false;
        }
        if (record)
        {
            LevelController.instance.RecordStateObject(this);
        }
    }
    #endregion

    private void OnCollisionStay2D(Collision2D collision)
    {
        // Unity still sends collision callbacks to disabled components, so the enabled flag is
        // checked by hand.
        if (!enabled)
            return;

        var pp = collision.gameObject.GetComponent<Player>();
        if (!pp)
        {
            return;
        }

        // Requires at least one contact with a downward-pointing normal. Other contacts are
        // ignored.
        if (!collision.contacts.Any(c => c.normal.y < 0))
        {
            return;
        }

        // JustPounded is accepted alongside IsGroundPounding.
        if (touchOnly || pp.IsGroundPounding || pp.JustPounded)
        {
            onEnter.Invoke();
            SetState(1, true);
        }
    }

    GameObject ILevelStateObject.gameObject
    {
        get { return gameObject; }
    }
}
