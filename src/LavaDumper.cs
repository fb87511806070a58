/*
 * Dump starts a coroutine that may flash the object orange over restTime and plays DumpStart. It
 * then grows the lava child down to the first Default or Static surface below, and shrinks it
 * while DumpEnd plays. Finally it hides the lava again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LavaDumper : MonoBehaviour
{
    public float restTime = 0.33f;
    public float dumpTime = 1f;
    public GameObject lava;

    private Animator _animator;
    private SpriteRenderer _lavaRenderer;
    private BoxCollider2D _lavaBounds;
    private LayerMask _layerMask;
    private float _offset = 0.1f;
    private Flasher _flasher;

    void Awake()
    {
        _animator = GetComponent<Animator>();
        _lavaRenderer = lava.GetComponent<SpriteRenderer>();
        _lavaBounds = lava.GetComponent<BoxCollider2D>();
        _layerMask = LayerMask.GetMask("Default", "Static");
        _flasher = GetComponent<Flasher>();

        lava.SetActive(false);
    }

    public void Dump() {
        StartCoroutine(LavaDump());
    }

    public IEnumerator LavaDump() {
        if(restTime > 0) {
            // The flash sits between two half-waits, so the whole restTime passes before the dump
            // animation.
            yield return new WaitForSeconds(restTime * 0.5f);
            _flasher.Flash(3, restTime / 6f, new Color(1f, 0.5f, 0f), 0.33f);
            yield return new WaitForSeconds(restTime * 0.5f);
            _flasher.StopFlash();
        } 

        _animator.Play("DumpStart");

        yield return new WaitForSeconds(1f / 6f);

        lava.SetActive(true);

        float maxHeight = 4f;

        //Determine amound of tiles in lava area
        RaycastHit2D col = Physics2D.Raycast(transform.position, Vector2.down, 999f, _layerMask);
        // A hit sets the column height to the drop distance plus _offset; with no hit within 999
        // units it stays 4.
        if(col) {
            maxHeight = col.distance + _offset;
        }

        //Setup lava spawn details
        Vector2 size = _lavaRenderer.size;
        size.y = 0f;
        _lavaRenderer.size = size;
        _lavaBounds.size = size;
        _lavaBounds.offset = new Vector2(0, -_offset);

        // Positions are local to this object: a hit distance of 2.9 gives maxHeight 3, with start,
        // mid and end at y = 0.1, -1.4 and -2.9.
        Vector3 startPos = (Vector3.zero) - (Vector3.down * _offset);
        Vector3 midPos = new Vector3(0, -0.5f * maxHeight) - (Vector3.down * _offset);
        Vector3 endPos = new Vector3(0, -maxHeight) - (Vector3.down * _offset);

        lava.transform.localPosition = startPos;

        float time = 0.33f;
        float timer = 0f;

        //Pour in the lava
        while(timer < time) {
            timer += Time.deltaTime;
            float s = TweenTools.SmoothStart(timer / time);

            size.y = Mathf.Lerp(0, maxHeight, s);
            _lavaRenderer.size = size;
            _lavaBounds.size = size;
            // For a centre-pivoted sprite, lowering the centre by half the growth keeps the top at
            // y = 0.1 while the bottom reaches the surface.
            lava.transform.localPosition = Vector3.Lerp(startPos, midPos, s);

            yield return null;
        }

        _animator.Play("DumpEnd");

        // The retract reuses the 0.33 second duration of the pour.
        timer = 0f;

        //Retract the lava
        while(timer < time) {
            timer += Time.deltaTime;
            float s = TweenTools.SmoothStart(timer / time);

            size.y = Mathf.Lerp(maxHeight, 0, s);
            _lavaRenderer.size = size;
            _lavaBounds.size = size;
            // The centre moves from mid to end as height falls to zero, so the column drains down
            // toward its bottom edge.
            lava.transform.localPosition =Vector3.Lerp(midPos, endPos, s);

            yield return null;
        }

        lava.SetActive(false);

    }
}
