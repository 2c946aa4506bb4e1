/*
 * Abstract base for enemy characters that move on a NavMesh and fight the player. Start caches the
 * agent, collider, audio source and rigidbody, and records the standing base offset and collider
 * height that crouching scales. It then selects the inspector start weapon and calls the subclass
 * hook StartAI. Subclasses drive behaviour through currentState and the protected helpers here:
 * alert and distance checks, cover search, random NavMesh points, movement with walk or run
 * animation, and a raycast for the player. Weapon changes all go through the SelectWeapon
 * coroutine, which swaps the weapon at once but shows it and updates alertDistance only after a
 * delay; animator parameters are set through the inherited AnimatorAI methods.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Belderix.FPS;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

#endregion

namespace Belderix.AI
{
    /// <summary>
    /// Unity adds a NavMeshAgent when this component is added, so agent is normally found in Start;
    /// the collider, audio source and rigidbody fetched there have no such requirement.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public abstract class AI : AnimatorAI
    {
        #region enum

        /// <summary>
        /// Chosen per enemy in the inspector; no code in this class branches on it.
        /// </summary>
        public enum Behaviour
        {
            StationaryAttack, //alert defence
            AggressiveAttack, //alert attack
            CoverAttack //cover attack
        }

        /// <summary>
        /// This class writes only RELOAD and SWITCH_WEAPON; the other values are not set here.
        /// </summary>
        public enum State
        {
            None,
            IDLE,
            WALK,
            CHASE,
            PETROL,
            FIRE,
            RELOAD,
            AIM,
            COVER,
            ALERT,
            SWITCH_WEAPON,
            GRENADE,
            STANDING,
            Death
        }

        #endregion

        #region public

        public Behaviour currentBehavior;
        public State currentState;
        [SerializeField] private WeaponType startWeapon;
        [HideInInspector] public Transform player;

        /// <summary>
        /// IsAlert compares the player distance against this value. SelectWeapon overwrites it with
        /// the weapon's range once a switch completes, so the inspector value holds only until the
        /// first weapon is shown.
        /// </summary>
        public float alertDistance = 10.0f;
        public float runSpeed = 2.0f;
        /// <summary>
        /// GetRandomPositon samples within this radius, and the NavMesh snap then searches half of
        /// it.
        /// </summary>
        public float navemeshRandomRange = 10.0f;

        public Transform aimPoint;

        //weapon
        [SerializeField] private Weapon GrenadeWeapon;
        [SerializeField] private Weapon knifeWeapon;
        /// <summary>
        /// NextWeapon takes the first entry with ammo left, so the list order sets the preference.
        /// </summary>
        [SerializeField] private List<Weapon> heavyWeapons;

        [Range(1, 10)]
        public float coverTime = 2f;

        protected bool hasknife = false;
        protected bool hasGrenade = false;
        protected NavMeshAgent agent;
        protected const float weaponSwitchTime = 1f;
        protected const float weaponReloadTime = 2f;
        protected bool isDamaged;

        #endregion

        #region private

        /// <summary>
        /// Radius of GetCoverPoint's overlap search.
        /// </summary>
        [SerializeField, Range(1, 100)] private float coverRadius = 20.0f;
        private Weapon currentWeapon;
        private Weapon prevWeapon;
        private int weaponIndex;
        private float playerDistance;

        private CapsuleCollider capsuleCollider;
        private Rigidbody rb;
        private bool isCrouch;
        private Quaternion rotation;
        private Vector3 lookAt;
        /// <summary>
        /// This value and agentOffsetValue below are captured once in Start. CrouchAction lerps
        /// between each one and half of it, so later runtime changes to the agent or collider do
        /// not change the crouch range.
        /// </summary>
        private float colliderHeightValue = 0;
        protected AudioSource audioSource;
        private float agentOffsetValue = 0;
        /// <summary>
        /// Handle to the running crouch coroutine, kept so that Crouch can stop it.
        /// </summary>
        private IEnumerator crouchAction;
        #endregion
        

        #region UnityClass

        protected virtual void Start()
        {
            // StartCoroutine runs SelectWeapon up to its first wait right away, so the equip
            // trigger and the hiding of weapons happen here, before the components are fetched.
            // The weapon itself appears one weaponSwitchTime later.
            StartGun();
            agent = gameObject.GetComponent<NavMeshAgent>();
            capsuleCollider = gameObject.GetComponent<CapsuleCollider>();
            audioSource = gameObject.GetComponent<AudioSource>();
            rb = gameObject.GetComponent<Rigidbody>();
            // A value is recorded only for a component that exists; with none found, the stored
            // value stays 0.
            if (agent)
                agentOffsetValue = agent.baseOffset;
            if (capsuleCollider)
                colliderHeightValue = capsuleCollider.height;
            // Subclass setup runs last, after the cached components are set, but the start weapon
            // may still be waiting to show.
            StartAI();
        }

        /// <summary>
        /// Hook for subclasses, called once at the end of Start.
        /// </summary>
        protected abstract void StartAI();

        /// <summary>
        /// The heavy weapon index is the enum value minus Pistol's, so Pistol maps to
        /// heavyWeapons[0]; the heavyWeapons list must follow the enum order.
        /// </summary>
        private void StartGun()
        {
            // A WeaponType not listed here selects nothing and leaves currentWeapon unchanged.
            switch (startWeapon)
            {
                case Belderix.AI.WeaponType.Grenade:
                    StartCoroutine(SelectWeapon(GrenadeWeapon));
                    break;
                case Belderix.AI.WeaponType.Knife:
                    StartCoroutine(SelectWeapon(knifeWeapon));
                    break;
                case Belderix.AI.WeaponType.Pistol:
                case Belderix.AI.WeaponType.Shotgun:
                case Belderix.AI.WeaponType.MP5:
                case Belderix.AI.WeaponType.AK47:
                case Belderix.AI.WeaponType.M4:
                    // If M4 is four values after Pistol, index is 4 and heavyWeapons needs five
                    // entries. With fewer entries, the knife is selected instead.
                    var index = startWeapon - Belderix.AI.WeaponType.Pistol;
                    if (heavyWeapons.Count > index)
                        StartCoroutine(SelectWeapon(heavyWeapons[index]));
                    else
                        StartCoroutine(SelectWeapon(knifeWeapon));
                    break;
            }
        }

        #endregion

        #region BasicTask

        /// <summary>
        /// Re-selects the inspector start weapon, so every call restarts the switch delay.
        /// </summary>
        protected void Idle()
        {
            StartGun();
        }

        /// <summary>
        /// Gives the arms layer full weight and sets arms state 1, the same state Crouch restores
        /// when standing.
        /// </summary>
        protected void Aim()
        {
            SetArmsLayer(1);
            ArmsState(1);
        }

        /// <summary>
        /// Declared with the same name as AnimatorAI.Fire, this hides it, so it does not set the
        /// animator's Fire trigger itself. It turns only part of the way toward the player per
        /// call, and it needs a selected weapon.
        /// </summary>
        protected void Fire()
        {
            LookToPlayer();
            currentWeapon.Fire();
        }

        protected bool getIsCrouch()
        {
            return isCrouch;
        }

        /// <summary>
        /// Stops the running crouch lerp before it starts a new one, so two never overlap.
        /// </summary>
        public void Crouch(bool _crouch)
        {
            isCrouch = _crouch;
            if (crouchAction != null)
                StopCoroutine(crouchAction);
            crouchAction = CrouchAction(0.3f, isCrouch);
            StartCoroutine(crouchAction);
            // Crouching uses move state 2; standing returns to move state 0 and arms state 1.
            if (isCrouch)
            {
                MoveState(2);
            }
            else
            {
                MoveState(0);
                ArmsState(1);
            }
        }

        /// <summary>
        /// Over 0.3 s this lowers the agent base offset to half, e.g. 1.0 to 0.5. With the agent
        /// off it shrinks the collider instead. The last step reaches t = 1 and sets the end value.
        /// </summary>
        private IEnumerator CrouchAction(float time, bool isCrouch)
        {
            var elapsedTime = 0f;
            while (elapsedTime < time)
            {
                elapsedTime += Time.deltaTime;
                // The agent-or-collider choice is checked every frame, so enabling or disabling
                // the agent partway through switches what gets resized.
                if (agent && agent.enabled)
                {
                    if (isCrouch)
                    {
                        agent.baseOffset = Mathf.Lerp(agentOffsetValue, agentOffsetValue / 2f, (elapsedTime / time));
                    }
                    else
                    {
                        // Standing lerps from half back up. For example, after 0.15 s of 0.3 s, t
                        // is 0.5, which gives 0.75 for a base offset of 1.0.
                        agent.baseOffset = Mathf.Lerp(agentOffsetValue / 2f, agentOffsetValue, (elapsedTime / time));
                    }
                    
                }
                else
                {
                    if (isCrouch)
                    {
                        capsuleCollider.height = Mathf.Lerp(colliderHeightValue, colliderHeightValue / 2f,
                            (elapsedTime / time));
                    }
                    else
                    {
                        capsuleCollider.height = Mathf.Lerp(colliderHeightValue / 2f, colliderHeightValue,
                            (elapsedTime / time));
                    }
                }

                // Yields once per frame, so the step count depends on frame rate while the
                // duration stays about 0.3 s.
                yield return new WaitForEndOfFrame();
            }

            StopCoroutine("CrouchAction");
        }

        /// <summary>
        /// The weapon is swapped at once, but it is shown and alertDistance is updated only after
        /// weaponSwitchTime. All heavy weapons and the weapon held before are hidden first so that
        /// only the chosen one stays visible.
        /// </summary>
        private IEnumerator SelectWeapon(Weapon _currentWeapon)
        {
            // PrevWeapon switches back to this weapon. Selecting the same weapon twice makes it
            // equal to currentWeapon, so the weapon is hidden below and shown again after the
            // wait.
            prevWeapon = currentWeapon;
            currentWeapon = _currentWeapon;
            // A null weapon, such as an unassigned grenade or knife, takes the else branch: both
            // layers go to 0 and no weapon is held.
            if (currentWeapon)
            {
                EquipWeapon();
                print("current Weapon :" + currentWeapon.type.ToString());
                foreach (var weapon in heavyWeapons)
                    if (weapon != null && weapon.gameObject.activeInHierarchy)
                        weapon.gameObject.SetActive(false);
                if (prevWeapon)
                    prevWeapon.gameObject.SetActive(false);

                yield return new WaitForSeconds(weaponSwitchTime);
                // Until this point IsAlert still uses the old alertDistance.
                alertDistance = currentWeapon.range;
                currentWeapon.gameObject.SetActive(true);
                WeaponType(currentWeapon.animtionIndex);

                ShotgunAnimation(currentWeapon.isShotgun);

                LerpArmsLayer();
                SetArmsLayer(1);
                SetUpperBodyLayer(0);
                hasknife = false;

                // hasknife is cleared after the wait for every weapon. It ends true only when the
                // weapon's animation index is 1, whatever selected it, so a flag set by
                // SelectKnife does not survive otherwise.
                if (currentWeapon.animtionIndex == 1)
                {
                    ArmsState(0);
                    SetUpperBodyLayer(0);
                    hasknife = true;
                }
            }
            else
            {
                SetArmsLayer(0);
                SetUpperBodyLayer(0);
            }

            yield return null;
            StopCoroutine("SelectWeapon");
        }

        #endregion

        #region WeaponControl

        public void ReloadWeapon()
        {
            // Only records the state; nothing here reloads.
            currentState = State.RELOAD;
        }

        /// <summary>
        /// Clears the knife and grenade flags, then scans from index 0 for the first weapon with
        /// bulletLeft of at least 1. Because the scan always starts at 0 it does not cycle, and
        /// with no weapon found the held weapon stays as it is.
        /// </summary>
        public void NextWeapon()
        {
            currentState = State.SWITCH_WEAPON;
            hasknife = false;
            hasGrenade = false;
            for (var i = 0; i < heavyWeapons.Count; i++)
            {
                if (heavyWeapons[i].bulletLeft < 1) continue;
                StartCoroutine(SelectWeapon(heavyWeapons[i]));
                return;
            }

            Debug.LogError("Hands UP Animation");
        }


        /// <summary>
        /// With a null prevWeapon, the layers drop to 0 and no weapon is held.
        /// </summary>
        public void PrevWeapon()
        {
            currentState = State.SWITCH_WEAPON;
            StartCoroutine(SelectWeapon(prevWeapon));
        }

        /// <summary>
        /// If the grenade is missing or has no ammo, useGrenadeInCover is cleared and NextWeapon
        /// picks a heavy weapon.
        /// </summary>
        protected void SelectGrenade()
        {
            if (GrenadeWeapon && GrenadeWeapon.bulletLeft > 0)
            {
                hasknife = false;
                hasGrenade = true;
                StartCoroutine(SelectWeapon(GrenadeWeapon));
            }
            else
            {
                useGrenadeInCover = false;
                NextWeapon();
            }
        }

        /// <summary>
        /// Without a knife it falls back to NextWeapon.
        /// </summary>
        protected void SelectKnife()
        {
            if (knifeWeapon)
            {
                hasknife = true;
                hasGrenade = false;
                StartCoroutine(SelectWeapon(knifeWeapon));
            }
            else
            {
                NextWeapon();
            }
        }

        protected Weapon getCurrentWeapon()
        {
            return currentWeapon;
        }

        #endregion

        #region Function

        [SerializeField]
        private LayerMask coverLayerMask;

        public bool useGrenadeInCover;

        /// <summary>
        /// Returns the first CoverPoint whose inCover is false, found within coverRadius on
        /// coverLayerMask and closer than the current weapon's range minus 5. For example, a range
        /// of 20 accepts points under 15 units away. The order follows the OverlapSphere results,
        /// not distance, and null means no point qualified; the chosen point is not marked as taken
        /// here.
        /// </summary>
        protected CoverPoint GetCoverPoint()
        {
            var cols = Physics.OverlapSphere(transform.position, coverRadius, coverLayerMask);
            print("Lenght" + cols.Length);
            for (var i = 0; i < cols.Length; i++)
            {
                var _coverPoint = cols[i].GetComponent<CoverPoint>();
                if (_coverPoint && !_coverPoint.inCover &&
                    Vector3.Distance(transform.position, _coverPoint.transform.position) <
                    currentWeapon.range - 5)
                {
                    return _coverPoint;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true once damaged at any distance, or when the player is within alertDistance
        /// inclusive.
        /// </summary>
        protected bool IsAlert()
        {
            if (isDamaged || getPlayerDistnce() <= alertDistance)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The square root of the squared magnitude is the vector length; the result is also cached
        /// in playerDistance. player is hidden from the inspector and is not assigned in this
        /// class.
        /// </summary>
        protected float getPlayerDistnce()
        {
            playerDistance = Mathf.Sqrt( (player.transform.position - transform.position).sqrMagnitude);
            return playerDistance;
        }

        /// <summary>
        /// Slerps a fraction of Time.deltaTime * 10 toward the player per call, about 0.16 at 60
        /// fps, so a full turn takes repeated frames. The direction includes any height difference,
        /// so the body can tilt.
        /// </summary>
        protected void LookToPlayer()
        {
            lookAt = (player.position - transform.position).normalized;
            rotation = Quaternion.LookRotation(lookAt);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 10);
        }

        /// <summary>
        /// Vector3.zero is also the failure value, so callers cannot tell a failed search from a
        /// real point at the origin.
        /// </summary>
        protected Vector3 GetRandomPositon()
        {
            Vector3 point;
            if (RandomPoint(transform.position
                , navemeshRandomRange, out point))
            {
                return point;
            }

            return Vector3.zero;
        }
        
        private bool RandomPoint(Vector3 center, float range, out Vector3 result)
        {
            // Makes up to 30 tries, each picking a point in a sphere of the given radius and
            // snapping it to the NavMesh within half that radius; for example, range 10 searches 5
            // units around the sample. The first hit wins.
            for (var i = 0; i < 30; i++)
            {
                var randomPoint = center + Random.insideUnitSphere * range;
                NavMeshHit hit;
                if (NavMesh.SamplePosition(randomPoint, out hit, range / 2, NavMesh.AllAreas))
                {
                    result = hit.position;
                    return true;
                }
            }

            result = Vector3.zero;
            return false;
        }

        #endregion

        #region AnimationControl

        /// <summary>
        /// Re-enables the agent and clears isStopped on every call, so it undoes a stop from
        /// RunAnimation(false), WalkAnimation(false) or IsReached. Running is the default.
        /// </summary>
        protected void SetAgentPosition(Vector3 position, bool isWalk = false)
        {
            if (agent)
            {
                agent.enabled = true;
                agent.isStopped = false;
                if (isWalk) WalkAnimation(true);
                else RunAnimation(true);
                agent.SetDestination(position);
            }
        }

        /// <summary>
        /// Walking sets agent speed 1.5 and forward speed 1 but leaves MoveState unchanged, whereas
        /// running sets it to 1.
        /// </summary>
        protected void WalkAnimation(bool isWalk)
        {
            if (isWalk)
            {
                agent.speed = 1.5f;
                MoveDirection(1);
                ForwardSpeed(1);
                Move(0, 1);
            }
            else
            {
                MoveDirection(0);
                MoveState(0);
                agent.isStopped = true;
            }
        }

        protected void RunAnimation(bool isRun)
        {
            if (isRun)
            {
                // Agent speed is fixed at 3, and runSpeed only feeds the animator's ForwardSpeed,
                // so changing runSpeed does not change how fast the agent moves.
                agent.speed = 3;
                MoveDirection(1);
                ForwardSpeed(runSpeed);
                MoveState(1);
                Move(0, 1);
            }
            else
            {
                MoveDirection(0);
                MoveState(0);
                Move(0, 0);
                agent.isStopped = true;
            }
        }

        /// <summary>
        /// Arrival means the remaining distance is under stoppingDistance plus 0.5; for example, a
        /// stoppingDistance of 1 requires under 1.5. On arrival it also stops the agent and the run
        /// animation, so this check halts movement as a side effect.
        /// </summary>
        protected bool IsReached()
        {
            if (agent)
            {
                if (agent.remainingDistance < 0.5f + agent.stoppingDistance)
                {
                    RunAnimation(false);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Attack

        /// <summary>
        /// Turns one step toward the player, then casts from aimPoint along its forward axis up to
        /// the weapon's range on the weapon's hitLayers. It returns true only if the first hit has
        /// the Player tag, so anything closer in between blocks detection.
        /// </summary>
        public bool IsDetectEnemy()
        {
            LookToPlayer();
            return GetRaycastHit(aimPoint.position, aimPoint.forward,
                currentWeapon.range, currentWeapon.hitLayers);
        }

        /// <summary>
        /// Shared by every raycast and holds the last result.
        /// </summary>
        private RaycastHit hit;
        private Ray ray;


        private bool GetRaycastHit(Vector3 origin, Vector3 direction
            , float hitDistance, LayerMask mask)
        {
            ray = new Ray(origin, direction);
            if (Physics.Raycast(ray, out hit, hitDistance, mask))
            {
                if (hit.collider.CompareTag("Player"))
                {
                    Debug.DrawLine(origin, hit.point, Color.red, 5.0f);
                    return true;
                }
            }

            // The green line marks both misses and hits on objects other than the player.
            Debug.DrawLine(origin, origin + direction * hitDistance, Color.green);

            return false;
        }

        #endregion
    }
}
