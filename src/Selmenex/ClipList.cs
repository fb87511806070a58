using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// A list of audio clips with a loop point.
	/// </summary>
	[System.Serializable]
	public class ClipList
	{
		public List<AudioClip> clips;
		/// <summary>
		/// Time in the music where playback returns when it loops.
		/// </summary>
		public float loopPoint;
	}
}
