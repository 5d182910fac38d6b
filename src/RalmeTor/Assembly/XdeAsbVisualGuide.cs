using UnityEngine;
using RalmeTor.Components;

namespace RalmeTor.Assembly
{
	/// <summary>
	/// This <see cref="MonoBehaviour"/> updates missions visual guides.
	/// Use <see cref="XdeAsbOutline"/>,<see cref="XdeAsbArrowIndication"/> or 
	/// <see cref="AsbMark"/> by dragging them in the edition panel or attaching them to the mission gameObject in Awake().
	/// </summary>
	[AddComponentMenu("XDE/Assembly/Guide/Xde Asb Visual Guide")]
	[RequireComponent(typeof(XdeAsbScenario))]
	public class XdeAsbVisualGuide : MonoBehaviour
	{
		/// <summary>
		/// Enabling a guide asks the scenario to refresh every helper, so a guide enabled mid-step
		/// shows the current state at once.
		/// </summary>
		protected virtual void OnEnable()
		{			
			this.GetComponent<XdeAsbScenario>().UpdateVisualHelpers();
		}

		/// <summary>
		/// Disabling calls only the parameterless Clear, which subclasses must override to remove
		/// their visuals.
		/// </summary>
		protected virtual void OnDisable()
		{
			this.Clear();
		}

		public virtual void UpdateVisualGuide(XdeAsbStep component)
		{

		}

		public virtual void Clear(XdeAsbStep component)
		{

		}

		public virtual void Clear()
		{
				
		}
		/// <summary>
		/// Default guide color: opaque-ish blue with 0.8 alpha.
		/// </summary>
		[HideInInspector]
		public static Color defaultVisualGuideColor = new Color(0.0f, 0.50f, 0.90f, 0.80f);

		public virtual void AssemblyEnd()
		{
	
		}
	}
} // namespace ralmeTor
