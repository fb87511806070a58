/*
 * Restarts the object's current Animator state at a random offset once the first frame has
 * finished rendering.
 */
using System.Collections;
using UnityEngine;

public class RandomStartAnimator : MonoBehaviour
{
    public int subdivisions = 8;
    
    IEnumerator Start()
    {
        Animator animator = gameObject.GetComponent<Animator>();
        
        yield return new WaitForEndOfFrame();

        AnimatorStateInfo s = animator.GetCurrentAnimatorStateInfo(0);
        // The int overload excludes its maximum, so subdivisions 8 gives f from 1 to 7, and the
        // state length divided by f becomes Play's normalized time.
        float f = Random.Range(1, subdivisions);
        animator.Play(s.shortNameHash, 0, (s.length * 1 / f));
    }
}
