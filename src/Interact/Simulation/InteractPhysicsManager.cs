/*
 * Central component for the scene's physics setup. It exposes the simulation, server, raycast,
 * shape-detection and collision or contact components on its GameObject, along with a painter, a
 * screener and a prefab spawner that it creates in Start. Other code reaches it through the static
 * Instance, which is looked up in the scene on demand. The collision and contact rule sets are
 * handled as single-rule lists: the getters read entry 0 and the setters replace the whole list.
 * Reset fills the component references in the editor, but the ruler, painting service, collision
 * monitor and mode manager must be assigned by hand.
 */
using System.Collections.Generic;
using Interact.RuntimeTools;
using Interact.Geometry;
using Interact.Server;
using UnityEngine;
using RalmeTor.Core;
using XdeNetwork;
using Zenject;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;

namespace Interact.Simulation
{
    /// <summary>
    /// RequireComponent makes Unity add these components alongside this one, which lets Reset's
    /// GetComponent calls find them.
    /// </summary>
    [RequireComponent(typeof(SceneContext))]

    // XDE STUFF (SIMULATION, SERVERS DETECTION, COLLISION)
    [RequireComponent(typeof(Installer))]
    [RequireComponent(typeof(XdeScene))]
    [RequireComponent(typeof(StartServers))]
    [RequireComponent(typeof(XdeRPCApi))]
    [RequireComponent(typeof(ShapeDetectionManager))]

    // COLLISION STUFF
    [RequireComponent(typeof(XdeCollisionRuleSet))]
    [RequireComponent(typeof(XdeContactRuleSet))]

    public class InteractPhysicsManager : MonoBehaviour
    {
        /// <summary>
        /// Cached scene instance, read and filled only by Instance.
        /// </summary>
        private static InteractPhysicsManager s_instance;
        
        private Painter m_painter;
        
        private Screener m_screener;
        
        private PhysicsPrefabSpawner m_physicsPrefabSpawner;

        [SerializeField]
        private Ruler m_ruler;
        [SerializeField]
        private PaintingService m_paintingService;

        [SerializeField]
        private SceneContext m_sceneContext;
        [SerializeField]
        private Installer m_installer;
        [SerializeField]
        private XdeScene m_xdeScene;
        [SerializeField]
        private StartServers m_startServers;
        [SerializeField]
        private xde.unity.OctopclRaycastScene m_raycastScene;
        [SerializeField]
        private XdeRPCApi m_xdeRpcApi;
        [SerializeField]
        private ShapeDetectionManager m_shapeDetectionManager;
        [SerializeField]
        private XdeCollisionGroupsMonitor m_CollisionGroupsMonitor;
        [SerializeField]
        private XdeContactRuleSet m_xdeContactRuleSet;
        [SerializeField]
        private XdeCollisionRuleSet m_xdeCollisionRuleSet;

        [SerializeField]
        private XdeModeManager m_modeManager;

        public static InteractPhysicsManager Instance
        {
            get
            {
                // Unity's overloaded bool test treats both null and a destroyed object as missing,
                // so a destroyed instance triggers a new search.
                if (!s_instance)
                {
                    // When no instance exists this stores null, so every later access searches the
                    // scene again until one is found.
                    s_instance = FindFirstObjectByType<InteractPhysicsManager>();
                }
                return s_instance;
            }
        }
        
        public ShapeDetectionManager ShapeDetectionManager
        {
            get { return m_shapeDetectionManager; }
        }
        
        public xde.unity.OctopclRaycastScene RaycastScene
        {
            get { return m_raycastScene; }
        }

        public XdeScene XdeScene
        {
            get { return m_xdeScene; }
        }

        public StartServers StartServers
        {
            get { return m_startServers; }
        }

        public XdeCollisionGroupsMonitor CollisionGroupsMonitor
        {
            get { return m_CollisionGroupsMonitor; }
        }

