/*
 * A platform that flips upside down when triggered. Flip waits 0.5 s, rotates 180° about z over
 * 0.5 s, then commits the active state through the LevelStateObject base. Rotation is derived from
 * that state in m_SetActive, so a restored state snaps to the right orientation.
 */
using System.Collections;
using UnityEngine;

public class FlipPlatformTriggered : Selmenex.LevelStateObject
{
    public float waitTime = 3f;
    private readonly Quaternion flipped = Quaternion.Euler(0f, 0f, 180f);
    private readonly Quaternion nearIdentity = Quaternion.Euler(0f, 0f, -359f);
    public void Flip()
    {
        StartCoroutine(FlipRoutine());
    }
    
    public IEnumerator FlipRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        float timer = 0f;
        float time = 0.5f;
        while (timer < time)
        {
            // The timer advances after the lerp, so the last animated frame stops short of 180°.
            // The exact orientation comes from the snap in m_SetActive.
            transform.rotation = Quaternion.Lerp(Quaternion.identity, flipped, timer / time);
            timer += Time.deltaTime;
            yield return null;
        }
        SetActive(true);
    }
    
    protected override void m_SetActive(bool active)
    {
        // Snaps rotation to match the state before the base logic runs, which covers both flipping
        // and restoring.
        transform.rotation = active ? flipped : Quaternion.identity;
        base.m_SetActive(active);
    }
}
