/*
 * Wrapper over a Unity Animator: each public method writes one named animator parameter, trigger
 * or layer weight, or sets a bone transform, so subclasses such as AI can drive animation without
 * parameter strings. Layer 1 is the arms layer and layer 2 the upper-body layer. LerpArmsLayer
 * blends the arms weight in a coroutine whose per-frame steps overwrite any weight set in between.
 * The animator field must be assigned before any method runs, and this class does not assign it.
 */
using DraneVo;
using UnityEngine;

namespace Belderix.AI
{
    public class AnimatorAI : MonoBehaviour, AnimtorInterface
    {
        /// <summary>
        /// Bones are optional; each setter skips a bone left unassigned.
        /// </summary>
        [SerializeField] private Transform headBone;
        [SerializeField] private Transform chestBone;
        [SerializeField] private Transform spineBone;
        protected Animator animator;

        /// <summary>
        /// Each string must match an Animator controller parameter exactly, with the type noted
        /// above it. Unity logs a warning instead of setting a parameter that does not exist.
        /// </summary>
        private const string strafeAmmountString = "StrafeAmt";
        /// <summary>
        /// float
        /// </summary>
        private const string moveXString = "MoveX";
        /// <summary>
        /// float
        /// </summary>
        private const string moveYString = "MoveY";
        /// <summary>
        /// int
        /// </summary>
        private const string moveDirectionString = "MoveDir";
        /// <summary>
        /// int
        /// </summary>
        private const string proneTransitionString = "ProneTransition";
        /// <summary>
        /// float
        /// </summary>
        private const string swimgString = "SwimBlend";
        /// <summary>
        /// int
        /// </summary>
        private const string moveStateString = "MoveState";
        /// <summary>
        /// float
        /// </summary>
        private const string forwardSpeedString = "ForwardSpeed";
        /// <summary>
        /// bool
        /// </summary>
        private const string shotgunAnimString = "ShotgunAnim";
        /// <summary>
        /// bool
        /// </summary>
        private const string offHandMeleeBashString = "OffhandMeleeBash";
        /// <summary>
        /// int
        /// </summary>
        private const string armsStateString = "ArmsState";
        /// <summary>
        /// Action
        /// </summary>
        private const string pulleString = "Pull";
        /// <summary>
        /// Action
        /// </summary>
        private const string throwString = "Throw";
        /// <summary>
        /// Action
        /// </summary>
        private const string fireString = "Fire";
        /// <summary>
        /// int
        /// </summary>
        private const string weaponTypeString = "WeaponType";
        /// <summary>
        /// bool
        /// </summary>
        private const string rpgString = "RPG";

        private const string equipWeaponString = "EquipWeapon";
        private const string onHitString = "OnHit";
        
        /// <summary>
        /// The layer the running blend writes to; only LerpArmsLayer sets it, always to the arms
        /// layer.
        /// </summary>
        private int currentLayerIndex;
        private System.Collections.IEnumerator layerLerp;
        /// <summary>
        /// Layer indices in the controller; base layer 0 is not touched in this class.
        /// </summary>
        private const int armsLayerId = 1;
        private const int upperBodyLayerId = 2;
        /// <summary>
        /// Damping applies only to StrafeAmmount; the other float setters apply their values at
        /// once.
        /// </summary>
        private const float dampTime = 0.4f;

        public void OnHit()
        {
            animator.SetTrigger(onHitString);
        }

        public void EquipWeapon()
        {
            animator.SetTrigger(equipWeaponString);
        }

        /// <summary>
        /// Sets world-space angles over the bone's pose. The Animator rewrites bones each frame, so
        /// this holds only when called after animation is evaluated, such as in LateUpdate.
        /// </summary>
        public void SetHeadEulerAngle(Vector3 eularAngle)
        {
            if (headBone)
                headBone.eulerAngles = eularAngle;
        }

