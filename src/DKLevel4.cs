/*
 * Ends the rivet stage: once every rivet object is gone it plays the stage's animation once, with
 * the enemies removed and the player hidden, then puts the player back at the end point. _started
 * and _finished make the setup and the wrap-up each run a single time.
 */
using System.Collections.Generic;
using UnityEngine;

public class DKLevel4 : MonoBehaviour
{
    public DonkeyKentPlayer player;
    public List<GameObject> rivets;
    public Transform playerEnd;

    private Animator _animator;
    private bool _started;
    private bool _finished;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    void Update()
    {
        if (_finished) return;
        // Destroyed rivets compare equal to null in Unity, so pruning them leaves only the rivets
        // still standing.
        rivets.RemoveAll(r => !r);
        if (rivets.Count > 0) return;

        // This setup runs on the first frame with no rivets left.
        if (!_started)
        {
            _started = true;
            _animator.enabled = true;
            foreach (var s in GetComponentsInChildren<DKSparky>())
                Destroy(s.gameObject);
            player.gameObject.SetActive(false);
        }

        // A normalized time of 1 or more on layer 0 means the current state has played through
        // once.
        AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
        if (state.normalizedTime >= 1.0f)
        {
            _finished = true;
            player.transform.position = playerEnd.position;
            player.gameObject.SetActive(true);
            _animator.enabled = false;
        }
    }
}
