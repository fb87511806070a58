using UnityEngine;

namespace Selmenex
{
    /// <summary>
    /// Ponger movement: flies diagonally at a constant speed through its Controller2D and, like a
    /// Pong ball, mirrors the horizontal direction off walls and the vertical off floor and ceiling.
    /// </summary>
    public class NewPongerBehavior : MonoBehaviour
    {
        public float speed = 2f;
        public Vector2 direction = new Vector2(1f, 1f);

        Controller2D _controller2D;

        void Awake()
        {
            _controller2D = GetComponent<Controller2D>();
        }

        void Update()
        {
            _controller2D.Move(direction.normalized * speed * Time.deltaTime);

            if (_controller2D.collisions.left || _controller2D.collisions.right)
                direction.x = -direction.x;
            if (_controller2D.collisions.above || _controller2D.collisions.below)
                direction.y = -direction.y;
        }
    }
}
