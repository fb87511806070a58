/*
 * Turns the one-way collider off while the player is inside the linked trigger and back on when
 * they leave.
 */
using UnityEngine;

namespace Selmenex
{
	public class OneWayPlatform : MonoBehaviour
	{
		public Collider2D oneWayCollider;
		public PlayerTrigger playerTrigger;

		void Start()
		{
			playerTrigger.OnPlayerEnter += DisablePlatform;
			playerTrigger.OnPlayerExit += EnablePlatform;
		}

		void EnablePlatform()
		{
			oneWayCollider.enabled = true;
		}

		void DisablePlatform()
		{
			oneWayCollider.enabled = false;
		}
	}
}