        /// <summary>
        /// Null when the set is empty. The setter clears the list first, so afterwards the list
        /// holds exactly the assigned rule.
        /// </summary>
        public XdeCollisionRule CollisionRule
        {
            get
            {
                if (m_xdeCollisionRuleSet.rules.Count <= 0)
                    return null;
                return m_xdeCollisionRuleSet.rules[0];
            }
            set
            {
                m_xdeCollisionRuleSet.rules.Clear();
                m_xdeCollisionRuleSet.rules.Add(value);
            }
        }

        public List<XdeCollisionGroup> CollisionGroups
        {
            // Null when no collision rule exists.
            get { return CollisionRule?.groups; }
        }

        public XdeCollisionGroup DefaultCollisionGroup
        {
            get
            {
                // The negated lifted comparison covers both cases: a null list makes "Count > 0"
                // false, and so does an empty list. Either way the getter returns null instead of
                // indexing.
                if (!(CollisionGroups?.Count > 0))
                    return null;
                return CollisionGroups[0];
            }
        }

        public XdeContactRule ContactRule
        {
            get
            {
                // Same single-rule handling as CollisionRule, applied to the contact rule set.
                if (m_xdeContactRuleSet.rules.Count <= 0)
                    return null;
                return m_xdeContactRuleSet.rules[0];
            }
            set
            {
                m_xdeContactRuleSet.rules.Clear();
                m_xdeContactRuleSet.rules.Add(value);
            }
        }

        public List<XdeContactMaterial> ContactMaterials
        {
            get { return ContactRule?.materials; }
        }

        public XdeContactMaterial DefaultContactMaterial
        {
            get
            {
                // As with DefaultCollisionGroup, a null or empty material list yields null.
                if (!(ContactMaterials?.Count > 0))
                    return null;
                return ContactMaterials[0];
            }
        }
        
        /// <summary>
        /// Painter, Screener and PhysicsPrefabSpawner stay null until Start has run.
        /// </summary>
        public Painter Painter
        {
            get => m_painter;
        }
        
        public Ruler Ruler
        {
            get => m_ruler;
        }
        
        public Screener Screener
        {
            get => m_screener;
        }

        public PhysicsPrefabSpawner PhysicsPrefabSpawner
        {
            get => m_physicsPrefabSpawner;
        }

        private void Start()
        {
            m_painter = new Painter(m_modeManager, m_paintingService);
            
            m_screener = new Screener();
            
            // Needs StartServers to provide its XdeServer by the time this Start runs.
            m_physicsPrefabSpawner = new PhysicsPrefabSpawner(m_xdeScene, m_startServers.XdeServer);
            
        }

        public static bool TryGetInstance(out InteractPhysicsManager p_physicsManager)
        {
            p_physicsManager = Instance;
            // Unity's overloaded comparison also reports a destroyed instance as null.
            return p_physicsManager != null;
        }

        #region Editor
        /// <summary>
        /// Runs when the component is added or reset in the editor. Only empty fields are filled,
        /// so references assigned by hand are kept.
        /// </summary>
        private void Reset()
        {
            if (m_sceneContext == null)
            {
                m_sceneContext = GetComponent<SceneContext>();
            }

            if (m_installer == null)
            {
                m_installer = GetComponent<Installer>();
            }

            if (m_xdeScene == null)
            {
                m_xdeScene = GetComponent<XdeScene>();
            }

            if (m_startServers == null)
            {
                m_startServers = GetComponent<StartServers>();
            }

            if (m_raycastScene == null)
            {
                m_raycastScene = GetComponent<xde.unity.OctopclRaycastScene>();
            }

            if (m_xdeRpcApi == null)
            {
                m_xdeRpcApi = GetComponent<XdeRPCApi>();
            }

            if (m_shapeDetectionManager == null)
            {
                m_shapeDetectionManager = GetComponent<ShapeDetectionManager>();
            }

            if (m_xdeCollisionRuleSet == null)
            {
                m_xdeCollisionRuleSet = GetComponent<XdeCollisionRuleSet>();
            }

            if (m_xdeContactRuleSet == null)
            {
                m_xdeContactRuleSet = GetComponent<XdeContactRuleSet>();
            }
        }
        #endregion
    }
}
