/*
 * Ends a level when the player lands on this platform with every chip of the level collected, or
 * whenever debug is set. Otherwise it flashes the chip counter and plays the first sound effect.
 * The win sequence hands the player to its own coroutine, freezes the camera, stops the music,
 * marks the level complete and then lifts the platform.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.Events;



namespace Selmenex

{

    public class WinPlatform : MonoBehaviour

    {

        [SerializeField] private SFXSource _sfxSource;



        public bool debug;



        public UnityEvent onWinStart;



        void OnCollisionEnter2D(Collision2D collision)

        {

            // Only contacts from a player whose position is above the platform count, so bumping
            // the side or underside is ignored.
            if (collision.collider.transform.position.y > transform.position.y && collision.collider.CompareTag("Player"))

            {

                LevelState state = LevelController.instance.currentState;

                if (debug || (state != null && state.collectedChips.Count >= state.chipCount))

                {

                    StartCoroutine(WinSequence());

                }

                else

                {

                    if (UI.UIManager.instance)

                    {

                        UI.UIManager.instance.HUD.ChipCounterFlash();

                    }

                    _sfxSource.PlayClip(0);

                }

            }

        }



        IEnumerator WinSequence()

        {

            if (onWinStart != null) onWinStart.Invoke();



            Player.instance.StartCoroutine(Player.instance.WinPlatformSequence(this));

            TargetCamera.instance.enabled = false;

            MusicManager.Stop();

            LevelController.instance.LevelComplete();



            MusicManager.InterruptOneShot(_sfxSource.soundEffects[1]);



            yield return new WaitForSeconds(2);



            float startY = transform.position.y;

            // After 2 s the platform rises 10 units at 3 units per second, which takes about 3.3
            // s.
            while (transform.position.y < startY + 10)

            {

                transform.position += Vector3.up * Time.deltaTime * 3;

                yield return null;

            }

        }

    }

}
