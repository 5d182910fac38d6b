/*
 * A contact material asset whose Id joins the asset name with its Unity instance ID.
 */
using UnityEngine;

namespace RalmeTor.Core.Collision
{
	[CreateAssetMenu(fileName = "ContactMaterial", menuName = "XDE/ContactMaterial", order = 1)]
	public class XdeContactMaterial : ScriptableObject
	{
		public string Id
		{
			get { return name + GetInstanceID().ToString(); }
		}
	}
}
