/*
 * Asset, created from the Create menu, storing one position offset for the right hand and one for
 * the left.
 */
using UnityEngine;

namespace Interact.Immersion
{
    [CreateAssetMenu(fileName = "UnnamedControllerOffset", menuName = "INTERACT/Controller Offset")]
    public class ControllerToHandOffset : ScriptableObject
    {
        public Vector3 m_rightPosition;
        public Vector3 m_leftPosition;
    }
}
