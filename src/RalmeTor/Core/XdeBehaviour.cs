/*
 * Base class for XDE behaviours. It exposes their Unity component and builds the two names that
 * identify them: the dotted GameObject path and the path from the nearest XdeAlias.
 * GetComponentData packs both into a component_data.
 */
using UnityEngine;
using xde.client.core;
using xde.unity.utils;
using xde_types;
using Zenject;
using Component = RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    public abstract class XdeBehaviour : XsmUniqueBehaviour
    {
        [GeneratedIdentifier]
        public bool generated;

        public abstract Component.IUnityComponent UnityComponent { get; }

        public static bool EnabledInHierarchy(MonoBehaviour mb)
        {
            // Null-safe, and true only for an enabled behaviour whose GameObject is active in the
            // whole hierarchy.
            return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        private static string GetFullPath(GameObject go)
        {
            // Recurses up to the root, e.g. Root, then Arm, then Hand gives "Root.Arm.Hand".
            return go.transform.parent == null
                ? go.name
                : GetFullPath(go.transform.parent.gameObject) + "." + go.name;
        }

        public string GetGameObjectPath()
        {
            return GetFullPath(gameObject);
        }

        public string GetAliasPath()
        {
            // GetComponentInParent also checks this GameObject; without any alias the result is an
            // empty string.
            var alias = GetComponentInParent<XdeAlias>();
            if (alias == null)
                return "";

            var path = alias.ComputeFullAlias();
            // When the alias sits on a parent, the object's own name is appended, e.g. alias
            // "robot" and object "Hand" give "robot.Hand".
            if (GetComponent<XdeAlias>() == null)
                path += "." + gameObject.name;

            return path;
        }

        public component_data GetComponentData()
        {
            return new component_data()
            {
                apiname = GetAliasPath(),
                fullname = GetGameObjectPath()
            };
        }
    }

    /// <summary>
    /// behaviour.EnabledInHierarchy(), null-safe like XdeBehaviour.EnabledInHierarchy(mb): callers ask it of optional references.
    /// </summary>
    public static class XdeBehaviourExtensions
    {
        public static bool EnabledInHierarchy(this MonoBehaviour mb) => XdeBehaviour.EnabledInHierarchy(mb);
    }
}
