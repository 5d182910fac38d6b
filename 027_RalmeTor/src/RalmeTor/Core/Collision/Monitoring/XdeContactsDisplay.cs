using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// Shows monitored contacts with three materials: active contact, inactive contact, and
    /// violated (interpenetrating) contact.
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Contacts Display")]
    public class XdeContactsDisplay : MonoBehaviour
    {
        public Material materialActive;
        public Material materialInactive;
        public Material materialViolated;

        /// <summary>
        /// The default materials: green active, grey inactive, red violated, instanced.
        /// </summary>
        public void ResetMaterial()
        {
            materialActive = MakeMaterial(Color.green);
            materialInactive = MakeMaterial(Color.grey);
            materialViolated = MakeMaterial(Color.red);
        }

        private static Material MakeMaterial(Color c)
        {
            var m = new Material(xde.unity.utils.XdeShaderCompat.FindLit("Diffuse"));
            m.color = c;
            m.enableInstancing = true;
            return m;
        }

        void Reset()
        {
            ResetMaterial();
        }
    }
}
