/*
 * Per-body-part hit receiver: it scales incoming damage by this part's multiplier and forwards it,
 * with this part's transform, to the Enemy found on this object or a parent.
 */
#region

using UnityEngine;

#endregion

namespace Belderix.AI
{
    public class DamageManager : MonoBehaviour
    {
        private Transform myTransform;
        private Enemy _enemy;

        [Range(0.1f, 10), SerializeField, Tooltip("Specify with body Parts " +
                                                  " if it is head than Damage multiplier is max ")]

        private float damageMultiplier = 1;

        #region Function

        public void ApplyDamage(float damage, Transform attacker, bool isExplosion)
        {
            // Damage is dropped silently when OnEnable found no Enemy.
            if (_enemy)
                _enemy.ApplyDamage(damage * damageMultiplier, myTransform, attacker, isExplosion);
        }

        #endregion

        #region UnityClass
        private void OnEnable()
        {
            myTransform = transform;
            // Looked up on every enable, so a new parent takes effect after re-enabling.
            _enemy = gameObject.GetComponentInParent<Enemy>();
        }
        #endregion
    }
}
