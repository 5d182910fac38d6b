using System;
using System.Collections.Generic;
using RalmeTor.Core;
using RalmeTor.Core.UI;
using UnityEngine;
using xde.unity.math;

namespace Interact.Library
{
	/// <summary>
	/// A physical button: watches the travel of its joint (length of a prismatic joint, angle in degrees
	/// of any other joint, from the pose at start) and calls the callbacks when it passes the trigger position.
	/// </summary>
	public class ButtonController : MonoBehaviour
	{
		public enum ButtonEvent
		{
			PRESSED,
			RELEASED
		}

		[Serializable]
		public class ButtonCallback
		{
			public ButtonEvent m_eventCode;
			public MethodCaller m_cbMatch = new MethodCaller();
		}

		public XdeJoint m_button;
		public float m_triggerPosition = 0.01f;

		[SerializeField] private List<ButtonCallback> m_callbacks = new List<ButtonCallback>();

		private Displacementd m_restPosition;
		private bool m_pressed;

		public bool IsPressed => m_pressed;

		/// <summary>
		/// Travel of the joint from its pose at start.
		/// </summary>
		public float CurrentPosition
		{
			get
			{
				if (m_button == null)
					return 0f;
				Displacement l_move = (Displacement)(m_restPosition.inverse * m_button.RelPosition);
				return m_button is XdePrismaticJoint ? l_move.position.magnitude : Quaternion.Angle(Quaternion.identity, l_move.rotation);
			}
		}

		private void Start()
		{
			if (m_button != null)
				m_restPosition = m_button.RelPosition;
		}

		private void FixedUpdate()
		{
			if (m_button == null)
				return;

			bool l_pressed = CurrentPosition >= m_triggerPosition;
			if (l_pressed == m_pressed)
				return;

			m_pressed = l_pressed;
			ButtonEvent l_event = l_pressed ? ButtonEvent.PRESSED : ButtonEvent.RELEASED;
			foreach (ButtonCallback l_callback in m_callbacks)
			{
				if (l_callback.m_eventCode == l_event)
					l_callback.m_cbMatch?.Call();
			}
		}
	}
}
