using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using xde.unity.math;
using Zenject;
using xde.client;

namespace RalmeTor.Core
{
    /// <summary>
    /// A simulated skeleton (hand, humanoid...): a super behaviour whose client component is a
    /// skeleton of bones on the server.
    /// </summary>
    public abstract class XdeSkeleton : XdeSuperBehaviour
    {
        public abstract xde.client.core.Skeleton Skeleton { get; }

        [Tooltip("Weight applied to the bones")]
        public bool weightEnabled = true;
        [Tooltip("Contact material of the bones")]
        public RalmeTor.Core.Collision.XdeContactMaterial contactMaterial;
        [Tooltip("Body the skeleton root is attached to (none: free)")]
        public XdeRigidBody skeletonParent;
        [Tooltip("Material of the bone meshes")]
        public Material meshMaterial;
        public bool showMesh = true;

        /// <summary>
        /// Gives the bone behaviours (children named after the sub components' entities) the sub
        /// components the skeleton made on the server, so that they are not created again.
        /// </summary>
        public void FillSubComponents(IUnitySuperComponent super)
        {
            FillSubComponents(super, false);
        }

        /// <summary>
        /// The same outside play mode, through the bones' resolve adapters.
        /// </summary>
        public void FillSubComponentsForResolve(IUnitySuperComponent super)
        {
            FillSubComponents(super, true);
        }

        private void FillSubComponents(IUnitySuperComponent super, bool forResolve)
        {
            IClientComponent root = super?.ICComponent;
            if (root == null)
                return;
            List<IClientComponent> subs = root.getSubComponents();
            List<string> names = root.getSubComponentsEntities();
            for (int i = 0; i < subs.Count; i++)
            {
                IClientComponent cc = subs[i];
                if (cc == null || names == null || i >= names.Count
                    || !UCBehaviourMap.CC2BMap.TryGetValue(cc.GetType(), out Type behaviourType))
                    continue;
                Transform t = transform.Find(names[i]);
                XdeBehaviour behaviour = t != null ? t.GetComponent(behaviourType) as XdeBehaviour : null;
                if (behaviour == null)
                    continue;
                IUnityComponent uc = forResolve && behaviour is IXdeEditorBehaviour editor ? editor.GetComponentForResolve() : behaviour.UnityComponent;
                if (uc == null)
                    continue;
                // UnityComponent<,>.ICComponent takes the client component of its own type
                for (Type ut = uc.GetType(); ut != null; ut = ut.BaseType)
                    if (ut.IsGenericType && ut.GetGenericTypeDefinition() == typeof(UnityComponent<,>))
                    {
                        ut.GetProperty(nameof(IUnityComponent.ICComponent)).SetValue(uc, cc);
                        break;
                    }
            }
        }

        /// <summary>
        /// Reloads the bone meshes from the server (after the morphology changed).
        /// </summary>
        protected async Task FetchCollidersNetworkAsync()
        {
            foreach (XdeMeshCollider collider in GetComponentsInChildren<XdeMeshCollider>(true))
            {
                if (collider.UnityComponent is UCMeshCollider uc && uc.ICComponent != null)
                {
                    if (collider.GetComponent<MeshFilter>() == null || collider.GetComponent<MeshFilter>().sharedMesh == null)
                        uc.ConfigureBehaviour(collider, uc.ICComponent, null);
                    await uc.LoadSurfaceMesh(collider, uc.ICComponent, meshRes);
                }
            }
            UpdateMeshMaterial();
            ShowMesh(showMesh);
        }

        /// <summary>
        /// Gives the bone meshes the mesh material.
        /// </summary>
        public void UpdateMeshMaterial()
        {
            if (meshMaterial == null)
                return;
            foreach (XdeMeshCollider collider in GetComponentsInChildren<XdeMeshCollider>(true))
            {
                MeshRenderer mr = collider.GetComponent<MeshRenderer>();
                if (mr != null)
                    mr.sharedMaterial = meshMaterial;
            }
        }

        /// <summary>
        /// Shows or hides the bone meshes.
        /// </summary>
        public void ShowMesh(bool show)
        {
            showMesh = show;
            foreach (XdeMeshCollider collider in GetComponentsInChildren<XdeMeshCollider>(true))
            {
                MeshRenderer mr = collider.GetComponent<MeshRenderer>();
                if (mr != null)
                    mr.enabled = show;
            }
        }

        /// <summary>
        /// Rebuilds the skeleton on the server from its morphology parameters.
        /// </summary>
        public virtual Task UpdateMorphologyAsync() => Task.CompletedTask;

        /// <summary>
        /// Puts the skeleton back in its reset posture on the server.
        /// </summary>
        public async Task GoToResetPostureAsync()
        {
            if (Skeleton != null)
                await Skeleton.call_goToResetPostureAsync();
        }

        /// <summary>
        /// Sends the skeleton's pose in the scene to the server (after its rig moved, e.g. a teleport).
        /// </summary>
        public async Task UpdateSkeletonPositionAsync()
        {
            if (Skeleton != null)
                await Skeleton.call_setSkeletonPositionAsync(xde.unity.math.Displacementd.FromTransformWorld(transform));
        }

        public async void UpdateMorphology()
        {
            await UpdateMorphologyAsync();
        }
    }

    /// <summary>
    /// A skeleton with a human morphology.
    /// </summary>
    public abstract class XdeHumanoid : XdeSkeleton
    {
        public abstract xde.client.core.Humanoid Humanoid { get; }

