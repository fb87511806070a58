/*
 * On Start, moves the object to the first ConditionPosition in array order whose conditions pass,
 * then stops; if none pass, it stays where it is.
 */
using System;
using System.Linq;
using Selmenex;
using UnityEngine;

public class SetPositionBasedOnSave : MonoBehaviour
{
    #region Fields
    public ConditionPosition[] conditionPositions;

    #endregion     

    #region Lifecycle

    void Start()
    {
        foreach (var p in conditionPositions)
        {
            // With or set, any passing condition is enough, otherwise all must pass; an empty
            // conditions array fails with or and passes without it.
            if (
                    (  p.or && p.conditions.Any(c => c.Evaluate())) ||
                    (!p.or && p.conditions.All(c => c.Evaluate())  )
                )
            {
                transform.position = p.position.position;

                var npcComponent = transform.GetComponent<NPC>();
                if (npcComponent)
                {
                    // An NPC gets only a facing, chosen by whether the target rotation is
                    // identity, instead of the rotation itself.
                    npcComponent.SetFacing(p.position.rotation == Quaternion.identity);
                }
                else
                {
                    transform.rotation = p.position.rotation;
                }

                break;
            }
        }
    }

    #endregion
}

/// <summary>
/// Pairs conditions with a Transform that supplies both the target point and rotation.
/// </summary>
[Serializable]
public class ConditionPosition
{
    public DialogueConditional[] conditions;
    public Transform position;
    public bool or;
}
