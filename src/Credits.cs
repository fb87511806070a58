/*
 * Shows each credits sequence in order, activating it and waiting until it reports finished before
 * hiding it, with half-second pauses at the start and end before loading the TitleScreen scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Credits : MonoBehaviour
{
    public CreditsSequenceBase[] creditSequences;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);

        foreach (CreditsSequenceBase sequence in creditSequences)
        {
            sequence.gameObject.SetActive(true);

            while (!sequence.finished)
            {
                yield return null;
            }

            sequence.gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene("TitleScreen");
    }
}
