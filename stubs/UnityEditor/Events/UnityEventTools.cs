// Stand-in for the Unity editor: UnityEventTools (adding and removing an event's persistent listeners, as the inspector does).
using System;
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            if (!(call?.Target is UnityEngine.Object target))
                throw new ArgumentException("Could not register callback " + call?.Method.Name + ": the target is not a UnityEngine.Object");
            unityEvent.AddPersistent(target, call.Method.Name, PersistentListenerMode.Void);
        }

        public static void RemovePersistentListener(UnityEventBase unityEvent, int index) => unityEvent.RemovePersistent(index);
    }
}
