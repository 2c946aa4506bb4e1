#region

using System.Collections.Generic;
using Belderix.AI;
using UnityEngine;

#endregion

namespace Belderix.FPS
{
    /// <summary>
    /// A weapon the AI holds. Each shot launches the first inactive bullet of the weapon's own pool.
    /// </summary>
    public class Weapon : MonoBehaviour
    {
        #region public

        public WeaponType type;
        public float range = 20f;
        /// <summary>
        /// The Animator's WeaponType value; 1 is treated as the knife.
        /// </summary>
        public int animtionIndex;
        public bool isShotgun;
        public int bulletLeft;
        public LayerMask hitLayers;

        #endregion

        #region private

        [SerializeField] private List<BulletHandler> bullets = new List<BulletHandler>();
        [SerializeField, Range(0.05f, 2)] private float fireInterval = 0.2f;
        private float nextFireTime;

        #endregion

        #region Function

        /// <summary>
        /// AI calls this every frame while firing, so it shoots at most once per fireInterval. A shot
        /// spends one round; nothing happens with no round left.
        /// </summary>
        public void Fire()
        {
            if (bulletLeft < 1 || Time.time < nextFireTime)
                return;
            nextFireTime = Time.time + fireInterval;
            bulletLeft--;
            var bullet = bullets.Find(b => !b.gameObject.activeSelf);
            if (!bullet)
                return;
            bullet.transform.position = transform.position;
            bullet.transform.rotation = transform.rotation;
            bullet.gameObject.SetActive(true);
        }

        #endregion
    }
}
