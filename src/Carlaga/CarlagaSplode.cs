using UnityEngine;

namespace Carlaga
{
    /// <summary>
    /// Plays a one-off explosion: Spawn places it, restarts the animation, shows it and plays the
    /// sound, and Update hides it once the animation is done.
    /// </summary>
    public class CarlagaSplode : MonoBehaviour
    {
        public AudioClip sound;
        
        SimpleAnimator _simpleAnimator;
        SpriteRenderer _spriteRenderer;

        private void Awake()
        {
            _simpleAnimator = GetComponent<SimpleAnimator>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        public void Spawn(Vector3 position)
        {
            transform.position = position;
            // The animator is reset before activation so that the first Update does not see the
            // previous run's finished state.
            _simpleAnimator.Reset();
            gameObject.SetActive(true);
            AudioManager.instance.PlayOneShot(sound, 1, 1);
        }

        private void Update()
        {
            if (_simpleAnimator.finished)
                gameObject.SetActive(false);
        }
    }
}
