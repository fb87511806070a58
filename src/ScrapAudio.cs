/*
 * Raises the scrap clip's pitch with each quick successive pickup, and resets it after
 * pitchTimeout seconds without one.
 */
using UnityEngine;

public class ScrapAudio : MonoBehaviour
{
    public AudioClip scrapClip;
    public float maxPitch = 5;
    public float minPitch;
    public int pitchSteps = 10;
    public float pitchTimeout = 3;

    public float timeLastCollected;
    
    int _pitchStep;
    
    public void CollectScrap()
    {
        if (Time.time - timeLastCollected > pitchTimeout)
        {
            _pitchStep = 0;
        }
        // With minPitch 0, maxPitch 5 and 10 steps, step 9 gives 5; step 10 gives t = 10/9, which
        // Lerp clamps, so the pitch stays 5.
        var pitch = Mathf.Lerp(minPitch, maxPitch, _pitchStep / (pitchSteps - 1f));
        if (_pitchStep < pitchSteps) _pitchStep++;

        AudioManager.instance.PlayOneShot(scrapClip, volumeScale: 1.5f, 
            pitchScale: pitch + (Random.value - 0.5f) * 0.1f);
        timeLastCollected = Time.time;
    }
}
