/*
 * Makes a GravStarAgent follow the player and aims the camera at the midpoint between them. Start
 * creates a Camera Target object next to this one and hands it to TargetCamera. Update moves that
 * target every frame before doing any path work. When the agent may be interrupted and its
 * pathfinder is ready, it paths to the player's position shifted along x by the player's facing
 * value, but only while it is more than one unit away. It shows helpSprite when no path was found.
 */
using UnityEngine;

namespace Selmenex
{
    [RequireComponent(typeof(GravStarAgent))]
    public class FollowSelmenex : MonoBehaviour
    {
        public Sprite defaultSprite;
        public Sprite helpSprite;

        private Transform _newTarget;
        private SpriteRenderer _spriteRenderer;
        private GravStarAgent _gravStarAgent;

        private void Start()
        {
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            _gravStarAgent = GetComponent<GravStarAgent>();

            _newTarget = new GameObject("Camera Target").transform;
            _newTarget.parent = transform.parent;

            TargetCamera.instance.target = _newTarget;
        }

        private void Update()
        {
            Vector3 targetPos = Player.instance.transform.position;
            _newTarget.position = Vector3.Lerp(transform.position, targetPos, 0.5f);

            if (_gravStarAgent.doNotInterupt || !_gravStarAgent.pathFinder)
            {
                return;
            }

            // An unready pathfinder is asked to refresh, and the agent waits for a later frame
            // instead of moving.
            if (!_gravStarAgent.pathFinder.ready)
            {
                _gravStarAgent.pathFinder.TryRefresh();
                return;
            }

            int facing = Player.instance.GetFacing();
            targetPos.x -= facing;

            if (Vector3.Distance(targetPos, transform.position) > 1f)
            {
                _gravStarAgent.MoveTo(targetPos, 0);
                _spriteRenderer.sprite = _gravStarAgent.hasPath ? defaultSprite : helpSprite;
            }
            else
            {
                _spriteRenderer.sprite = defaultSprite;
            }
        }
    }
}
