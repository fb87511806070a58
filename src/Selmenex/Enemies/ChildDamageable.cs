using UnityEngine;
using Selmenex;

namespace Selmenex.Enemies
{
    //  Used for Enemies with damageable children colliders
    //  Allows the Projectile & Player to damage these children colliders
    public class ChildDamageable : MonoBehaviour, IDamageable
    {
        public Enemy parentEnemy;

        Transform IDamageable.transform { get { return transform; } }

        /// <summary>
        /// Forwards damage to the parent, so all of its rules, such as the disabled check, still
        /// apply.
        /// </summary>
        public void Damage(float amount, DamageType damageType)
        {
            parentEnemy.Damage(amount, damageType);
        }

        public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
        {
            parentEnemy.Damage(amount, damageType, ignoreInvincible);
        }
    }
}
