using Interact.Simulation;
using UnityEngine;

namespace Interact.Ergonomics.Puppet
{
    /// <summary>
    /// Creation and destruction of scene objects that the editor's undo can revert while the
    /// scene is edited. In play mode the object is simply destroyed.
    /// </summary>
    public static class UndoExtensions
    {
        public static void UndoableDestroy(this GameObject p_object)
        {
#if UNITY_EDITOR
            if (!Application.isPlaying)
            {
                UnityEditor.Undo.DestroyObjectImmediate(p_object);
                return;
            }
#endif
            Object.Destroy(p_object);
        }

        public static void RegisterCreatedObjectUndo(this Object p_object, string p_name)
        {
            InteractTools.RegisterCreatedObjectUndo(p_object, p_name);
        }
    }
}
