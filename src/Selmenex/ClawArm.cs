/*
 * Places an arm just above a target object. From an animation callback, it parents that target to
 * the claw while the Grab state plays and releases it otherwise. Start places the arm on the
 * assigned target, so target must be set before Start.
 */
using UnityEngine;

namespace Selmenex
{
    public class ClawArm : MonoBehaviour
    {
        public GameObject target;
        public Transform claw;
        Animator _anim;

        Vector3 _offset = new Vector3(0.0f, 0.25f, 0.0f);

        void Start ()
        {
            _anim = GetComponent<Animator>();

            SetTarget(target);
        }

        void Update ()
        {
            
        }

        public void OnGrab ()
        {
            // Animator layer 1 must contain a state named "Grab". Any other current state detaches
            // the target to the scene root.
            if(_anim.GetCurrentAnimatorStateInfo(1).IsName("Grab"))
            {
                target.transform.SetParent(claw);
            }
            else
            {
                target.transform.SetParent(null);
            }
        }

        public void SetTarget (GameObject newTarget)
        {
            target = newTarget;
            transform.localScale = new Vector3(-1, 1, 1);
            // The scale just set is -1, so _offset.x becomes zero or negative. With the default
            // zero x, only the 0.25 height offset applies.
            _offset.x = Mathf.Abs(_offset.x) * transform.localScale.x;
            transform.position = newTarget.transform.position + _offset;
        }

        public void SetFacing (bool right = false)
        {
            int i = (right) ? 1 : -1;
            transform.localScale = new Vector3(i , 1, 1);
            // A child's world x scale is the product of its parent's and its own. Facing right
            // gives 1 × -1 and facing left gives -1 × 1, so the carried target stays at -1 either
            // way.
            if (target && transform.childCount > 0) // If carrying object
            {
                target.transform.localScale = new Vector3(-i, 1, 1);
            }
        }
    }
}
