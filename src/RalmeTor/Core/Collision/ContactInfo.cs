/*
 * Holds the settings of one contact pairing: friction and normal laws, the two materials, friction
 * factor, radius, compliance and two tolerances, each with a flag. The default constructor sets
 * the two laws, and both tolerances start at 0.000001.
 */
using System;
using xde_types.core;

namespace RalmeTor.Core.Collision
{
	[Serializable]
	public class ContactInfo
	{
		public ContactInfo()
		{
			frictionLaw = contact_friction_law.law_none;
			normalLaw = contact_normal_law.XCN_HERTZ_CONDITION;
		}
		/// <summary>
		/// Copies every field one by one. materialA and materialB are asset references, so the copy
		/// shares the same material objects with ci.
		/// </summary>
		public ContactInfo(ContactInfo ci)
		{
			frictionLaw = ci.frictionLaw;
			normalLaw = ci.normalLaw;
			materialA = ci.materialA;
			materialB = ci.materialB;
			frictionFactor = ci.frictionFactor;
			radius = ci.radius;
			compliance = ci.compliance;
			customNormalTolerance = ci.customNormalTolerance;
			customSlideTolerance = ci.customSlideTolerance;
			normalPositionTolerance = ci.normalPositionTolerance;
			slideVelocityTolerance = ci.slideVelocityTolerance;
		}

		public contact_friction_law frictionLaw;
		public contact_normal_law normalLaw;
		public XdeContactMaterial materialA;
		public XdeContactMaterial materialB;
		public float frictionFactor;
		public float radius;
		public float compliance;
		public bool customNormalTolerance;
		public bool customSlideTolerance;
		public float normalPositionTolerance = 0.000001f;
		public float slideVelocityTolerance = 0.000001f;
	}
}
