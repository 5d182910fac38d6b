using UnityEngine;

using RalmeTor.Core;

using RalmeTor.Hand.Component;

namespace RalmeTor.Hand
{
	/// <summary>
	/// A class to track an ART hand.<br></br>
	/// This class is a child of XdeSkeletonDevice, so it can be added to an XdeSkeleton to fulfill the movement.
	/// </summary>
	[AddComponentMenu("XDE/Hand/ART Hand Device")]
	public class XdeArtHandDevice : XdeSkeletonDevice
	{
		[Zenject.Inject]
		private UCArtHandDevice m_art = null;

		/// <summary>
		/// Runs on injection and ties this device to the shared ART component, which then serves as
		/// the base class's component.
		/// </summary>
		[Zenject.Inject]
		private void Register()
		{
			m_art.RegisterBehaviour(this);
			m_component = m_art;
		}

		/// <summary>
		/// The hand id that should be followed (for multiple humans setup).
		/// </summary>
		public int handId = 1;
	}
}
