using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
	/// <summary>
	/// A callback invoked on given beats of the music.
	/// </summary>
	[System.Serializable]
	public class MusicCallback
	{
		public int measureMod;
		public int measureOffset;
		public UnityEvent callback;
		public Note interval;
		public int[] beats;

		/// <summary>
		/// Builds the event in code, for callbacks added from scripts instead of the Inspector.
		/// </summary>
		public MusicCallback(UnityAction callback, Note interval, int[] beats)
		{
			this.callback = new UnityEvent();
			this.callback.AddListener(callback);
			this.interval = interval;
			this.beats = beats;
		}
	}
}
