/*
 * Places a server prefab from ServerPrefabDataManager under a parent transform at most once.
 * Nothing is added if the parent is null, or if it already has a component of the matching server
 * type among its children. The instance is fully unpacked, so it keeps no link to the prefab.
 */
using UnityEditor;
using UnityEngine;
using Interact.Server;
using System;

namespace InteractEditor.Server
{
    public static class ServerUtils
    {
        public static void EnableArtServer(Transform p_parent)
        {
            EnableServer(typeof(ArtServer), p_parent, ServerPrefabDataManager.ServerType.ART);
        }

        public static void EnableOptitrackServer(Transform p_parent)
        {
            EnableServer(typeof(OptitrackServer), p_parent, ServerPrefabDataManager.ServerType.OPTITRACK);
        }

        private static void EnableServer(Type p_serverComponent, Transform p_parent, ServerPrefabDataManager.ServerType p_serverType)
        {
            var server = ServerPrefabDataManager.instance[p_serverType];
            // The prefab lookup comes before the parent test, so a missing prefab is logged even
            // when the parent is null.
            if(server == null)
            {
                Debug.LogError(p_serverType.ToString() + " is not set. Failed to enable server.");
                return;
            }
            if (p_parent && p_parent.GetComponentInChildren(p_serverComponent) == null)
            {
                InstantiateAndUnpackPrefab(server).transform.parent = p_parent;
            }
        }

        private static GameObject InstantiateAndUnpackPrefab(GameObject p_prefab)
        {
            var instance = (GameObject)PrefabUtility.InstantiatePrefab(p_prefab);
            PrefabUtility.UnpackPrefabInstance(instance, PrefabUnpackMode.Completely, InteractionMode.AutomatedAction);
            return instance;
        }
    }
}
