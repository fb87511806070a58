/*
 * Holds one portrait sprite per emotion and lets them be read or written by an integer index from
 * 0 to 6.
 */
using System;
using UnityEngine;

namespace Selmenex
{
	[Serializable]
	public struct DialogueSprites
	{
		public Sprite neutral;
		public Sprite happy;
		public Sprite sad;
		public Sprite angry;
		public Sprite shocked;
		public Sprite relieved;
		public Sprite special;

		/// <summary>
		/// The getter falls back to neutral for index 0, for any index outside 1 to 6, and for an
		/// emotion whose sprite is null; for example, index 3 with angry unset returns neutral. The
		/// setter ignores any index outside 0 to 6.
		/// </summary>
		public Sprite this[int index]
		{
			get
			{
				switch (index)
				{
				case 1:
					if (happy != null)
					{
						return happy;
					}
					break;
				case 2:
					if (sad != null)
					{
						return sad;
					}
					break;
				case 3:
					if (angry != null)
					{
						return angry;
					}
					break;
				case 4:
					if (shocked != null)
					{
						return shocked;
					}
					break;
				case 5:
					if (relieved != null)
					{
						return relieved;
					}
					break;
				case 6:
					if (special != null)
					{
						return special;
					}
					break;
				}
				return neutral;
			}
			set
			{
				switch (index)
				{
				case 0:
					neutral = value;
					break;
				case 1:
					happy = value;
					break;
				case 2:
					sad = value;
					break;
				case 3:
					angry = value;
					break;
				case 4:
					shocked = value;
					break;
				case 5:
					relieved = value;
					break;
				case 6:
					special = value;
					break;
				}
			}
		}
	}
}
