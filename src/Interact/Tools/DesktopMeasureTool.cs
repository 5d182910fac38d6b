/*
 * Drives desktop measuring by casting a ray each frame from the mouse through the parent camera
 * and handing the hit, or null on a miss, to the active measuring tool. Releasing the left mouse
 * button commits a measurement, and releasing the Cancel button aborts the one in progress. The
 * ruler and protractor are required sibling components fetched in Awake, and Start picks the
 * protractor as the first tool.
 */
using Interact.Utilities;
using UnityEngine;

namespace Interact.Tools
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RulerTool))]
	[RequireComponent(typeof(ProtractorTool))]
	public class DesktopMeasureTool : MonoBehaviour
	{
		private IMeasureTool m_currentTool;

		private Camera m_camera;
		private RulerTool m_rulerTool;
		private LineRenderer m_outlineRenderer;
		private ProtractorTool m_protractorTool;

		[SerializeField, Min(0)] private float m_lineSize = 0.004f;
		[SerializeField, Min(0)] private int m_textSize = 30;

		public float LineSize => m_lineSize;
		public int TextSize => m_textSize;
		/// <summary>
		/// Forwards to the static Snap.Threshold, so setting it through any instance changes the
		/// value that every reader of Snap.Threshold sees.
		/// </summary>
		public float SnapThreshold { get => Snap.Threshold; set => Snap.Threshold = value; }

		private MeasureMode CurrentMeasureMode
		{
			// Write-only. The switch has no default branch, so a value outside the three listed
			// cases leaves the current tool unchanged.
			set
			{
				switch (value)
				{
					case MeasureMode.NONE:
						m_currentTool = null; break;
					case MeasureMode.RULER:
						m_currentTool = m_rulerTool; break;
					case MeasureMode.PROTRACTOR:
						m_currentTool = m_protractorTool; break;
				}
			}
		}

		private enum MeasureMode
		{
			NONE,
			RULER,
			PROTRACTOR
		}

		private void Awake()
		{
			m_camera = GetComponentInParent<Camera>();
			m_rulerTool = GetComponent<RulerTool>();
			m_protractorTool = GetComponent<ProtractorTool>();
			SetupOutlineRenderer();
		}

		private void SetupOutlineRenderer()
        {
			// Reuses a LineRenderer already on this GameObject if there is one, and adds one
			// otherwise.
			m_outlineRenderer = gameObject.GetComponent<LineRenderer>() ? gameObject.GetComponent<LineRenderer>() : gameObject.AddComponent<LineRenderer>();
			m_outlineRenderer.loop = false;
			m_outlineRenderer.startColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
			m_outlineRenderer.endColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
			m_outlineRenderer.startWidth = 0.01f;
			m_outlineRenderer.endWidth = 0.01f;
			m_outlineRenderer.useWorldSpace = true;
			Shader particlesUnlitShader = RenderPipelineUtility.FindParticlesUnlitShader();
			m_outlineRenderer.material = new Material(particlesUnlitShader)
			{
				name = "Outline Shader",
				shader = particlesUnlitShader,
				color = Color.yellow,
			};
			m_outlineRenderer.enabled = false;
		}

		private void Start()
		{
			CurrentMeasureMode = MeasureMode.PROTRACTOR;
		}

		private void Update()
		{
			// When the ray hits nothing, null is passed to the tool, so tools must handle
			// a null hit.
			bool hasHit = UniversalRaycast.Raycast(m_camera.ScreenPointToRay(Input.mousePosition), out UniversalRaycastHit hit);
			// Makes the hit nullable so a miss reaches the tools as null rather than as whatever
			// the out value holds.
			UniversalRaycastHit? raycastHit = hasHit ? hit : null;

			m_currentTool?.OnUpdatePreview(raycastHit);

			if (Input.GetMouseButtonUp(0))
			{
				m_currentTool?.OnMeasure(raycastHit);
			}

			if (Input.GetButtonUp("Cancel"))
			{
				m_currentTool?.OnCancelCurrentMeasure();
			}
		}
	}
}
