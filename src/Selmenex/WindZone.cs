/*
 * Pushes every rigidbody inside the trigger along direction on each physics step.
 */
using UnityEngine;



namespace Selmenex

{
    public class WindZone : MonoBehaviour

    {

        public Vector2 direction;

        public float speed;



        void OnTriggerStay2D(Collider2D other)

        {

            Rigidbody2D rb = other.GetComponent<Rigidbody2D>();

            if (rb)

            {

                // direction is not normalized, so its length scales the force. For example, (0,1),
                // speed 0.5 and a deltaTime of 0.02 give a force of 10 upward.
                rb.AddForce(direction * speed * Time.deltaTime * 1000);

            }

        }

    }

}
