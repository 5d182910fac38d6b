using xde.client.core;

using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Hand.Component
{
	/// <summary>
	/// Base of the adapters of skeleton devices (ART hand, Leap Motion): binds an XdeSkeletonDevice
	/// to its client SkeletonDevice; each device names its own client type and its device id.
	/// </summary>
	internal abstract class UCSkeletonDeviceComponent : UnityComponent<SkeletonDevice, XdeSkeletonDevice>, IDeviceComponent
	{
		public abstract long GetDeviceId();
	}
}
