/*
 * A tiled strip of spikes marked as forbidden for pathfinding. In the editor, Update sets the
 * tiled sprite's width to spikes × unitSize and shrinks the box trigger by damageInset on each
 * side. For example, 4 spikes at 0.25 give a width of 1, and an inset of 0.1 leaves a trigger 0.8
 * wide. In play mode Update only caches components.
 */
using System;
using Rewired;
using UnityEngine;

namespace Selmenex
{
	[ExecuteInEditMode]
	public class Spikes : MonoBehaviour, IPathFindingSensitive
	{
		[Range(1, 999)]
		public int spikes = 4;
		public float unitSize = 0.25f;

		public float damageInset;
	
		private SpriteRenderer _spriteRenderer;
		private BoxCollider2D _damageTrigger;

		public bool active
		{
			get { return gameObject.activeInHierarchy && enabled; }
		}

		public Action pfTryRefresh { get; set; }

		public Collider2D[] collider2Ds { get; set; }


		public PathfindingModifier modifier
		{
			get { return PathfindingModifier.Forbidden; }
		}


		void Awake()
		{
			collider2Ds = GetComponentsInChildren<Collider2D>();
		}

		void Update ()
		{
			if(!_spriteRenderer)
				_spriteRenderer = GetComponent<SpriteRenderer>();

			if (!_damageTrigger)
				_damageTrigger = GetComponent<BoxCollider2D>();

			if (!Application.isPlaying)
			{
				if (_spriteRenderer && _damageTrigger)
				{
					_spriteRenderer.drawMode = SpriteDrawMode.Tiled;
					var width = spikes * unitSize;
					_spriteRenderer.size = new Vector2(width, 1f);
					_damageTrigger.size = new Vector2(width - damageInset * 2f, _damageTrigger.size.y);
				}
			}
		}
		
		GameObject IPathFindingSensitive.gameObject
		{
			get { return gameObject; }
		}
	}
}
