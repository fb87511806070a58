/*
 * Shows the between-levels screen: when enabled it plays a jingle, shows one figure per level
 * reached, and after the jingle plus half a second asks the game to start the current level.
 */
using UnityEngine;

public class DKHowHigh : MonoBehaviour
{
    public DonkeyKent donkeyKent;
    public AudioClip jingle;
    public GameObject[] kents;

    private float _wait;
    private Rewired.Player _controller;

    private void Awake()
    {
        _controller = Rewired.ReInput.players.GetSystemPlayer();
    }

    private void OnEnable()
    {
        _wait = jingle.length + 0.5f;
        AudioManager.PlayClip(jingle);

        int id = donkeyKent.currentLevelIndex;

        // Figures up to and including the level index are shown: index 1 shows kents 0 and 1.
        for (int i = 0; i < kents.Length; ++i)
        {
            kents[i].SetActive(i <= id);
        }
    }

    private void Update()
    {
        // Unscaled time keeps the countdown going even if the time scale is zero;
        // StartCurrentLevel deactivates this screen, which ends these Update calls.
        if (_wait > 0.0f)
        {
            _wait -= Time.unscaledDeltaTime;
            return;
        }

        donkeyKent.StartCurrentLevel();
    }
}
