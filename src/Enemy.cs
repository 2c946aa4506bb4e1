#region

using System.Collections;
using UnityEngine;

#endregion

namespace Belderix.AI
{
    /// <summary>
    /// The concrete enemy: patrols until alert, then attacks in the way currentBehavior names.
    /// DamageManager hands it the damage of each body part.
    /// </summary>
    public class Enemy : AI
    {
        #region private

        [SerializeField] private float health = 100f;
        private CoverPoint coverPoint;
        /// <summary>
        /// Set once the cover point is reached and the crouch and stand cycle runs.
        /// </summary>
        private bool isCovered;
        private bool isStanding;
        /// <summary>
        /// Set while a weapon switch or reload holds the enemy.
        /// </summary>
        private bool isHolding;

        #endregion

        #region UnityClass

        /// <summary>
        /// The animator is set before AI.Start, whose StartGun touches it at once.
        /// </summary>
        protected override void Start()
        {
            animator = GetComponent<Animator>();
            base.Start();
        }

        protected override void StartAI()
        {
            player = GameObject.FindGameObjectWithTag("Player").transform;
            currentState = State.IDLE;
        }

        private void Update()
        {
            if (currentState == State.Death || !getCurrentWeapon() || isHolding)
                return;

            if (currentState == State.SWITCH_WEAPON || currentState == State.RELOAD)
            {
                StartCoroutine(Hold(currentState == State.RELOAD ? weaponReloadTime : weaponSwitchTime));
                return;
            }

            if (!IsAlert())
            {
                Patrol();
                return;
            }

            switch (currentBehavior)
            {
                case Behaviour.StationaryAttack:
                    Attack(IsDetectEnemy());
                    break;
                case Behaviour.AggressiveAttack:
                    Chase();
                    break;
                case Behaviour.CoverAttack:
                    TakeCover();
                    break;
            }
        }

        #endregion

        #region Behaviour

        private void Patrol()
        {
            if (currentState == State.PETROL && !IsReached())
                return;
            currentState = State.PETROL;
            SetAgentPosition(GetRandomPositon(), true);
        }

        /// <summary>
        /// Stops, aims and fires while the player is seen; a dry weapon switches to the next one.
        /// </summary>
        private void Attack(bool seesPlayer)
        {
            RunAnimation(false);
            Aim();
            currentState = seesPlayer ? State.FIRE : State.AIM;
            if (!seesPlayer)
                return;
            if (getCurrentWeapon().bulletLeft < 1)
                NextWeapon();
            else
                Fire();
        }

        private void Chase()
        {
            if (getPlayerDistnce() <= alertDistance && IsDetectEnemy())
            {
                Attack(true);
                return;
            }

            currentState = State.CHASE;
            SetAgentPosition(player.position);
        }

        /// <summary>
        /// Takes a free cover point in reach and runs there; with none it attacks as it chases.
        /// </summary>
        private void TakeCover()
        {
            if (!coverPoint)
            {
                coverPoint = GetCoverPoint();
                if (!coverPoint)
                {
                    Chase();
                    return;
                }

                coverPoint.inCover = true;
                currentState = State.COVER;
                SetAgentPosition(coverPoint.transform.position);
            }
            else if (!isCovered)
            {
                if (!IsReached())
                    return;
                isCovered = true;
                StartCoroutine(CoverCycle());
            }
            else if (isStanding)
            {
                Attack(IsDetectEnemy());
            }
        }

        /// <summary>
        /// Crouches for coverTime, then stands for coverTime: firing, or throwing a grenade when
        /// useGrenadeInCover is set.
        /// </summary>
        private IEnumerator CoverCycle()
        {
            while (true)
            {
                currentState = State.COVER;
                Crouch(true);
                yield return new WaitForSeconds(coverTime);
                Crouch(false);
                if (useGrenadeInCover)
                    SelectGrenade();
                if (useGrenadeInCover)
                {
                    currentState = State.GRENADE;
                    yield return new WaitForSeconds(weaponSwitchTime);
                    LookToPlayer();
                    Pull();
                    ThrowGrenade();
                    getCurrentWeapon().Fire();
                    PrevWeapon();
                }
                else
                {
                    isStanding = true;
                }

                yield return new WaitForSeconds(coverTime);
                isStanding = false;
            }
        }

        private IEnumerator Hold(float time)
        {
            isHolding = true;
            yield return new WaitForSeconds(time);
            isHolding = false;
            currentState = State.ALERT;
        }

        #endregion

        #region Function

        public void ApplyDamage(float damage, Transform hitPart, Transform attacker, bool isExplosion)
        {
            if (currentState == State.Death)
                return;
            health -= damage;
            isDamaged = true;
            OnHit();
            if (health > 0)
                return;

            currentState = State.Death;
            StopAllCoroutines();
            RunAnimation(false);
            if (coverPoint)
                coverPoint.inCover = false;
        }

        #endregion
    }
}