        [Tooltip("Start in N pose (arms down) rather than T pose")]
        public bool startInNPose;
    }

    /// <summary>
    /// A tracking device giving the poses of skeleton bones; its id is the one of its client
    /// component.
    /// </summary>
    public abstract class XdeSkeletonDevice : XdeBehaviour
    {
        /// <summary>
        /// The tracking systems whose bone numbering the trackers know (see UpdateBoneMapping).
        /// </summary>
        public enum SkeletonDeviceType
        {
            ART,
            CD3DT,
            OPENVR,
            LEAP_MOTION,
            NEURON,
            VIVE_HANDTRACKING,
            Unknown,
            XboxKinect
        }

        /// <summary>
        /// The adapter of the device (set by each device kind when it is injected); none for the
        /// devices without client component.
        /// </summary>
        protected UnityComponent<xde.client.core.SkeletonDevice, XdeSkeletonDevice> m_component;

        public override IUnityComponent UnityComponent => m_component;

        public virtual long DeviceId => UnityComponent?.ICComponent != null ? UnityComponent.ICComponent.getId() : -1;

        /// <summary>
        /// The adapter of the device, whose client component is a skeleton device.
        /// </summary>
        public UnityComponent<xde.client.core.SkeletonDevice, XdeSkeletonDevice> DeviceComponent => m_component;
    }

    /// <summary>
    /// Makes the bones of a simulated skeleton follow the bones a tracking device gives (by bone
    /// index and name), through springs with time constants and saturations, optionally offset.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde Skeleton Tracker")]
    public class XdeSkeletonTracker : XdeBehaviour, IXdePermissionUser
    {
        /// <summary>
        /// A device bone index mapped to a skeleton bone name.
        /// </summary>
        [Serializable]
        public class PairIntString
        {
            public int index;
            public string name;
            public bool enable = true;

            public PairIntString(int index, string name)
            {
                this.index = index;
                this.name = name;
            }
        }

        [Serializable]
        public class TargetOffset
        {
            public int index;
            public Displacement disp = Displacement.identity;
        }

        [Serializable]
        public class BoneGain
        {
            public string name;
            public double gain;
        }

        [Inject]
        private UCSkeletonTracker m_component;

        public XdeSkeleton targetSkeleton;
        public XdeSkeletonDevice device;
        public bool autoAttach = true;
        [Tooltip("Frame the device poses are given in (the world when empty)")]
        public Transform baseFrame;
        [Tooltip("Frame used to calibrate the rotation offsets (baseFrame when empty)")]
        public Transform calibBaseFrame;
        public List<PairIntString> boneMapping = new List<PairIntString>();

        public bool useColocation = false;
        public Displacement targetOffset = Displacement.identity;
        public List<TargetOffset> customTargetOffsets = new List<TargetOffset>();

        public bool useTaus = false;
        public double transTau = 0.01;
        public double rotTau = 0.01;
        public bool useSaturation = false;
        public double transSaturation = 1;
        public double rotSaturation = 1;
        public bool resetOnDetach = true;

        public bool usePredefinedUntrackedBoneGains = true;
        public double defaultUntrackedBoneGain = 0;
        public List<BoneGain> customUntrackedBoneGains = new List<BoneGain>();

        private IXdePermissionFilter permissionFilter;

        public override IUnityComponent UnityComponent => m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
            UpdatePermission();
        }

        public bool CheckPermission()
        {
            return permissionFilter == null || permissionFilter.HasPermission();
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        private bool HasComponent => m_component != null && m_component.ClientComponent != null;

        public async void OnSimulationStarted()
        {
            if (!CheckPermission() || !HasComponent)
                return;
            await m_component.SetDevice();
            if (autoAttach)
                await AttachAsync();
        }

        public async void OnSimulationEnded()
        {
            if (CheckPermission() && HasComponent)
                await DetachAsync();
        }

        void Update()
        {
            if (HasComponent)
                m_component.Write();
        }

        public async Task<bool> AttachAsync() => HasComponent && await m_component.Attach();

        public async Task<bool> DetachAsync() => HasComponent && await m_component.Detach();

        public async Task<bool> IsAttachedAsync() => HasComponent && await m_component.IsAttached();

        /// <summary>
        /// The mapping is sent when attaching, so an attached tracker attaches again.
        /// </summary>
        /// <summary>
        /// Sets the bone mapping for the given device's bone numbering; each tracker kind (hand,
        /// human) knows its own presets.
        /// </summary>
        public virtual void UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType deviceType)
        {
        }

        internal UCSkeletonTracker Component => m_component;

        public async Task UpdateBoneMapping()
        {
            if (await IsAttachedAsync())
            {
                await DetachAsync();
                await AttachAsync();
            }
        }

        public async Task UpdateColocation()
        {
            if (HasComponent)
                await m_component.UpdateColocation();
        }

        public async Task UpdateTaus()
        {
            if (HasComponent)
                await m_component.UpdateTaus();
        }

        public async Task UpdateSaturation()
        {
            if (HasComponent)
                await m_component.UpdateSaturation();
        }

        public async Task UpdateUntrackedBoneGains()
        {
            if (HasComponent)
                await m_component.UpdateUntrackedBoneGains();
        }

        public async Task CalibrateRotationOffsets()
        {
            if (HasComponent)
                await m_component.CalibrateRotationOffsets();
        }

        public async Task ClearRotationOffsets()
        {
            if (HasComponent)
                await m_component.ClearRotationOffsets();
        }
    }
}
