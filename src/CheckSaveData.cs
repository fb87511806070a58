/*
 * Tests named boolean save flags and fires one of two inspector events with the result, either on
 * Start when checkOnStart is set or whenever Check is called. The test passes when every
 * mustBeTrue flag is true and every mustBeFalse flag is false. If either any-list has entries, at
 * least one anyAreTrue flag must also be true or one anyAreFalse flag false.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Selmenex;

public class CheckSaveData : MonoBehaviour {
    public bool checkOnStart = true;
    public string[] mustBeTrue;
    public string[] mustBeFalse;
    public string[] anyAreTrue;
    public string[] anyAreFalse;

    public UnityEvent positiveAction;
    public UnityEvent negativeAction;

    private void Start() {
        if(checkOnStart) {
            Check();
        }
    }

    public void Check() {
        if(positiveAction != null || negativeAction != null) {
            bool conditionsMet = true;
            // Each early return ends the lambda at the first flag that settles the result, and
            // conditionsMet keeps the outcome for the caller.
            Action checkConditions = () =>
            {
                foreach(string s in mustBeTrue) {
                    if(!SaveGameManager.GetBool(s)) {
                        conditionsMet = false;
                        return;
                    }
                }
                foreach(string s in mustBeFalse) {
                    if(SaveGameManager.GetBool(s)) {
                        conditionsMet = false;
                        return;
                    }
                }
                // Empty any-lists add no condition, so when both are empty only the must-lists
                // decide.
                if(anyAreTrue.Length > 0 || anyAreFalse.Length > 0) {
                    conditionsMet = false;
                    foreach(string s in anyAreTrue) {
                        if(SaveGameManager.GetBool(s)) {
                            conditionsMet = true;
                            return;
                        }
                    }
                    foreach(string s in anyAreFalse) {
                        if(!SaveGameManager.GetBool(s)) {
                            conditionsMet = true;
                            return;
                        }
                    }
                }
            };
            checkConditions();
            if(conditionsMet) {
                if(positiveAction != null) {
                    positiveAction.Invoke();
                }
            } else {
                if(negativeAction != null) {
                    negativeAction.Invoke();
                }
            }
        }
    }

    public void SyncPlayer() {
		Player.instance.SyncWithSave();
    }
}
