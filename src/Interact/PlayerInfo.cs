using UnityEngine;
using Interact.Simulation;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using XdeNetwork;

namespace Interact
{
    /// <summary>
    /// <para>
    /// The class PlayerInfo describes the type of the player (display, hand and body tracking devices)
    /// and serves as a central reference for the player's configuration and state.
    ///
    /// Once the player is spawned, <see cref="Configure"/> sets its label, identifier and collision group.
    /// </para>
    /// </summary>
    [SelectionBase]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/player.png")]
    public class PlayerInfo : MonoBehaviour
    {
        #region Public Attributes
        /// <summary>
        /// The player identifier number
        /// </summary>
        [SerializeField] private int m_playerId = 1;
        /// <summary>
        /// The collision group for the player
        /// </summary>
        [SerializeField] private XdeCollisionGroup m_collisionGroup;
        /// <summary>
        /// The ID of the players display device (see DisplayDevice).
        /// </summary>
        [SerializeField, ReadOnly] private DisplayDevice m_displayDevice = DisplayDevice.DESKTOP;
        /// <summary>
        /// The ID of the players hand tracking device (see HandTracking).
        /// </summary>
        [SerializeField, ReadOnly] private HandTracking m_handTracking = HandTracking.NONE;
        /// <summary>
        /// The ID of the players body tracking device (see BodyTracking).
        /// </summary>
        [SerializeField, ReadOnly] private BodyTracking m_bodyTracking = BodyTracking.NONE;
        #region AR/XR passthrough (VR-only)
        /// <summary>
        /// True when the player is configured for XR passthrough (AR) rendering.
        /// </summary>
        [SerializeField] private bool m_passthrough;
        /// <summary>
        /// The XR main camera rendering the avatar.
        /// </summary>
        [SerializeField] private Camera m_mainCamera;
        /// <summary>
        /// The XR screenshot camera used by the swept volume recorder.
        /// </summary>
        [SerializeField] private Camera m_screenshotCamera;
        #endregion

        #region Player Label
        /// <summary>
        /// Label transform. If empty, the script will automatically try to instantiate and configure the player label
        /// </summary>
        [SerializeField] private Transform m_parentLabel;
        /// <summary>
        /// Label prefab used to automatically instantiate a label if it's empty
        /// </summary>
        [SerializeField] private GameObject m_labelPrefab;

        #endregion
        [SerializeField] private Color m_playerColor;
        #endregion

        /// <summary>
        /// The player identifier number
        /// </summary>
        public int PlayerId
        {
            get
            {
                return m_playerId;
            }
            set
            {
                m_playerId = value;
            }
        }

        /// <summary>
        /// Null until Awake has found or instantiated a label.
        /// </summary>
        public LabelBillboard PlayerLabel => m_label;

        public Color PlayerColor
        {
            get => m_playerColor;
            set
            {
                m_playerColor = value;
                SetColor(m_playerColor);
            }
        }

        public string RendererPath {
            get
            {
                // XR and desktop avatars use different hierarchies and shaders, so the renderer
                // path and the colour property both depend on the display device.
                if (m_displayDevice != DisplayDevice.DESKTOP)
                    return "Avatar/Armature";
                return "Avatar/Identity";
            }
        }
        public string ShaderColorParameter {
            get
            {
                if (m_displayDevice != DisplayDevice.DESKTOP)
                    return "_MaskColor";
                return "_EmissionColor";
            }
        }

        #region Private Attributes

        private Material m_instanceMaterial;
        private Renderer[] m_renderers;
        private string m_shaderParameter;

        #region Player Label
        private LabelBillboard m_label;
        #endregion
        #endregion
        #region XDE Collisions

        /// <summary>
        /// The collision group of the player
        /// </summary>
        public XdeCollisionGroup CollisionGroup
        {
            get
            {
                return m_collisionGroup;
            }
        }

        #endregion

        /// <summary>
        /// The display device ID
        /// </summary>
        public DisplayDevice DisplayDevice
        {
            get
            {
                return m_displayDevice;
            }
        }

        /// <summary>
        /// The hand tracking device ID
        /// </summary>
        public HandTracking HandTracking
        {
            get
            {
                return m_handTracking;
            }
        }

        /// <summary>
        /// The body tracking device ID
        /// </summary>
        public BodyTracking BodyTracking
        {
            get
            {
                return m_bodyTracking;
            }
        }

