#region

using UnityEngine;

#endregion

namespace Belderix.AI
{
    public class BulletHandler : MonoBehaviour
    {
        [Range(5, 100)] public float speed;
        [SerializeField, Range(1, 200)] private float maxSpeed;

        private Rigidbody rb;
        [Range(0.1f, 5), SerializeField] private float speedMult = 1;
        [Range(1,10), SerializeField] private float life = 5;
        #region UnityClass

        /// <summary>
        /// The bullet disables itself after its life in seconds, which suits pooled reuse; each
        /// enable cancels the timeout still pending from an earlier use and schedules a new one.
        /// </summary>
        private void OnEnable()
        {
            CancelInvoke("DeActive");
            Invoke("DeActive", life);
        }

        

        private void DeActive()
        {
            gameObject.SetActive(false);
        }
        private void Start()
        {
            rb = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (rb != null)
            {
                // Speed grows by the multiplier each physics step until it reaches maxSpeed. It
                // can end up above maxSpeed, e.g. 90 times 1.2 gives 108 with a cap of 100. A
                // multiplier below 1 makes the bullet slow down instead.
                if (speed < maxSpeed)
                    speed = speed * speedMult;
                rb.velocity = transform.forward * speed;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Any trigger contact ends the bullet; no damage is applied here.
            gameObject.SetActive(false);

            Debug.Log("Collide with : " + other.gameObject.name);
        }

        #endregion
    }
}
