/*
 * Runs an arcade cabinet the player can step up to and use. A speech bubble prompts the player
 * while they stand in the zone. Interacting while no dialog panel is open starts the game: the
 * music changes, the player is frozen, a dedicated camera is switched on and the game prefab is
 * spawned under it. ShutDown undoes all of that and pays out a reward as scrap coins that drop
 * from the coin slot one by one. The _on flag makes repeated BootUp or ShutDown calls do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class ArcadeMachine : Interactable
    {
        public Transform mainCamera;
        public GameObject game;

        public AudioClip coinSound;
        public Transform coinSlot;
        private GameObject _gameInstance;
        private bool _on;
        private Rewired.Player _controller;

        public SpeechBubble speechBubble;

        protected override void Awake()
        {
            base.Awake();

            _controller = Rewired.ReInput.players.GetSystemPlayer();
            _interactionZone.OnPlayerEnter += OnPlayerEnter;
            _interactionZone.OnPlayerExit += OnPlayerExit;
            onInteract.AddListener(OnInteract);
            // Leaving through the base class's interaction event and leaving through the zone's
            // own exit event both end in OnPlayerExit.
            onLeaveInteractZone.AddListener(OnPlayerExit);
        }

        void Update()
        {
            // Polled every frame, so the prompt comes back after a dialog closes or after ShutDown
            // without needing a fresh enter event.
            if (!_on && _interactionZone.playerIsPresent && !UI.UIManager.instance.dialogPanel.showing && !speechBubble.showing)
            {
                speechBubble.Show(null);
            }
        }
        public void OnInteract()
        {
            if (UI.UIManager.instance.dialogPanel.showing)
                return;
            speechBubble.Hide();
            BootUp();
        }

        private void OnPlayerEnter()
        {
            speechBubble.Show(null);
        }

        private void OnPlayerExit()
        {
            speechBubble.Hide();
        }

        public void BootUp()
        {
            if (!_on)
            {
                MusicManager.FadeToTrack(MusicTrack.Jaunty);
                Player.instance.DisableInput();
                Player.instance.enabled = false;
                mainCamera.gameObject.SetActive(true);
                // The prefab is parented to the camera without keeping its world position, and the
                // local z of 2 places it two units in front of the lens.
                _gameInstance = Instantiate(game, mainCamera, false);
                _gameInstance.transform.localPosition = new Vector3(0, 0, 2);
                _on = true;
            }
        }

        public void ShutDown(int additionalReward)
        {
            if (_on)
            {
                MiniGameLogic mgl = _gameInstance.GetComponentInChildren<MiniGameLogic>();
                // The reward is additionalReward plus the MiniGameLogic scrap, if that component
                // exists. For example, 3 plus 5 gives 8 coins paid over 2 seconds.
                int score = additionalReward;
                if (mgl)
                    score += mgl.GetScrapReward();
                // The coroutine runs on this machine rather than on the game instance, so it keeps
                // paying out after Destroy removes the game.
                StartCoroutine(GiveReward(score));
                Destroy(_gameInstance);
                mainCamera.gameObject.SetActive(false);
                MusicManager.FadeToTrack(MusicTrack.Bar);
                Player.instance.EnableInput();
                Player.instance.enabled = true;
                _on = false;
            }
        }

        /// <summary>
        /// Spawns one coin every 0.25 seconds of scaled time. An amount of zero or less spawns
        /// nothing.
        /// </summary>
        private IEnumerator GiveReward(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                AudioManager.PlayClip(coinSound, 1, 1, 128);
                ScrapManager.instance.SpawnScrap(coinSlot.position, false, 1);
                yield return new WaitForSeconds(0.25f);
            }
        }
    }
}
