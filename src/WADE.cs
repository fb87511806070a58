/*
 * A turret that aims at the player in one of five downward-facing directions and fires
 * projectiles. When the player is within range and no shot or cooldown is running, Update picks
 * the direction closest in angle to the player, reports its x to the Animator, and starts the
 * Shoot coroutine. In smart mode it first circle-casts along that direction and fires only if the
 * first hit is tagged Player. Shoot plays a charge animation for the warm-up time, then fires and
 * starts the cooldown.
 */
using System.Collections;
using UnityEngine;

public class WADE : MonoBehaviour
{
    public ProjectileStats projectileStats;
    public bool smart;
    public AudioClip shootSound;
    public float shootDelay = 1f;
    public float shootWarmUp = 0.5f;
    public float raySize = 0.25f;
    public float range = 10f;

    /// <summary>
    /// Unit vectors for right, down-right, down, down-left and left; there are no upward
    /// directions.
    /// </summary>
    private Vector3[] _directions =
    {
        Vector3.right,
        new Vector3(Mathf.Sqrt(0.5f), -Mathf.Sqrt(0.5f), 0f),
        Vector3.down,
        new Vector3(-Mathf.Sqrt(0.5f), -Mathf.Sqrt(0.5f), 0f),
        Vector3.left
    };

    private bool _shooting;
    private Animator _animator;
    private float _shootTimer;
    private LayerMask _sightMask;

    void Awake()
    {
        // The cast sees the Player and Default layers, so a Default-layer collider in between
        // blocks the shot.
        _sightMask = LayerMask.GetMask(new []{"Player", "Default"});
        _animator = GetComponent<Animator>();
    }

    void Update()
    {
        // While Shoot is running, no new aim or shot starts.
        if (_shooting)
        {
            return;
        }
        
        // The cooldown is set when the shot fires, so the warm-up time is not counted toward it.
        if (_shootTimer > 0f)
        {
            _shootTimer -= Time.deltaTime;
            return;
        }
        
        Vector3 toPlayer = Selmenex.Player.instance.transform.position - transform.position;

        if (toPlayer.magnitude < range)
        {
            // Only a direction strictly under 90° can win; for a player straight above, the angles
            // are 90, 135, 180, 135 and 90, so the turret falls back to right.
            float smallestAngle = 90f;
            Vector3 fireDirection = _directions[0];
            
            for (int i = 0; i < _directions.Length; i++)
            {
                Vector3 dir = _directions[i];
                float angle = Vector2.Angle(dir, toPlayer);

                if (angle < smallestAngle)
                {
                    smallestAngle = angle;
                    fireDirection = dir;
                }
            }
            
            // The Animator receives 1, about 0.707, 0, about −0.707 or −1, depending on the chosen
            // direction.
            _animator.SetFloat("Angle", fireDirection.x);
            
            if (smart)
            {
                // Sweeps a circle of radius raySize up to range, and only the first collider hit
                // is checked for the Player tag.
                RaycastHit2D hit = Physics2D.CircleCast(transform.position, raySize, fireDirection, range, _sightMask);

                if (hit.collider && hit.collider.gameObject.CompareTag("Player"))
                {
                    StartCoroutine(Shoot(fireDirection));
                }
            }
            else
            {
                StartCoroutine(Shoot(fireDirection));
            }
        }
    }

    public IEnumerator Shoot(Vector3 direction)
    {
        _shooting = true;
        _animator.SetTrigger("Charge");
        
        yield return new WaitForSeconds(shootWarmUp);
        
        _animator.SetTrigger("Shoot");

        _shootTimer = shootDelay;

        AudioManager.PlayClipAtPoint(shootSound, transform.position, 1f, 1f, 128);
        
        ProjectileManager.instance.Shoot(projectileStats, transform.position, direction);

        // Clearing the flag lets Update start counting down the cooldown that was just set.
        _shooting = false;
    }

    void OnDrawGizmosSelected()
    {
        // Draws each firing line at full range length while the object is selected.
        for (int i = 0; i < _directions.Length; i++)
        {
            Vector3 dir = _directions[i];
            Debug.DrawLine(transform.position, transform.position + (dir * range), Color.red);
        }
    }
}
