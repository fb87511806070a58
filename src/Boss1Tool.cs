/*
 * Moves the object under gravity through Controller2D, bouncing off walls and floor with ever
 * lower launches, and destroys it after more than bounceLimit floor hits.
 */
using UnityEngine;

public class Boss1Tool : MonoBehaviour
{
	public float gravity = 9.0f;
	public float initialBounce = 9.0f;
	public Vector2 bounceDrag = new Vector2(0.5f, 0.5f);
	public int bounceLimit = 4;

	Controller2D _controller2D;
	Vector3 _velocity;
	float _direction;
	float _bounces;

	void Awake()
	{
		_controller2D = GetComponent<Controller2D>();
	}

	public void Update()
	{
		_velocity += Vector3.down * gravity * Time.deltaTime;

		if (_controller2D.collisions.left || _controller2D.collisions.right)
		{
			_velocity.x = -_velocity.x * bounceDrag.x;
		}
		if (_controller2D.collisions.below)
		{
			_bounces++;
			if (_bounces > bounceLimit)
			{
				Destroy(gameObject);
			}
			// Each floor hit gives a lower launch. With the defaults 9 and 0.5, the first bounce
			// sets 4.5 and the second sets 2.25.
			_velocity.y = initialBounce * Mathf.Pow(bounceDrag.y, _bounces);
		}
		if (_controller2D.collisions.above)
		{
			_velocity.y = -gravity * Time.deltaTime;
		}

		_controller2D.Move(_velocity * Time.deltaTime, true);
	}

	public void SetVelocity(Vector3 velocity)
	{
		_velocity = velocity;
	}

	public void DestroySelf()
	{
		Destroy(gameObject);
	}
}