        /// <summary>
        /// Use it to get if the player should be rendered with XR passthrough (AR).
        /// </summary>
        public bool XRPassthrough
        {
            get
            {
                return m_passthrough;
            }
        }

        /// <summary>
        /// XR main camera (renders the avatar)
        /// </summary>
        public Camera MainCamera
        {
            get
            {
                return m_mainCamera;
            }
        }

        /// <summary>
        /// XR screenshot camera (for swept volume recorder)
        /// </summary>
        public Camera ScreenshotCamera
        {
            get
            {
                return m_screenshotCamera;
            }
        }

        #region Unity Methods

        protected void Awake()
        {
            // Renderers are resolved once; if the path is missing, m_renderers stays null and
            // SetColor only logs a warning.
            m_renderers = this.transform.Find(RendererPath)?.GetComponentsInChildren<Renderer>();

            #region Player Label Setup
            m_label = GetComponentInChildren<LabelBillboard>();

            // A label is instantiated only when a parent is set; Configure retries without that
            // check and parents to m_parentLabel even when it is null.
            if (m_parentLabel != null && m_label == null && m_labelPrefab != null)
            {
                GameObject labelGO = Instantiate(m_labelPrefab, m_parentLabel);
                m_label = labelGO.GetComponent<LabelBillboard>();
            }
            #endregion
        }

        protected void OnDestroy()
        {
            if (m_instanceMaterial != null)
                DestroyImmediate(m_instanceMaterial);
        }

        #endregion
        /// <summary>
        /// Configures player visual, interaction and networking settings
        /// </summary>
        public virtual void Configure(int p_playerID, XdeCollisionGroup p_collisionGroup)
        {
            #region Configure Player Label
            if (m_label == null && m_labelPrefab != null)
            {
                GameObject labelGO = Instantiate(m_labelPrefab, m_parentLabel);
                m_label = labelGO.GetComponent<LabelBillboard>();
            }
            // Configure Player Label
            if (m_label != null)
                m_label.Text = gameObject.name;
            #endregion
            // Configure player ID
            SetPlayerId(p_playerID);
            // Configure XDE collision group
            SetCollisionGroup(p_collisionGroup);

            // Configure XDE Collision Detection
            XdeCollisionGroupsMonitor collisionGroupsMonitor = InteractPhysicsManager.Instance.CollisionGroupsMonitor;
            // Every contacts monitor under the player reports to the shared manager monitor, so
            // player collisions are visible to the whole simulation.
            foreach (XdeContactsMonitor monitor in GetComponentsInChildren<XdeContactsMonitor>())
                monitor.monitor = collisionGroupsMonitor;
        }

        public virtual void SetCollisionGroup(XdeCollisionGroup p_collisionGroup)
        {
            m_collisionGroup = p_collisionGroup;
            foreach (var body in GetComponentsInChildren<XdeRigidBody>())
            {
                XdeBody xdeBody = body;
                // The body is left in exactly one group, so players in different groups are
                // filtered by the collision settings of those groups.
                xdeBody.collisionGroups.Clear();
                xdeBody.collisionGroups.Add(m_collisionGroup);
            }
        }

        public virtual void SetPlayerId(int p_id)
        {
            m_playerId = p_id;
            if (PlayerLabel != null)
                PlayerLabel.Text = gameObject.name;
            // Example: id 3 becomes "player_3", which is used both as the identity client id and
            // as the network culler filter.
            var id = "player_" + p_id;
            foreach (var xdeIdentity in GetComponentsInChildren<XdeIdentity>())
            {
                // The identity is reset before the new client id is written, so it does not keep
                // the id it had before.
                xdeIdentity.ResetId();
                xdeIdentity.clientId = id;
            }

            foreach (var xdeNetworkCuller in GetComponentsInChildren<XdeNetworkCuller>())
            {
                xdeNetworkCuller.filter = id;
            }
        }

        protected virtual void SetColor(Color p_color)
        {
            if (m_renderers == null || m_renderers.Length == 0)
            {
                Debug.LogWarning("Color change feature is not available on this player.");
                return;
            }
            foreach (var renderer in m_renderers)
                renderer.material.SetColor(Shader.PropertyToID(ShaderColorParameter), p_color);
        }

    }
}
