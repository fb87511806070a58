/*
 * Drives a rhythm laser puzzle. Start builds a fixed list of per-beat actions. BeginSequence
 * slides two columns of blocks into place over 2 s, then sets `active`. While active, each
 * OnQuarterNote call runs the next action and wraps at the end of the list. EndSequence turns the
 * lasers off, clears `active` and slides the blocks back out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FiveOneSideLasers : MonoBehaviour
{
	public Transform[] rightBlocks;
	public Transform[] leftBlocks;

	public Selmenex.AdvancedLaserBarrier[] lasers;

	public bool active;

	private int eventIndex;

	private bool shifted;
	
	public void Start()
	{
		//Puzzle sequence
		for (var i = 0; i < 3; i++)
		{
			quarterNoteEvents.Add(()=>{FireLaser(0); });
			quarterNoteEvents.Add(()=>{AllLasersOff(); });

			quarterNoteEvents.Add(()=>{FireLaser(1); });
			quarterNoteEvents.Add(()=>{AllLasersOff(); });

			quarterNoteEvents.Add(()=>{FireLaser(2); });
			quarterNoteEvents.Add(()=>{AllLasersOff(); });

			quarterNoteEvents.Add(()=>{FireLaser(3); });
			quarterNoteEvents.Add(()=>{AllLasersOff(); });
		}

		for (var i = 0; i < 2; i++)
		{
			quarterNoteEvents.Add(()=>{FireLaser(0); });
			quarterNoteEvents.Add(()=>{FireLaser(1); });
			quarterNoteEvents.Add(()=>{FireLaser(2); });
			quarterNoteEvents.Add(()=>{FireLaser(3); });
		}
		
		quarterNoteEvents.Add(()=>{AllLasersOff(); });
		// A null entry is a rest beat; OnQuarterNote skips the invoke but still advances.
		quarterNoteEvents.Add(null); //Tripplet
		quarterNoteEvents.Add(null); //Tripplet
		quarterNoteEvents.Add(()=>{ShiftBlockFormation(); });

	}

	public void FireLaser(int index)
	{
		// Exactly one laser ends up on, the one at index. An index outside the array turns them
		// all off.
		for (int i = 0; i < lasers.Length; i++)
		{
			lasers[i].SetActive(i == index);
		}
	}
	
	public void AllLasersOff()
	{
		for (int i = 0; i < lasers.Length; i++)
		{
			lasers[i].SetActive(false);
		}
	}

	/// <summary>
	/// Moves each right block to the height of a left block. On the unshifted pass the order is
	/// reversed: with 3 blocks, right 0 takes left 2's y and right 2 takes left 0's. The next call
	/// restores the matching order. rightBlocks must be at least as long as leftBlocks.
	/// </summary>
	public void ShiftBlockFormation()
	{
		for (int i = 0; i < leftBlocks.Length; i++)
		{
			var p = rightBlocks[i].position;
			if (!shifted)
			{
				p.y = leftBlocks[leftBlocks.Length - 1 - i].position.y;
			}
			else
			{
				p.y = leftBlocks[i].position.y;
			}
			rightBlocks[i].position = p;
		}
		foreach (var t in lasers)
		{
			// Lasers recompute after the blocks move so their beams match the new layout.
			t.RefreshLasers();
		}

		shifted = !shifted;
	}

	public void BeginSequence()
	{
		StartCoroutine(LaserSequence());
	}

	public IEnumerator LaserSequence()
	{
		var timer = 0f;
		var time = 2f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			var progress = timer / time;
			for (var i = 0; i < rightBlocks.Length; i++)
			{
				var p = rightBlocks[i].localPosition;
				// Progress can pass 1 on the final frame, but Mathf.Lerp clamps, so blocks end
				// exactly at local x 0 and 9.5. The loops index leftBlocks by rightBlocks' length,
				// so both arrays must be the same size here.
				p.x = Mathf.Lerp(-3, 0, progress);
				rightBlocks[i].localPosition = p;
				
				p = leftBlocks[i].localPosition;
				p.x = Mathf.Lerp(12.5f, 9.5f, progress);
				leftBlocks[i].localPosition = p;
			}
			
			yield return null;
		}

		foreach (var t in lasers)
		{
			t.RefreshLasers();
		}

		// Beats are ignored until the blocks have finished sliding in.
		active = true;
	}
	
	/// <summary>
	/// Filled once in Start. Repeated Start calls would append a second copy.
	/// </summary>
	private List<System.Action> quarterNoteEvents = new List<System.Action>();
	
	public void OnQuarterNote()
	{
		if (!active)
			return;

		var a = quarterNoteEvents[eventIndex];
		if (a != null)
			a.Invoke();
		
		// eventIndex is not reset by EndSequence, so a later BeginSequence resumes mid-cycle.
		eventIndex = (eventIndex + 1) % quarterNoteEvents.Count;
	}

	public void EndSequence()
	{
		StartCoroutine(LaserEndSequence());
	}

	public IEnumerator LaserEndSequence()
	{
		AllLasersOff();

		// Cleared before the slide-out so beats stop at once.
		active = false;
		
		var timer = 0f;
		var time = 2f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			var progress = timer / time;
			for (var i = 0; i < rightBlocks.Length; i++)
			{
				var p = rightBlocks[i].localPosition;
				p.x = Mathf.Lerp(0, -3, progress);
				rightBlocks[i].localPosition = p;
				
				p = leftBlocks[i].localPosition;
				p.x = Mathf.Lerp(9.5f, 12.5f, progress);
				leftBlocks[i].localPosition = p;
			}
			
			yield return null;
		}
	}
}
