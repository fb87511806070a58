/*
 * A damageable switch: a hit while not blocked invokes onDamage, then either deactivates it for
 * good when singleUse is set or runs CoolDown. CoolDown shows the inactive sprite, turns the light
 * off, plays the sound, waits coolDown seconds, then restores them and fires onCoolDownEnd.
 * m_SetActive keeps sprite, light and the block flag in step with the active state. Every Damage
 * overload ends in the two-argument one, which ignores amount and damage type.
 */
using System.Collections;
using Selmenex;
using UnityEngine;
using UnityEngine.Events;

public class ShootTrigger : LevelStateObject, IDamageable
{
    #region Fields
    public UnityEvent onDamage;
    public UnityEvent onCoolDownEnd;
    public Sprite activeSprite;
    public Sprite inactiveSprite;
    public float coolDown = 2.0f;       //Once triggered, how long until we can trigger again
    public AudioClip sound;
    public bool singleUse;              //Once triggered, play the clip and deactivate instead of cooling down.
    public GameObject light;         

    private bool onCoolDown = false;
    private SpriteRenderer _spriteRenderer;
    #endregion

    #region Lifecycle
    void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void Damage(float amount)
    {
        Damage(amount, DamageType.Generic);
    }

    public void Damage(float amount, DamageType damageType)
    {
        if (onCoolDown)
            return;


        // With no onDamage event, a hit has no effect at all: no sound, cooldown or deactivation.
        if (onDamage != null)
        {
            onDamage.Invoke();

            if (singleUse)
            {
                if (AudioManager.instance && sound)
                {
                    // The sound plays here because CoolDown, which plays it otherwise, is not
                    // started.
                    AudioManager.instance.PlayOneShot(sound, 1f, 1f);
                }
                SetActive(false);

            }
            else
            {
                StartCoroutine(CoolDown());
            }
        }
    }

    public IEnumerator CoolDown()
    {
        if (_spriteRenderer && inactiveSprite)
        {
            _spriteRenderer.sprite = inactiveSprite;
        }
        if (light) light.SetActive(false);
        if (AudioManager.instance && sound)
        {
            AudioManager.instance.PlayOneShot(sound, 1f, 1f);
        }
        // This runs before the coroutine's first yield, so the block is in place before Damage
        // returns and a second hit in the same frame is ignored.
        onCoolDown = true;

        yield return new WaitForSeconds(coolDown);

        onCoolDown = false;
        if (_spriteRenderer && activeSprite)
        {
            _spriteRenderer.sprite = activeSprite;
        }
        if (light) light.SetActive(true);
        if (onCoolDownEnd != null) onCoolDownEnd.Invoke();
    }

    public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
    {
        Damage(amount, damageType);
    }
    #endregion

    protected override void m_SetActive(bool active)
    {
        base.m_SetActive(active);

        // _active is the state held by the base class after the base call.
        if(light) light.SetActive(_active);

        if (_active)
        {
            onCoolDown = false;
            if (_spriteRenderer && activeSprite)
            {
                _spriteRenderer.sprite = activeSprite;
            }
        }
        else
        {
            if (_spriteRenderer && inactiveSprite)
            {
                _spriteRenderer.sprite = inactiveSprite;
            }

            // Stays blocked until the trigger is reactivated through this method.
            onCoolDown = true;
        }
    }

    /// <summary>
    /// Explicit interface member that hands damage code this component's transform.
    /// </summary>
    Transform IDamageable.transform
    {
        get { return transform; }
    }
}
