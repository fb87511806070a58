/*
 * Keeps an object in step with its eyeball rigidbody and freezes its PixelRope cables once the
 * eyeball has settled. Jump detaches the object, unfreezes the cables, applies an impulse mirrored
 * by facing and restarts the wait to freeze them again. Setting jumpTrigger or flipTrigger fires a
 * jump or a facing flip on the next Update. DisableCollision arms a one-shot that turns off the
 * child colliders shortly after the next jump.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex {
    public class KentEyeball : MonoBehaviour {

        public Rigidbody2D eyeball;
        private bool _facing = true;
        public Vector2 jumpForce;

        private PixelRope[] _cables;

        public bool jumpTrigger;
        public bool flipTrigger;

        private bool _disableCollisionOnJump;

        private void Awake() {
            _cables = GetComponentsInChildren<PixelRope>();
            StartCoroutine(FreezeCables());
        }

        private void Update() {
            if (jumpTrigger) {
                jumpTrigger = false;
                Jump();
            }

            if (flipTrigger) {
                flipTrigger = false;
                SetFacing(!_facing);
            }
        }

        private void LateUpdate() {
            var diff = eyeball.transform.position - transform.position;
            // Each direct child is shifted back by diff before the root moves forward by diff. The
            // children keep their world positions while the root catches up to the eyeball.
            foreach(Transform grandchild in transform)
                grandchild.position -= diff;

            transform.position += diff;
        }

        public void Jump(Vector2 force) {
            transform.parent = null;
            // Stopping coroutines cancels a pending freeze and any pending collider shutdown, so
            // the cables stay loose for the new jump.
            StopAllCoroutines();

            foreach (PixelRope cable in _cables)
                cable.Unfreeze();

            eyeball.AddForce(new Vector2(_facing ? force.x : -force.x, force.y), ForceMode2D.Impulse);

            if (_disableCollisionOnJump) {
                _disableCollisionOnJump = false;
                StartCoroutine(DisableCollision(0.2f));
            }

            StartCoroutine(FreezeCables());
        }

        public void Jump() {
            Jump(jumpForce);   
        }

        public void SetFacing(bool right) {
            // Facing mirrors the x scale, and Jump mirrors the impulse's x to match.
            transform.localScale = new Vector3(right ? 1 : -1, 1, 1);
            _facing = right;
        }

        public void DisableCollision() {
            _disableCollisionOnJump = true;
        }

        IEnumerator DisableCollision(float delay = 0.2f)  {
            yield return new WaitForSeconds(delay);

            foreach(Collider2D col in GetComponentsInChildren<Collider2D>())
                col.enabled = false;
        }

        IEnumerator FreezeCables() {
            yield return new WaitForSeconds(0.1f);

            // After a 0.1 s delay this checks once per second until speed squared drops below 0.1,
            // about 0.32 units per second.
            while(eyeball.velocity.sqrMagnitude >= 0.1f)
                yield return new WaitForSeconds(1);

            foreach (PixelRope cable in _cables)
                cable.Freeze();
        }
    }
}
