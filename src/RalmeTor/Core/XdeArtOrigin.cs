/*
 * Switches this object between two fixed orientations. Setting YUp true turns its local rotation
 * -90° about X and, when one is assigned, turns the marker target the opposite way, +90°. Setting
 * it false resets both to identity.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/ART/Xde ART Origin")]
    public class XdeArtOrigin : MonoBehaviour
    {
        [SerializeField, HideInInspector]
        bool _yup;

        /// <summary>
        /// Optional transform that will receive the opposite rotation
        /// </summary>
        public Transform markerTarget;

        public bool YUp
        {
            get
            {
                return _yup;
            }
            set
            {
                if (value)
                {
                    transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
                    if(markerTarget!=null)
                        markerTarget.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
                }
                else
                {
                    transform.localRotation = Quaternion.identity;
                    if (markerTarget != null)
                        markerTarget.localRotation = Quaternion.identity;
                }
                // The flag is stored after the rotations are applied; the getter reports it
                // without reading either transform.
                _yup = value;
            }
        }
    }
}
