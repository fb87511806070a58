/*
 * Sleeps until its sprite is on screen and nothing on the Default or Static layers lies between
 * its shoot point and the player, then wakes over one second by reddening its weak point. Once
 * awake, Aim stores a direction toward the player and draws a beam along it, and ShootWhereAimed
 * hides the beam, advances the pose and fires along that stored direction. Before waking
 * completes, both do nothing.
 */
using UnityEngine;
using Selmenex;
using System.Collections;

namespace Selmenex.Enemies
{
    public class BigLaserBoy : MonoBehaviour
    {
        public ProjectileStats projectileStats;
        public Transform shootPoint;
        public SpriteRenderer weakPointSprite;
        public LineRenderer lineRenderer;
        public AudioClip shootSound;
        public Sprite[] poses;

        private bool _awake;
        private bool _waking;
        private SpriteRenderer _spriteRenderer;
        private int _currentAction;
        private Vector3 _direction;
        private int _currentPose;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            // The _waking flag keeps this from starting the wake coroutine again on later frames
            // while the first one is still running.
            if (!_awake && !_waking && _spriteRenderer.isVisible)
            {
                Vector3 distanceToPlayer = Player.instance.transform.position - shootPoint.transform.position;
                if (!Physics2D.Raycast(shootPoint.transform.position, distanceToPlayer.normalized, 
                    distanceToPlayer.magnitude, LayerMask.GetMask("Default", "Static")).collider)
                    StartCoroutine(Wake());
            }
        }

        public IEnumerator Wake()
        {
            _waking = true;

            float timer = 0f;
            // timer adds frame time, so it usually ends slightly past 1; the assignment after the
            // loop pins the colour to pure red.
            while (timer < 1f)
            {
                timer += Time.deltaTime;
                weakPointSprite.color = Color.Lerp(Color.black, Color.red, timer);
                yield return null;
            }

            weakPointSprite.color = Color.red;

            _direction = (Player.instance.transform.position - shootPoint.transform.position).normalized;
            _awake = true;
            
            _waking = false;
        }

        public void Aim()
        {
            if (!_awake)
                return;
            
            _direction = (Player.instance.transform.position - shootPoint.transform.position).normalized;
            lineRenderer.gameObject.SetActive(true);
            RaycastHit2D hit = Physics2D.Raycast(shootPoint.transform.position, _direction, 20f,
                LayerMask.GetMask("Default", "Static"));
            // The beam stops at the first Default or Static collider within 20 units, or else runs
            // the full 20 units.
            Vector3 end = hit.collider ? (Vector3)hit.point : shootPoint.transform.position + _direction * 20f;
            lineRenderer.SetPositions(new Vector3[]{shootPoint.transform.position, end});
        }

        public void ShootWhereAimed()
        {
            if (!_awake)
                return;
            
            lineRenderer.gameObject.SetActive(false);
            // Poses cycle and wrap: with three poses, index 2 goes back to 0. The shot uses the
            // direction last stored by Aim or Wake.
            _currentPose = (_currentPose + 1) % poses.Length;
            _spriteRenderer.sprite = poses[_currentPose];
            AudioManager.instance.PlayOneShot(shootSound);
            ProjectileManager.instance.Shoot(projectileStats, shootPoint.position, _direction);
        }
    }
}
