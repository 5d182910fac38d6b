using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using xde.unity.math;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// A simulated skeleton (hand, humanoid...): a super behaviour whose client component is a
    /// skeleton of bones on the server.
    /// </summary>
    public abstract class XdeSkeleton : XdeSuperBehaviour
    {
        public abstract xde.client.core.Skeleton Skeleton { get; }
    }

    /// <summary>
    /// A skeleton with a human morphology.
    /// </summary>
    public abstract class XdeHumanoid : XdeSkeleton
    {
        public abstract xde.client.core.Humanoid Humanoid { get; }

        /// <summary>
        /// Rebuilds the skeleton on the server from the morphology parameters.
        /// </summary>
        public virtual Task UpdateMorphologyAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// A tracking device giving the poses of skeleton bones; its id is the one of its client
    /// component.
    /// </summary>
    public abstract class XdeSkeletonDevice : XdeBehaviour
    {
        public virtual long DeviceId => UnityComponent?.ICComponent != null ? UnityComponent.ICComponent.getId() : -1;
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
