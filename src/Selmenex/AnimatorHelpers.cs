/*
 * Lets one-argument calls, such as UnityEvent hooks, set parameters on an Animator. Bools are set
 * by name. Floats and ints go to a parameter name stored beforehand by SetTargetVar. Awake uses
 * the assigned target Animator if there is one, otherwise the Animator on this object.
 */
using UnityEngine;

namespace Selmenex
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorHelpers : MonoBehaviour
    {
        public Animator target;
        Animator _anim;

        string _targetVar;

        private void Awake()
        {
            if (!target)
            {
                _anim = GetComponent<Animator>();
            }
            else
            {
                _anim = target;
            }
        }

        public void SetBoolTrue(string targetBool)
        {
            _anim.SetBool(targetBool, true);
        }

        public void SetBoolFalse(string targetBool)
        {
            _anim.SetBool(targetBool, false);
        }

        public void SetTargetVar(string targetVar)
        {
            _targetVar = targetVar;
        }

        /// <summary>
        /// Writes to the name from the last SetTargetVar call, so SetTargetVar must come first.
        /// </summary>
        public void SetFloat(float f)
        {
            _anim.SetFloat(_targetVar, f);
        }

        public void SetInt(int i)
        {
            _anim.SetInteger(_targetVar, i);
        }
    }
}
