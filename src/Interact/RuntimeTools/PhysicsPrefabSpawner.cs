/*
 * Adds prefab instances to the physics scene and removes them while its simulation is paused. Each
 * public method stops physics, makes its scene changes, and restarts physics in a finally block.
 * Simulation therefore resumes even when instantiation, deactivation or destruction throws.
 * SpawnOrDestroyPhysics runs a whole batch of removals and spawns under a single pause instead of
 * pausing once per object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Interact.Server;
using UnityEngine;
using RalmeTor.Core;

namespace Interact.RuntimeTools
{
    public class PhysicsPrefabSpawner
    {
        public struct SpawnPhysicArgs
        {
            public GameObject Prefab;
            public Vector3 Position;
            public Quaternion Orientation;
            
            public SpawnPhysicArgs(GameObject p_prefab, Vector3 p_position, Quaternion p_orientation)
            {
                Prefab = p_prefab;
                Position = p_position;
                Orientation = p_orientation;
            }
        }
        
        private XdeScene m_xdeScene;
        private XdeServer m_xdeServer; 
        
        private static readonly Vector3 DEFAULT_POSITION = new Vector3(0.0f, 0.0f, 2.0f);
        private static readonly Quaternion DEFAULT_ROTATION = Quaternion.Euler(0, 180, 0);
        
        public  PhysicsPrefabSpawner(XdeScene p_xdeScene, XdeServer p_xdeServer)
        {
            m_xdeScene = p_xdeScene;
            m_xdeServer = p_xdeServer;
        }

        private Task StartPhysics()
        {
            return m_xdeScene.StartPhysicAsync();
        }

        private Task StopPhysics()
        {
            return m_xdeScene.StopPhysicAsync();
        }
        
        public async Task<GameObject> SpawnPhysicsPrefab(SpawnPhysicArgs p_spawnArgs)
        {
            p_spawnArgs.Position = p_spawnArgs.Position;
            p_spawnArgs.Orientation = p_spawnArgs.Orientation;
            await StopPhysics();
            try
            {
                GameObject l_result = Object.Instantiate(p_spawnArgs.Prefab, p_spawnArgs.Position, p_spawnArgs.Orientation);
                // The new instance is registered with the scene before physics restarts in the
                // finally block.
                m_xdeScene.ActivateGameObject(l_result);
                return l_result;
            }
            finally
            {
                await StartPhysics();
            }
        }

        public async Task DestroyPhysicObject(GameObject p_gameobject)
        {
            await StopPhysics();
            try
            {
                // Deactivation is awaited in full before DestroyImmediate removes the object in
                // the same frame.
                await m_xdeScene.DeactivateGameObjectAsync(p_gameobject, false);
                Object.DestroyImmediate(p_gameobject);
            }
            finally
            {
                await StartPhysics();
            }
        }

        public async Task<List<GameObject>> SpawnOrDestroyPhysics(SpawnPhysicArgs[] p_spawnArgs, GameObject[] p_destroyArgs)
        {
            await StopPhysics();

            List<GameObject> l_results = new();
            try
            {
                // Destructions run before spawns. Empty arrays only pause and resume physics; a
                // null array throws, but physics still restarts.
                foreach (var l_destroyArgs in p_destroyArgs)
                {
                    await m_xdeScene.DeactivateGameObjectAsync(l_destroyArgs, false);
                    Object.DestroyImmediate(l_destroyArgs);
                }

                foreach (var l_spawnArgs in p_spawnArgs)
                {
                    GameObject l_result = Object.Instantiate(l_spawnArgs.Prefab, l_spawnArgs.Position, l_spawnArgs.Orientation);
                    m_xdeScene.ActivateGameObject(l_result);
                    l_results.Add(l_result);
                }
            }
            finally
            {
                await StartPhysics();
            }
            
            // Instances come back in the same order as p_spawnArgs.
            return l_results;
        }
    }
}
