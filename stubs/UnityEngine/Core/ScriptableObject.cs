// Stand-in for the Unity engine: UnityEngine.ScriptableObject (Awake/OnEnable when created, as Unity does).
using System;
using UnityEngine.Host;

namespace UnityEngine
{
    [Serializable]
    public class ScriptableObject : Object
    {
        internal bool m_Enabled;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a concrete ScriptableObject type.");
                return null;
            }
            var so = (ScriptableObject)Cloner.Create(type);
            Cloner.InitSerializedFields(so);
            RunCreationMessages(so);
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t;
                try { t = Array.Find(a.GetTypes(), x => x.Name == className && typeof(ScriptableObject).IsAssignableFrom(x)); }
                catch (System.Reflection.ReflectionTypeLoadException) { continue; }
                if (t != null) return CreateInstance(t);
            }
            Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }

        internal static void RunCreationMessages(ScriptableObject so)
        {
            CallMessage(so, "Awake");
            if (!so.m_Destroyed)
            {
                so.m_Enabled = true;
                CallMessage(so, "OnEnable");
            }
        }

        internal static void CallMessage(ScriptableObject so, string message)
        {
            System.Reflection.MethodInfo m = Lifecycle.FindMethod(so.GetType(), message, 0);
            if (m == null) return;
            try { m.Invoke(so, null); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, so); }
        }

        internal override void DestroyNow()
        {
            if (m_Enabled)
            {
                m_Enabled = false;
                CallMessage(this, "OnDisable");
            }
            CallMessage(this, "OnDestroy");
            MarkDestroyed();
        }

        /// <summary>
        /// This does nothing in this stub. In the Unity editor, SetDirty marks the object as
        /// changed so that it gets saved.
        /// </summary>
        public void SetDirty() { }
    }
}
