/*
 * Counts calls to IncrementCount, shows the count and its target on SpriteNumber displays, and
 * fires events once the count reaches maxCount. SetState is the single path that stores and
 * displays the count, so increments and restored states look the same. runCallbackOnLevelReset
 * moves onCountReached into SetState so that restored states fire it too.
 */
using UnityEngine;
using UnityEngine.Events;

public class CounterTrigger : MonoBehaviour, ILevelStateObject
{
    public UnityEvent onCountReached;

    [Tooltip("These callbacks don't get called on Level Reset even if runCallbackOnLevelReset is true")]
    public UnityEvent onCountReachedNeverOnReset;

    public bool runCallbackOnLevelReset;

    public int maxCount = 4;
    public SpriteNumber count;
    public SpriteNumber max;

    public SpriteNumber[] duplicateCount;
    public SpriteNumber[] duplicateMax;

    int _count;

    public int id { get; set; }
    public int state { get; set; }
    GameObject ILevelStateObject.gameObject => gameObject;

    private void Start()
    {
        count.SetNumber(_count);
        max.SetNumber(maxCount);

        if (duplicateCount != null)
        {
            foreach (SpriteNumber number in duplicateCount)
            {
                number.SetNumber(_count);
            }
        }

        if (duplicateMax != null)
        {
            foreach (SpriteNumber number in duplicateMax)
            {
                number.SetNumber(maxCount);
            }
        }
    }

    public void IncrementCount()
    {
        _count++;
        SetState(_count, true);

        // Fires on every increment at or past maxCount; with maxCount 4 the fourth and any later
        // calls fire.
        if (_count >= maxCount)
        {
            onCountReachedNeverOnReset?.Invoke();

            // When runCallbackOnLevelReset is set, SetState above has already fired
            // onCountReached, so it is skipped here to avoid a second call.
            if (!runCallbackOnLevelReset)
            {
                onCountReached?.Invoke();
            }
        }
    }

    public void SetState(int state, bool record)
    {
        _count = state;
        this.state = _count;

        count.SetNumber(_count);
        max.SetNumber(maxCount);

        if (duplicateCount != null)
        {
            foreach (SpriteNumber number in duplicateCount)
            {
                number.SetNumber(_count);
            }
        }

        if (duplicateMax != null)
        {
            foreach (SpriteNumber number in duplicateMax)
            {
                number.SetNumber(maxCount);
            }
        }

        // Records only when asked to and a LevelController exists.
        if (record && Selmenex.LevelController.instance)
        {
            Selmenex.LevelController.instance.RecordStateObject(this);
        }

        if (runCallbackOnLevelReset)
        {
            if (_count >= maxCount)
            {
                onCountReached.Invoke();
            }
        }
    }
}
