using UnityEngine;

using xde.unity.math;

namespace RalmeTor.Hand.Device
{
	/// <summary>
	/// Converts a pose from a Y-up direct (right-handed) frame, the Leap Motion's, to Unity's Y-up
	/// indirect (left-handed) frame: the Z axis is mirrored, so the position's z and the rotation's
	/// x and y change sign.
	/// </summary>
	public static class YUpDirectToYUpIndirect
	{
		public static Displacement Convert(Displacement d)
		{
			Vector3 p = d.position;
			Quaternion q = d.rotation;
			return new Displacement(new Vector3(p.x, p.y, -p.z), new Quaternion(-q.x, -q.y, q.z, q.w));
		}
	}
}
