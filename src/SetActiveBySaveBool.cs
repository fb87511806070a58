/*
 * Shows or hides its GameObject from a save value. Awake evaluates once and, unless onAwakeOnly is
 * set, subscribes to SaveGameManager's onSave so the check reruns after each save; OnDestroy
 * removes that subscription. Nothing happens when SaveGameManager.instance is absent at Awake.
 */
using UnityEngine;

public class SetActiveBySaveBool : MonoBehaviour
{
    #region Fields
    public string key;
    public bool activeIfTrue = true;
    public bool onAwakeOnly;
    #endregion

    #region Lifecycle
    void Awake()
    {
        if(SaveGameManager.instance)
        {
            if (!onAwakeOnly)
            {
                // The subscription remains while the object is inactive, so a later save can make
                // a hidden object visible again.
                SaveGameManager.instance.onSave += CheckSave;
            }

            CheckSave();
        }
    }

    private void CheckSave()
    {
        // With activeIfTrue false the result is inverted, so the object shows when the value is
        // false.
        gameObject.SetActive(Evaluate(key, activeIfTrue));
    }

    void OnDestroy()
    {
        if (SaveGameManager.instance && !onAwakeOnly)
        {
            SaveGameManager.instance.onSave -= CheckSave;
        }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Five keys read fields of the active slot directly; every other key goes through
    /// SaveGameManager.GetBool. E.g. key "GameBeaten" with boolComparison false on a beaten game
    /// returns false, hiding the object.
    /// </summary>
    private bool Evaluate(string key, bool boolComparison = true)
    {
        switch (key)
        {
            case "Player.AllowDoubleJump":
                {
                    return SaveGameManager.activeSlot.allowDoubleJump == boolComparison;
                }

            case "Player.AllowGroundPound":
                {
                    return SaveGameManager.activeSlot.allowGroundPound == boolComparison;
                }

            case "Player.AllowSideDash":
                {
                    return SaveGameManager.activeSlot.allowSideDash == boolComparison;
                }

            case "Player.AllowRocketBoost":
                {
                    return SaveGameManager.activeSlot.allowRocketBoost == boolComparison;
                }

            case "GameBeaten":
                {
                    return SaveGameManager.activeSlot.gameBeaten == boolComparison;
                }

            default:
                {
                    return SaveGameManager.GetBool(key) == boolComparison;
                }
        }
    }
    #endregion
}
