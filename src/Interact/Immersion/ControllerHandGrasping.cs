/*
 * Turns two analog controller triggers into grasp events for each hand. Every frame, Update
 * compares each trigger value with m_triggerThreshold and tracks a per-hand closed flag, so the
 * opened and closed events fire on transitions. When m_echoTime is positive, the closed event
 * repeats every frame for that many seconds after a press instead of firing once. Separately, the
 * component listens to the physics scene and refreshes the grasp manipulator's parts whenever the
 * simulation becomes active.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using RalmeTor.Assembly;
using RalmeTor.Core;

namespace Interact.Immersion
{
	/// <summary>
	/// Read the user's controller inputs
	/// </summary>
    public class ControllerHandGrasping : MonoBehaviour
    {
        /// <summary>
        /// Seconds during which the closed event repeats each frame after a press; zero or less
        /// gives a single event at the press.
        /// </summary>
        [FormerlySerializedAs("echoTime")]
        public float m_echoTime = 0f;

        /// <summary>
        /// Values at or above this count as closed and values below it count as open, so the same
        /// value is used for both directions.
        /// </summary>
        [FormerlySerializedAs("triggerThreshold")]
        [Range(0, 1)]
        public float m_triggerThreshold = 0.8f;
        /// <summary>
        /// Time.time of the last press while an echo runs, otherwise 0; the initial -1 is reset to
        /// 0 on the first Update.
        /// </summary>
        private float m_echoStartRight = -1f;
        private float m_echoStartLeft = -1f;
        private bool m_handTriggerRightClosed = false;
        private bool m_handTriggerLeftClosed = false;

        [SerializeField] InputActionReference m_leftTriggerAction;
        [SerializeField] InputActionReference m_rightTriggerAction;

        [FormerlySerializedAs("onRightHandClosed")]
        public EventTrigger.TriggerEvent m_onRightHandClosed;
        [FormerlySerializedAs("onRightHandOpened")]
        public EventTrigger.TriggerEvent m_onRightHandOpened;
        [FormerlySerializedAs("onLeftHandClosed")]
        public EventTrigger.TriggerEvent m_onLeftHandClosed;
        [FormerlySerializedAs("onLeftHandOpened")]
        public EventTrigger.TriggerEvent m_onLeftHandOpened;

        private XdeScene xdeScene;
        private XdeAsbOperatorGraspManipulator m_graspManipulator;

        private void Awake() 
        {
            // Fetched in Awake because OnEnable, which runs after Awake, subscribes through it.
            xdeScene = Interact.Simulation.InteractPhysicsManager.Instance.XdeScene;
            m_graspManipulator = transform.GetComponent<XdeAsbOperatorGraspManipulator>();
        }

        private void OnEnable()
        {
            xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
        }

        private void OnDisable()
        {
            xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
        }

        private void SimulationStateChanged(SIMULATION_STATE p_state)
        {
            // The manipulator component may be absent, so it is checked before use.
            if (m_graspManipulator != null && p_state == SIMULATION_STATE.ACTIVE)
                m_graspManipulator.UpdateParts();
        }

        void Update()
        {
            float right = m_rightTriggerAction.action.ReadValue<float>();
            if (right >= m_triggerThreshold && !m_handTriggerRightClosed)
            {
                m_echoStartRight = Time.time;
                if (m_echoTime <= 0f)
                    m_onRightHandClosed.Invoke(new BaseEventData(EventSystem.current));
                m_handTriggerRightClosed = true;
            }
            else if (right < m_triggerThreshold && m_handTriggerRightClosed)
            {
                BaseEventData eventData = new BaseEventData(EventSystem.current);
                m_onRightHandOpened.Invoke(eventData);
                // Clearing the start time stops any echo that is still running, so no closed event
                // follows the opened one.
                m_echoStartRight = 0f;
                m_handTriggerRightClosed = false;
            }
            // With m_echoTime 0.5 and a press at t=2.0, the closed event fires on each frame until
            // t reaches 2.5, or stops earlier if the trigger is released.
            if (m_echoStartRight > 0f && Time.time - m_echoStartRight < m_echoTime)
                m_onRightHandClosed.Invoke(new BaseEventData(EventSystem.current));
            else
                m_echoStartRight = 0f;

            // The left hand repeats the right-hand logic with its own flag and echo start time.
            float left = m_leftTriggerAction.action.ReadValue<float>();
            if (left >= m_triggerThreshold && !m_handTriggerLeftClosed)
            {
                m_echoStartLeft = Time.time;
                if (m_echoTime <= 0f)
                    m_onLeftHandClosed.Invoke(new BaseEventData(EventSystem.current));
                m_handTriggerLeftClosed = true;
            }
            else if (left < m_triggerThreshold && m_handTriggerLeftClosed)
            {
                BaseEventData eventData = new BaseEventData(EventSystem.current);
                m_onLeftHandOpened.Invoke(eventData);
                m_echoStartLeft = 0f;
                m_handTriggerLeftClosed = false;
            }
            if (m_echoStartLeft > 0f && Time.time - m_echoStartLeft < m_echoTime)
                m_onLeftHandClosed.Invoke(new BaseEventData(EventSystem.current));
            else
                m_echoStartLeft = 0f;
        }
    }
}
