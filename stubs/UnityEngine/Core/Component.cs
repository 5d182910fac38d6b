// Stand-in for the Unity engine: UnityEngine.Component and UnityEngine.Behaviour.
using System;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents(Type type, List<Component> results) => m_GameObject.GetComponents(type, results);
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);

        public Component GetComponentInChildren(Type t) => m_GameObject.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t) => m_GameObject.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);

        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t);
        public Component GetComponentInParent(Type t, bool includeInactive) => m_GameObject.GetComponentInParent(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type t) => m_GameObject.GetComponentsInParent(t);
        public Component[] GetComponentsInParent(Type t, bool includeInactive) => m_GameObject.GetComponentsInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInParent(includeInactive, results);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => m_GameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => m_GameObject.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, options);

        internal override void DestroyNow() => Lifecycle.DestroyComponent(this);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Lifecycle.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
