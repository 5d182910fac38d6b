/*
 * Declares an empty MonoBehaviour component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Interact.InputManagement
{
    public class XRITKEventSystem : MonoBehaviour
    {
    }
}
