/*
 * Shows the credits in pages, one NPC entry per box, fading the boxes in, holding, and fading them
 * out until every entry has been shown. An optional scene CanvasGroup fades in with the first page
 * and out with the last. Base-class `finished` is set once the final wait ends, and `duration`
 * predicts that total length.
 */
using System.Collections;
using UnityEngine;

public class CreditsSequence : CreditsSequenceBase
{
	public GameObject sceneObject;

	public CanvasGroup scene;

	public float fadeInTime = 1f;

	public float postFadeInWait = 5f;

	public float fadeOutTime = 1f;

	public float postFadeOutWait = 0.5f;

	public override float duration
	{
		get
		{
			// Per-page time multiplied by the page count. For example, with 7.5 s per page, 10
			// infos and 3 boxes, Ceil(3.33) gives 4 pages and 30 s. The float cast avoids integer
			// division.
			return (fadeInTime + postFadeInWait + fadeOutTime + postFadeOutWait) *
			       Mathf.Ceil((float)creditsInfos.Length / creditsBoxes.Length);
		}
	}

	private IEnumerator Start()
	{
		sceneObject.SetActive(true);
		foreach (var box in creditsBoxes)
		{
			box.Hide();
		}

		var infoIndex = 0;
		// A CanvasGroup compares as false when it is unassigned or destroyed, so the scene fade is
		// optional.
		if (scene)
		{
			StartCoroutine(SceneFadeIn(fadeInTime));
		}

		while (infoIndex < creditsInfos.Length)
		{
			for (var i = 0; i < creditsBoxes.Length; i++)
			{
				if (infoIndex < creditsInfos.Length)
				{
					creditsBoxes[i].AssignInfo(creditsInfos[infoIndex]);
					creditsBoxes[i].FadeIn(fadeInTime);
				}
				else
				{
					creditsBoxes[i].Hide();
				}

				// Advances even for boxes left hidden, so after a partial last page the index
				// passes Length, which ends the loop and triggers the scene fade-out.
				infoIndex++;
			}

			yield return new WaitForSeconds(fadeInTime + postFadeInWait);

			for (var i = 0; i < creditsBoxes.Length; i++)
			{
				creditsBoxes[i].FadeOut(fadeOutTime);
			}

			// Fades the scene only on the final page, alongside the last box fade-out.
			if (scene && infoIndex >= creditsInfos.Length)
			{
				StartCoroutine(SceneFadeOut(fadeOutTime));
			}

			yield return new WaitForSeconds(fadeOutTime + postFadeOutWait);
		}

		finished = true;
	}

	private IEnumerator SceneFadeIn(float time)
	{
		var timer = 0f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			scene.alpha = timer / time;
			yield return null;
		}

		// The last frame can overshoot the duration, so alpha is snapped to exactly 1.
		scene.alpha = 1f;
	}

	private IEnumerator SceneFadeOut(float time)
	{
		var timer = 0f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			scene.alpha = 1f - timer / time;
			yield return null;
		}

		scene.alpha = 0f;
		sceneObject.SetActive(false);
	}
}
