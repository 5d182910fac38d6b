using System.Collections.Generic;
using UnityEngine;

namespace Interact.Library
{
	/// <summary>
	/// A conveyor belt: copies of a base element laid along the local X axis, one every gap, moved
	/// at the belt speed and wrapped back to the start when they pass the end.
	/// </summary>
	[ExecuteAlways]
	public class Conveyor : MonoBehaviour
	{
		[SerializeField] private GameObject m_baseElement;
		[SerializeField] private float m_conveyorLength = 10f;
		[SerializeField] private float m_gapBetweenElements = 1f;
		[SerializeField] private float m_speed = 0.1f;
		[SerializeField] private bool m_updateInEditMode;

		[SerializeField, HideInInspector] private List<Transform> m_elements = new List<Transform>();

		public GameObject BaseElement { get => m_baseElement; set => m_baseElement = value; }
		public float ConveyorLength { get => m_conveyorLength; set => m_conveyorLength = value; }
		public float GapBetweenElements { get => m_gapBetweenElements; set => m_gapBetweenElements = value; }
		public float Speed { get => m_speed; set => m_speed = value; }

		/// <summary>
		/// Number of whole gaps that fit in the length entered.
		/// </summary>
		public int ElementCount => m_gapBetweenElements > 0f ? Mathf.Max(1, Mathf.FloorToInt(m_conveyorLength / m_gapBetweenElements)) : 1;

		/// <summary>
		/// Length actually covered by the elements: a whole number of gaps.
		/// </summary>
		public float EffectiveConveyorLength => ElementCount * m_gapBetweenElements;

		/// <summary>
		/// Replaces the elements by copies of the base element, one every gap from the origin.
		/// </summary>
		public void Generate()
		{
			foreach (Transform l_element in m_elements)
			{
				if (l_element != null)
					DestroyImmediate(l_element.gameObject);
			}
			m_elements.Clear();

			if (m_baseElement == null)
				return;

			for (int i = 0; i < ElementCount; i++)
			{
				GameObject l_copy = Instantiate(m_baseElement, transform);
				l_copy.name = m_baseElement.name + "_" + i;
				l_copy.transform.localPosition = new Vector3(i * m_gapBetweenElements, 0f, 0f);
				l_copy.transform.localRotation = Quaternion.identity;
				l_copy.SetActive(true);
				m_elements.Add(l_copy.transform);
			}
		}

		private void Update()
		{
			if (!Application.isPlaying && !m_updateInEditMode)
				return;

			float l_length = EffectiveConveyorLength;
			if (l_length <= 0f)
				return;

			foreach (Transform l_element in m_elements)
			{
				if (l_element == null)
					continue;
				Vector3 l_position = l_element.localPosition;
				l_position.x = Mathf.Repeat(l_position.x + m_speed * Time.deltaTime, l_length);
				l_element.localPosition = l_position;
			}
		}
	}
}
