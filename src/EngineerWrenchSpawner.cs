/*
 * Every `delay` seconds this fires the Animator's throw trigger. It can spawn a wrench that is
 * flung up and to the right. A stop call ends the loop and leaves the character cowering.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EngineerWrenchSpawner : MonoBehaviour
{
    public float delay = 15;
    public GameObject wrenchPrefab;
    private Vector2 _spawnOffset = new Vector2(-0.2f, 1.2f);
    private Animator _engineerAnim;

    // Start is called before the first frame update
    void Start()
    {
        _engineerAnim = GetComponent<Animator>();
        StartCoroutine(SpawnRoutine());
    }

    IEnumerator SpawnRoutine()
    {
        while (enabled)
        {
            // The wait comes before the trigger, so the first throw happens a full `delay` after
            // Start.
            yield return new WaitForSeconds(delay);
            _engineerAnim.SetTrigger("ThrowWrench");
        }
    }

    void SpawnWrench()
    {
        GameObject wrench = Instantiate(wrenchPrefab, (Vector2)transform.position + _spawnOffset, Quaternion.identity);
        wrench.SetActive(true);
        // The impulse (4, 6) always points right and up, whatever way the thrower faces.
        wrench.GetComponent<Rigidbody2D>().AddForce(new Vector2(4, 6), ForceMode2D.Impulse);
    }

    public void StopThrowingWrenchesYaDangIdiot()
    {
        StopAllCoroutines();
        _engineerAnim.ResetTrigger("ThrowWrench");
        _engineerAnim.Play("Engineer_cower");
        enabled = false;
    }
}
