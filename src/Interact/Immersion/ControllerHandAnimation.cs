/*
 * Drives a hand Animator from controller input. Each Update reads the trigger and, depending on
 * whether the interaction manager allows grasping, moves either Flex or Pinch toward it while
 * easing the other back to zero. It also blends the point and thumb layers from the rest-touch
 * actions, whose performed and canceled callbacks only set flags. Every value moves by at most
 * Time.deltaTime * m_animationSpeed per frame and is pushed to the Animator in UpdateAnimStates,
 * using the layer indices and hashes resolved in Start.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Interact.Immersion.Interaction;

namespace Interact.Immersion
{
    public class ControllerHandAnimation : MonoBehaviour
    {
        private const string ANIM_LAYER_NAME_POINT = "Point Layer";
        private const string ANIM_LAYER_NAME_THUMB = "Thumb Layer";
        private const string ANIM_PARAM_NAME_FLEX = "Flex";
        private const string ANIM_PARAM_NAME_POSE = "Pose";
        private const string ANIM_PARAM_NAME_PINCH = "Pinch";

        /// <summary>
        /// Units of parameter change per second: each frame a value moves at most Time.deltaTime
        /// times this, so at 10 a full 0-to-1 change takes about 0.1 s.
        /// </summary>
        [SerializeField]
        private float m_animationSpeed = 10.0f;
        [SerializeField]
        [Range(0, 1)]
        private float m_maxThumbBlend = 0.6f;
        [SerializeField]
        [Range(0, 1)]
        private float m_maxIndexBlend = 0.9f;
        [SerializeField]
        [Range(0, 1)]
        private float m_maxFlex = 0.9f;
        [SerializeField]
        [Range(0, 1)]
        private float m_maxPinch = 0.9f;
        
        [SerializeField]
        private ControllerInteractionManager m_interactionManager;

        [Header("Animation")]
        [SerializeField]
        private Animator m_animator;

        [Header("Input")]
        [SerializeField]
        private InputActionReference m_thumbUpAction;
        [SerializeField]
        private InputActionReference m_pointAction;
        [SerializeField]
        private InputActionReference m_triggerAction;

        /// <summary>
        /// Resolved in Start; GetLayerIndex gives -1 for a layer name the controller lacks.
        /// </summary>
        private int m_animLayerIndexThumb = -1;
        private int m_animLayerIndexPoint = -1;
        private int m_animParamIndexFlex = -1;
        private int m_animParamIndexPose = -1;
        private int m_animParamIndexPinch = -1;
        private float m_pinch = 0;
        private float m_flex = 0;
        private float m_pointBlend = 0;
        private float m_thumbsUpBlend = 0;
        /// <summary>
        /// These two flags are set while the thumb-up and point actions are performed and cleared
        /// on cancel; Update reads them to steer the layer blends.
        /// </summary>
        private bool m_thumbRestActivated = false;
        private bool m_indexRestActivated = false;

        private void Start()
        {
            m_animLayerIndexPoint = m_animator.GetLayerIndex(ANIM_LAYER_NAME_POINT);
            m_animLayerIndexThumb = m_animator.GetLayerIndex(ANIM_LAYER_NAME_THUMB);
            m_animParamIndexFlex = Animator.StringToHash(ANIM_PARAM_NAME_FLEX);
            m_animParamIndexPose = Animator.StringToHash(ANIM_PARAM_NAME_POSE);
            m_animParamIndexPinch = Animator.StringToHash(ANIM_PARAM_NAME_PINCH);
        }

        private void OnThumbUpPerformed(InputAction.CallbackContext p_obj)
        {
            m_thumbRestActivated = true;
        }

        private void OnThumbUpCanceled(InputAction.CallbackContext p_obj)
        {
            m_thumbRestActivated = false;
        }

        private void OnPointPerformed(InputAction.CallbackContext p_obj)
        {
            m_indexRestActivated = true;
        }

        private void OnPointCanceled(InputAction.CallbackContext p_obj)
        {
            m_indexRestActivated = false;
        }

        /// <summary>
        /// Resets every blend and flag so a re-enabled hand starts open, then subscribes the rest
        /// callbacks; OnDisable removes the same four handlers.
        /// </summary>
        protected void OnEnable()
        {
            m_pinch = 0;
            m_flex = 0;
            m_pointBlend = 0;
            m_thumbsUpBlend = 0;
            m_thumbRestActivated = false;
            m_indexRestActivated = false;
            m_thumbUpAction.action.performed += OnThumbUpPerformed;
            m_thumbUpAction.action.canceled += OnThumbUpCanceled;
            m_pointAction.action.performed += OnPointPerformed;
            m_pointAction.action.canceled += OnPointCanceled;
        }

        protected void OnDisable()
        {
            m_thumbUpAction.action.performed -= OnThumbUpPerformed;
            m_thumbUpAction.action.canceled -= OnThumbUpCanceled;
            m_pointAction.action.performed -= OnPointPerformed;
            m_pointAction.action.canceled -= OnPointCanceled;
        }

        protected void Update()
        {
            float triggerInput = m_triggerAction.action.ReadValue<float>();

            if (m_interactionManager.CanGrasp())
            {
                // While an object is attached or overlapping, flex is blocked from rising: it can
                // only hold or relax, so the fingers do not close further into the object.
                bool lockInput = m_interactionManager.AttachedOrOverlapping;
                m_flex = LerpAnimationParameter(m_flex, triggerInput, lockInput, m_maxFlex);
                m_pinch = LerpAnimationParameter(m_pinch, 0.0f, false, m_maxPinch);
            }
            else
            {
                // When grasping is not possible the trigger drives pinch instead and flex relaxes
                // to zero.
                m_flex = LerpAnimationParameter(m_flex, 0.0f, false, m_maxFlex);
                m_pinch = LerpAnimationParameter(m_pinch, triggerInput, false, m_maxPinch);
            }

            // True only when the trigger is below 0.1; at 0.1 or more both layer weights fall to
            // zero.
            bool isTriggerDown = triggerInput < 0.1f;
            m_thumbsUpBlend = LerpLayerWeight(m_thumbRestActivated, isTriggerDown, m_thumbsUpBlend, m_maxThumbBlend);
            m_pointBlend = LerpLayerWeight(m_indexRestActivated, isTriggerDown, m_pointBlend, m_maxIndexBlend);

            UpdateAnimStates();
        }

        private float LerpAnimationParameter(float p_oldValue, float p_value, bool p_block, float p_maxValue)
        {
            if (p_block)
            {
                // Capping the target at the old value lets the parameter fall but never rise.
                p_value = Mathf.Min(p_value, p_oldValue);
            }

            float dt = Time.deltaTime * m_animationSpeed;
            float amplitude = Mathf.Abs(p_value - p_oldValue);
            float sign = Mathf.Sign(p_value - p_oldValue);
            // Steps toward the target by at most dt and clamps to [0, p_maxValue]; e.g. old 0.2,
            // target 1, deltaTime 0.016 and speed 10 give dt 0.16 and a result of 0.36, and a
            // target of 1 stops at a max of 0.9.
            return Mathf.Clamp(p_oldValue + Mathf.Min(amplitude, dt) * sign, 0.0f, p_maxValue);
        }

        private float LerpLayerWeight(bool p_isDown, bool p_isActive, float p_currentValue, float p_maxValue)
        {
            float dt = Time.deltaTime * m_animationSpeed;

            if (!p_isActive)
            {
                return Mathf.MoveTowards(p_currentValue, 0.0f, dt);
            }

            // With the layer active, a performed rest action lowers the weight and its absence
            // raises it, by dt per frame, within [0, p_maxValue].
            float sign = p_isDown ? -1.0f : 1.0f;
            return Mathf.Clamp(p_currentValue + dt * sign, 0.0f, p_maxValue);
        }

        private void UpdateAnimStates()
        {
            m_animator.SetInteger(m_animParamIndexPose, 0);
            m_animator.SetFloat(m_animParamIndexFlex, m_flex);
            m_animator.SetLayerWeight(m_animLayerIndexPoint, m_pointBlend);
            m_animator.SetLayerWeight(m_animLayerIndexThumb, m_thumbsUpBlend);
            m_animator.SetFloat(m_animParamIndexPinch, m_pinch);
        }
    }
}