        /// <summary>
        /// Sets a world rotation and follows the same timing rule as the head.
        /// </summary>
        public void SetChestRotation(Quaternion rotation)
        {
            if (chestBone)
                chestBone.rotation = rotation;
        }

        public void SetSpineEulerAngle(Vector3 eularAngle)
        {
            if (spineBone)
                spineBone.eulerAngles = eularAngle;
        }

        /// <summary>
        /// The upper-body layer goes to full weight before the trigger so the throw plays over the
        /// lower body; SelectWeapon sets it back to 0.
        /// </summary>
        public void ThrowGrenade()
        {
            SetUpperBodyLayer(1);
            animator.SetTrigger(throwString);
        }

        public void Pull()
        {
            animator.SetTrigger(pulleString);
        }

        /// <summary>
        /// Moves the arms to state 2 before the trigger.
        /// </summary>
        public void Fire()
        {
            ArmsState(2);
            animator.SetTrigger(fireString);
        }

        public void WeaponType(int index)
        {
            animator.SetInteger(weaponTypeString, index);
        }
        
        public void StrafeAmmount(float ammount)
        {
            // Damped SetFloat moves the value toward ammount over about dampTime, so it must be
            // called every frame to converge.
            animator.SetFloat(strafeAmmountString, ammount, dampTime, Time.deltaTime);
        }

        public void Move(float x, float y)
        {
            animator.SetFloat(moveXString, x);
            animator.SetFloat(moveYString, y);
        }

        public void MoveState(int stateId)
        {
            animator.SetInteger(moveStateString, stateId);
        }

        public void MoveDirection(int index)
        {
            animator.SetInteger(moveDirectionString, index);
        }

        public void ForwardSpeed(float speed)
        {
            animator.SetFloat(forwardSpeedString, speed);
        }

        public void ProneTransition(int transitionID)
        {
            animator.SetInteger(proneTransitionString, transitionID);
        }

        public void ArmsState(int index)
        {
            animator.SetInteger(armsStateString, index);
        }

        public void Swim(float blendValue)
        {
            animator.SetFloat(swimgString, blendValue);
        }

        public void ShotgunAnimation(bool isTrue)
        {
            animator.SetBool(shotgunAnimString, isTrue);
        }

        public void OffHandMeleeBash(bool isTrue)
        {
            animator.SetBool(offHandMeleeBashString, isTrue);
        }

        public void RpgAnimation(bool isPlay)
        {
            animator.SetBool(rpgString, isPlay);
        }

        public void SetArmsLayer(float weight)
        {
            animator.SetLayerWeight(armsLayerId, weight);
        }

        public void SetUpperBodyLayer(float weight)
        {
            animator.SetLayerWeight(upperBodyLayerId, weight);
        }

        /// <summary>
        /// Stops the running blend before it starts a new one.
        /// </summary>
        public void LerpArmsLayer()
        {
            currentLayerIndex = armsLayerId;
            if (layerLerp != null)
                StopCoroutine(layerLerp);
            layerLerp = LerpLayerValue();
            StartCoroutine(layerLerp);
        }

        /// <summary>
        /// Blends the layer weight one step a frame: up from 0 to 1 over 20 s, then down to 0 over
        /// 2 s. SelectWeapon sets the weight to 1 right after calling this, which holds until the
        /// next frame's step.
        /// </summary>
        private System.Collections.IEnumerator LerpLayerValue()
        {
            // At 60 fps each step adds about 0.00083, so the rise takes around 1200 frames.
            for (var a = 0f; a <= 1; a += Time.deltaTime / 20f)
            {
                animator.SetLayerWeight(currentLayerIndex, a);
                yield return null;
            }

            // The fall takes about 120 frames at 60 fps. Each loop exits once a passes its bound,
            // so exactly 1 or 0 may never be written.
            for (var a = 1f; a >= 0; a -= Time.deltaTime / 2f)
            {
                animator.SetLayerWeight(currentLayerIndex, a);
                yield return null;
            }

            yield return null;
            StopCoroutine(LerpLayerValue());
        }
    }
}
