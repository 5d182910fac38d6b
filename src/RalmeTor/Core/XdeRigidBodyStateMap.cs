/*
 * Applies per-update world displacements to rigid bodies whose transforms may be nested, in
 * whatever order the data arrives. FillBodyMap builds a tree that links each body to its nearest
 * rigid-body ancestor. UpdateValue and KeepValue then route each body's data for an update index
 * to its node. A node writes its world pose only once its parent has been handled for that index,
 * otherwise it stores the displacement. A parent that moves re-applies the stored poses of
 * children whose data for that index has arrived.
 */
using System.Collections.Generic;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using RalmeTor.Core.Monitoring;
using xde_types.core;

using UUID = RalmeTor.Core.UUID;
using Position = xde_types.common.Position;
using Unity.Collections;

using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    public class XdeRigidBodyNode
    {
        public XdeRigidBody body;
        public XdeRigidBodyNode parent;
        public List<XdeRigidBodyNode> children = new List<XdeRigidBodyNode>();
        public int lastUpdate = -1;
        public int lastDispIndex = -1;
        public Displacement storedDisplacement;

        bool needsToMove = false;

        /// <summary>
        /// update via external event
        /// </summary>
        /// <param name="d"></param>
        /// <param name="update"></param>
        public void UpdateExternal(Displacement d, int update)
        {
            // Update indices must grow; data for an index already applied, or for an older one, is
            // ignored.
            if (lastUpdate >= update)
                return;


            storedDisplacement = d;
            lastDispIndex = update;
            // Take parent P and child C at index 5. If C arrives first, it is stored because P is
            // still at 4; when P arrives it applies itself and calls C.UpdateInternal(5, true),
            // which applies C's stored pose. If P arrives first, C is skipped there and applies
            // itself directly when its own data arrives.
            if (parent == null || parent.lastUpdate == update)
            {
                d.ToTransformWorldFast(body.transform);

                lastUpdate = update;
                foreach (var c in children)
                {
                    c.UpdateInternal(update, true);
                }
            }
            else
            {
                // store
                storedDisplacement = d;
                needsToMove = true;
            }
        }

        public void KeepExternal(int update)
        {
            if (lastUpdate >= update)
                return;

            lastDispIndex = update;

            // A kept body is re-applied only when it has a parent, since the parent may have
            // moved. A root's transform is left as is, and its children are told nothing moved.
            if (parent == null || parent.lastUpdate == update)
            {
                if (parent != null)
                {
                    storedDisplacement.ToTransformWorldFast(body.transform);
                }

                lastUpdate = update;
                foreach (var c in children)
                {
                    c.UpdateInternal(update, false);
                }
            }
        }

        public void UpdateInternal(int update, bool moved)
        {
            // lastDispIndex != update means this node's own data for the index has not arrived
            // yet, so it and its subtree wait for its UpdateExternal or KeepExternal call.
            if (lastUpdate >= update || lastDispIndex != update)
                return;

            bool moved_ = false;

            if (moved || needsToMove)
            {
                storedDisplacement.ToTransformWorld(body.transform);
                moved_ = true;
            }

            lastUpdate = update;
            needsToMove = false;

            foreach (var c in children)
            {
                c.UpdateInternal(update, moved_);
            }
        }
    }

    public static class XdeRigidBodyStateMap
    {
        static Dictionary<XdeRigidBody, XdeRigidBodyNode> nodeMap = new Dictionary<XdeRigidBody, XdeRigidBodyNode>();

        public static void FillBodyMap()
        {
            var bodies = GameObject.FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.InstanceID);
            // Rebuilding drops all nodes, so every body's update indices start again from -1.
            nodeMap.Clear();
            foreach (var rb in bodies)
            {
                var node = new XdeRigidBodyNode();
                node.body = rb;
                nodeMap[rb] = node;
            }
            foreach (var kvp in nodeMap)
            {
                XdeRigidBody value = kvp.Key;
                Transform t = value.transform;

                Transform p = t.parent;
                // Walks up to the nearest ancestor carrying an XdeRigidBody, which becomes the
                // parent even when plain transforms lie in between.
                while(p != null)
                {
                    var potentialParent = p.GetComponent<XdeRigidBody>();

                    if(potentialParent != null)
                    {
                        var parentNode = nodeMap[potentialParent];
                        parentNode.children.Add(kvp.Value);
                        kvp.Value.parent = parentNode;
                        break;
                    }
                    p = p.parent;
                }
            }
        }

        /// <summary>
        /// update via external event
        /// </summary>
        /// <param name="d"></param>
        /// <param name="rb"></param>
        /// <param name="update"></param>
        public static void UpdateValue(Displacement d, XdeRigidBody rb, int update)
        {
            XdeRigidBodyNode node;
            // Bodies not found by the last FillBodyMap call are ignored.
            if(nodeMap.TryGetValue(rb, out node))
            {
                node.UpdateExternal(d, update);
            }
        }

        public static void KeepValue(XdeRigidBody rb, int update)
        {
            XdeRigidBodyNode node;
            if (nodeMap.TryGetValue(rb, out node))
            {
                node.KeepExternal(update);
            }
        }
    }
}
