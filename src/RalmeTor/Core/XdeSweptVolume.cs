/*
 * Drives a swept-volume computation for a body through an injected UCSweptVolume component. The
 * volume is computed either in one pass or from a trajectory recorded between a start call and a
 * stop call, and the result is loaded into a mesh on this GameObject. Each computation first makes
 * sure a MeshRenderer and a MeshFilter exist, then awaits the component's compute call, then its
 * mesh load. When no client component is live, the one-pass computation falls back to
 * RunInLocalServerAsync, which works through a second UCSweptVolume created by
 * GetComponentForResolve. GetDependenciesForResolve collects the bodies, joints and colliders the
 * computation needs by walking from the target up through its parent bodies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using xde.unity;
using xde.unity.utils;
using RalmeTor.Core.Component;
using xde.client;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Bodies/Xde Swept Volume")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/swept_volume16.png")]
    public class XdeSweptVolume : XdeSuperBehaviour, IXdeEditorBehaviour {
        /// <summary>
        /// Voxel resolution, passed unchanged to both the one-pass computation and the trajectory
        /// computation.
        /// </summary>
        public float voxelRes = 0.01f;

        [UnityEngine.Serialization.FormerlySerializedAs("robotTopPart")]
        public XdeBody target;
        
        [Tooltip("Compute the volume swept by this rigid body or all the rigibodies from the target to the ground (Only if target is XdeRigidBody)")]
        public bool onlyConsiderTopPart = false;

        [Tooltip("Should the trajectory recorded between the time steps be smoothed (Only if target is a XdeCircularBeam)")]
        public bool interpolateTrajectory = true;

        [Header("Mesh")]
        public string meshName = "swept_volume";
        public MeshRenderer sweptVolumeMeshRenderer;
        public MeshFilter sweptVolumeMeshFilter;
        public Material sweptVolumeMaterial;

        /// <summary>
        /// Set from the result of a start call, and cleared only after a stop call has completed.
        /// </summary>
        private bool isRecording = false;
        public bool IsRecording { get { return isRecording; } }

        /// <summary>
        /// Follows the result of each start call, so a failed start also drops an earlier record. A
        /// stop leaves it set, so a recorded trajectory can still be computed.
        /// </summary>
        private bool hasRecord = false;
        public bool HasRecord { get { return hasRecord; } }

        /// <summary>
        /// The component that performs every call. It may be null or lack a ClientComponent, which
        /// HasComponent checks for.
        /// </summary>
        [Inject]
        private UCSweptVolume m_component;

        public override IUnityComponent UnityComponent {
            get {
                return m_component;
            }
        }
        
        /// <summary>
        /// Zenject runs this injection method after field injection, so m_component is already set.
        /// A behaviour that is disabled in the hierarchy is not registered.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }
        
        /// <summary>
        /// Unity calls Reset when the component is added or reset in the Inspector, and it gets the
        /// default half-transparent blue unlit material here.
        /// </summary>
        private void Reset() {
            sweptVolumeMaterial = XdeShaderCompat.CreateTransparentUnlit(new Color(0, 0, 1, 0.5f));
        }

        /// <summary>
        /// Fire-and-forget wrapper, like the other async void methods here: the caller can neither
        /// await the result nor catch exceptions from the task.
        /// </summary>
        public async void ComputeSweptVolume(Action<string, float> progressAction = null) {
            await ComputeSweptVolumeAsync(progressAction);
        }

        /// <summary>
        /// Returns true directly when a live client component exists. Otherwise the result comes
        /// from RunInLocalServerAsync, and progressAction is only passed on in that fallback path.
        /// </summary>
        public async Task<bool> ComputeSweptVolumeAsync(Action<string, float> progressAction = null) {
            if(HasComponent()) {
                CheckMeshes();
                await m_component.ComputeSweptVolume(voxelRes, onlyConsiderTopPart);
                await m_component.LoadSweptVolumeMesh();
                return true;
            }
            return await RunInLocalServerAsync(ComputeSweptVolumeInternalAsync, progressAction);
        }
        
        public async void LaunchTrajectoryRecording(bool append) {
            await LaunchTrajectoryRecordingAsync(append);
        }

        public async Task LaunchTrajectoryRecordingAsync(bool append) {
            // Without a client component the start call is never made, and the recording counts as
            // failed.
            isRecording = HasComponent() ? await m_component.StartTrajectoryRecording(append) : false;
            hasRecord = isRecording;
            // The message names the failing case: with a component present the start call returned
            // false, otherwise physics is not running.
            if (!isRecording)
                Debug.LogError("Unable to start the trajectory recording: " + (HasComponent() ? "is the target specified?" : "physics not started."));
        }
        
        public async void StopTrajectoryRecording() {
            await StopTrajectoryRecordingAsync();
        }

        public async Task StopTrajectoryRecordingAsync() {
            // isRecording is cleared only after the component has stopped recording, and hasRecord
            // is left as it was.
            await m_component.StopTrajectoryRecording();
            isRecording = false;
        }

        public async void ComputeTrajectorySweptVolume() {
            await ComputeTrajectorySweptVolumeAsync();
        }

        /// <summary>
        /// Unlike ComputeSweptVolumeAsync, this has no local-server fallback and does nothing when
        /// no client component exists.
        /// </summary>
        public async Task ComputeTrajectorySweptVolumeAsync() {
            if (HasComponent()) {
                CheckMeshes();
                await m_component.ComputeTrajectorySweptVolume(voxelRes, onlyConsiderTopPart);
                await m_component.LoadSweptVolumeMesh();
            }
        }


        #region LOCAL_SERVER


        /// <summary>
        /// Works on m_component_for_resolve, which is only assigned in GetComponentForResolve, so
        /// that method must have run first.
        /// </summary>
        private async Task ComputeSweptVolumeInternalAsync() {
            CheckMeshes();
            await m_component_for_resolve.ComputeSweptVolume(voxelRes, onlyConsiderTopPart);
            await m_component_for_resolve.LoadSweptVolumeMesh();
        }


        #endregion // LOCAL_SERVER

        #region SET_TARGETS


        public async void SetTarget(XdeBody bodyTarget) {
            await SetTargetAsync(bodyTarget);
        }
        
        /// <summary>
        /// With no injected component the target is stored directly. Otherwise it is stored only if
        /// the component's SetTarget returns true.
        /// </summary>
        public async Task SetTargetAsync(XdeBody bodyTarget) {
            if (m_component == null || (m_component != null && await m_component.SetTarget(bodyTarget)))
                target = bodyTarget;
        }


        #endregion // SET_TARGETS

        
        /// <summary>
        /// Finds or adds the renderer and the filter only when their fields are null. The material
        /// is assigned only when the renderer was just resolved. A failure to create the material
        /// is swallowed, and the renderer is then left without it. The filter gets a fresh empty
        /// Mesh only when it was just resolved, so later calls keep the existing mesh.
        /// </summary>
        private void CheckMeshes() {
            if (sweptVolumeMeshRenderer == null) {
                sweptVolumeMeshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (sweptVolumeMeshRenderer == null)
                    sweptVolumeMeshRenderer = gameObject.AddComponent<MeshRenderer>();
                if (sweptVolumeMaterial == null) {
                    try {
                        sweptVolumeMaterial = XdeShaderCompat.CreateTransparentUnlit(new Color(0, 0, 1, 0.5f));
                    } catch (Exception) {}
                }
                if (sweptVolumeMeshRenderer != null && sweptVolumeMaterial != null) {
                    sweptVolumeMeshRenderer.sharedMaterial = sweptVolumeMaterial;
                }
            }
            if (sweptVolumeMeshFilter == null) {
                sweptVolumeMeshFilter = gameObject.GetComponent<MeshFilter>();
                if (sweptVolumeMeshFilter == null)
                    sweptVolumeMeshFilter = gameObject.AddComponent<MeshFilter>();
                sweptVolumeMeshFilter.mesh = new Mesh();
            }
        }

        /// <summary>
        /// True only when both the injected component and its client component exist.
        /// </summary>
        private bool HasComponent() => m_component != null && m_component.ClientComponent != null;
        #region RESOLVE
        internal UCSweptVolume ComponentForResolve=> m_component_for_resolve; 
        private UCSweptVolume m_component_for_resolve;
        
        /// <summary>
        /// Creates a new UCSweptVolume on every call and registers this behaviour with it,
        /// replacing any earlier instance.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCSweptVolume();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
        
        /// <summary>
        /// GetComponentForResolve must have run first, because m_component_for_resolve is null
        /// until then.
        /// </summary>
        public IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        /// <summary>
        /// Walks from the target, when it is an XdeRigidBody, up through each joint's parentBody.
        /// The HashSet drops duplicates, such as a controlling joint reached from several bodies.
        /// </summary>
        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            var result = new HashSet<XdeBehaviour>();
            
            var body = target as XdeRigidBody;
            while(body != null)
            {
                result.Add(body);
                var joint = body.GetComponent<XdeJoint>();
                // GetComponent can yield null here. Such nulls reach the filter below, which logs
                // them.
                result.Add(joint);
                if (joint is XdeMappedJoint mappedJoint)
                {
                    result.Add(mappedJoint.controllingJoint.GetComponent<XdeRigidBody>());
                    result.Add(mappedJoint.controllingJoint.GetComponent<XdeJoint>());
                }
                foreach (var meshCollider in body.GetComponentsInChildren<XdeMeshCollider>())
                {
                    // Keeps only the colliders whose nearest XdeRigidBody is this body, so
                    // colliders of nested child bodies are left out.
                    if(meshCollider.GetComponentInParent<XdeRigidBody>()==body)
                        result.Add(meshCollider);
                }
                var weldJoint = joint as XdeWeldableJoint;
                // The walk stops at a weldable joint that is not welded at start, or at a parent
                // body that is disabled in the hierarchy.
                if (weldJoint !=null && weldJoint.weldAtStart == false)
                    body = null;
                else if (EnabledInHierarchy(joint.parentBody))
                    body = joint.parentBody;
                else
                    body = null;
            }
            // Only IXdeEditorBehaviour entries are returned. Anything else is logged as a warning
            // and dropped.
            var res = new List<IXdeEditorBehaviour>();
            foreach (var xb in result) {
                if (xb is IXdeEditorBehaviour editorBehaviour) {
                    res.Add(editorBehaviour);
                }
                else if (xb == null)
                {
                    Debug.LogWarning("xb is null ");
                }
                else
                {
                    Debug.LogWarning($"{xb.name}: {xb.GetType()} is no IXdeEditorBehaviour", xb);
                }
            }
            // For a generated target, every editor-capable XdeSuperBehaviour above it is added,
            // together with its own dependencies, skipping dependencies already in the list.
            if (target != null && target.generated) {
                var superBehaviours = target.GetComponentsInParent<XdeSuperBehaviour>();
                for (int i = 0; i < superBehaviours.Length; i++) {
                    if (superBehaviours[i] is IXdeEditorBehaviour) {
                        res.Add(superBehaviours[i] as IXdeEditorBehaviour);
                        foreach (var sdbdep in superBehaviours[i].GetDependenciesForResolve()) {
                            if (!res.Contains(sdbdep)) {
                                res.Add(sdbdep);   
                            }
                        }
                    }
                }
            }
            
            return res.ToArray();
        }
        
        public override IUnitySuperComponent GetSuperComponentForResolve() => null;
        #endregion // RESOLVE
    }
}
