/*
 * Fires a UnityEvent once at Start if its conditions pass: all of them, or any one when or is set.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Linq;


namespace Selmenex
{
    public class ExecuteOnStart : MonoBehaviour
    {
        public UnityEvent eventToExecute;
        public DialogueConditional []executeConditions;
        public bool or;

        private void Start()
        {
            if(eventToExecute != null)
            {
                bool criteriaMet = true;

                // On an empty array Any gives false and All gives true. Skipping the evaluation
                // makes an empty or null list fire in both modes.
                if(executeConditions != null && executeConditions.Length > 0)
                {
                    if (or)
                    {
                        criteriaMet = executeConditions.Any(c => c.Evaluate());
                    }
                    else
                    {
                        criteriaMet = executeConditions.All(c => c.Evaluate());
                    }
                }

                if (criteriaMet)
                {
                    eventToExecute?.Invoke();
                }
            }
        }

        private void Update()
        {

        }
    }

}
