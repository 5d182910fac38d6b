/*
 * Hooks the editor's object change stream and, whenever a GameObject hierarchy is created while
 * the simulation check passes, registers every collision group used by XdeRigidBody components in
 * that hierarchy with the physics manager's collision rule. Inside a prefab stage, only objects
 * that belong to the prefab contents are handled.
 */
using System.Linq;
using Interact;
using Interact.Simulation;
using InteractEditor.Simulation;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Simulation.Shared.Collision;
using Component = RalmeTor.Core.Component;
using Object = UnityEngine.Object;

namespace InteractEditor
{
    [InitializeOnLoad]
    internal static class ObjectChangeEventsHandler
    {
        static ObjectChangeEventsHandler()
        {
            // InitializeOnLoad runs this static constructor on each domain reload, so the
            // subscription is made again after every script recompile.
            ObjectChangeEvents.changesPublished += ChangesPublished;
        }

        private static void ChangesPublished(ref ObjectChangeEventStream p_stream)
        {
            for (int l_i = 0; l_i < p_stream.length; l_i++)
            {
                if (p_stream.GetEventType(l_i) == ObjectChangeKind.CreateGameObjectHierarchy)
                {
                    p_stream.GetCreateGameObjectHierarchyEvent(l_i, out CreateGameObjectHierarchyEventArgs l_change);
                    OnGameObjectCreated(EditorUtility.EntityIdToObject(l_change.instanceId) as GameObject);
                }
            }
        }

        private static void OnGameObjectCreated(GameObject p_newGameObject)
        {
            if (!InteractUtility.IsSimulation()) return;

            var l_prefabStage = PrefabStageUtility.GetCurrentPrefabStage();
            if (l_prefabStage != null && !l_prefabStage.IsPartOfPrefabContents(p_newGameObject))
                return;
            if (p_newGameObject != null)
            {
                // Distinct stops a group shared by several bodies from being added to the rule
                // more than once in one call; for example, two bodies both in group G add G once.
                var l_groups = p_newGameObject.GetComponentsInChildren<XdeRigidBody>().SelectMany(p_body => p_body.collisionGroups).Distinct();
                foreach (var l_group in l_groups)
                {
                    PhysicsEditorUtility.AddCollisionGroupToRule(InteractPhysicsManager.Instance.CollisionRule, l_group);
                }
            }
        }
    }
}
