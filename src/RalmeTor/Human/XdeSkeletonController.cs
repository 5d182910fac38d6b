using System;

using System.Threading.Tasks;

// ZENJECT
using Zenject;

// XSM
using xde.client;
using xde.client.core;

// XDE
using RalmeTor.Core;
using RalmeTor.Core.Component;

using RalmeTor.Human.Component;

namespace RalmeTor.Human {
    [UnityEngine.AddComponentMenu("XDE/Human/Xde Skeleton Controller")]
    public class XdeSkeletonController : XdeBehaviour, IXdePermissionUser {

        [Serializable]
        public class TargetParameters {
            public bool enabled;
            public UnityEngine.Transform position;
            public xde_types.human.controller_mode mode = xde_types.human.controller_mode.pos;
            public double weight = 1.0;

            /// <summary>
            /// A cleared target has mode CT_DISABLED, unlike a new one, which defaults to
            /// CT_POSITION.
            /// </summary>
            public void Clear() {
                enabled = false;
                mode = xde_types.human.controller_mode.none;
                weight = 1;
            }
        }

        // component 
        [Inject] private UCSkeletonController m_component;

        public XdeHumanoid humanoid;

        public UnityEngine.Transform baseFrame;

        //for inspector: fetch initial target configuration from server at start
        [UnityEngine.Tooltip("Fetch initial targets configuration from server at start")]
        public bool initTargetsAtStart = true;

        [UnityEngine.HideInInspector]
        public TargetParameters[] targets = new TargetParameters[14];
        [UnityEngine.HideInInspector]
        public string loadFileName = "";
        [UnityEngine.HideInInspector]
        public double loadScaleRatio = 1.0;
        [UnityEngine.HideInInspector]
        public string saveFileName = "";
        [UnityEngine.HideInInspector]
        public double saveScaleRatio = 1.0;


        [UnityEngine.HideInInspector, Obsolete]
        public string clientId = "";

        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
            }
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        internal UCSkeletonController Component {
            get { return m_component; }
        }

        private void Reset() {
            humanoid = GetComponent<XdeHumanoid>();            
            // Creates one child GameObject per target; each call to Reset adds new objects without
            // removing the old ones.
            targets = new TargetParameters[14];
            for (int i = 0; i < targets.Length; i++) {
                targets[i] = new TargetParameters();
                targets[i].position = new UnityEngine.GameObject("Target_" + i).transform;
                targets[i].position.parent = transform;                
            }
        }

        private void Awake() {
            // The filter is looked up once here; call UpdatePermission again if the filter
            // component is added or removed later.
            UpdatePermission();
        }

        private IXdePermissionFilter permissionFilter;
        /// <summary>
        /// With no filter component, permission is always granted.
        /// </summary>
        public bool CheckPermission() {
            bool ret = true;
            if(null != permissionFilter) {
                ret = permissionFilter.HasPermission();
            }
            return ret;
        }

        public void UpdatePermission() {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        /// <summary>
        /// Written in LateUpdate so that target transforms moved during Update are sent in the same
        /// frame.
        /// </summary>
        private void LateUpdate() {
            if (null != m_component) {
                m_component.Write();
            }
        }

        /// <summary>
        /// Clear targets collection in unity.
        /// </summary>
        /// <remarks>Not stored in Xsm</remarks>
        public void ClearTargets() {
            // Assumes every array entry is non-null; entries that Reset never filled throw here.
            for (int i = 0; i < targets.Length; i++) {
                targets[i].Clear();
            }
        }

        /// <summary>
        /// Load targets given loadFileName. Unity version
        /// </summary>
        public async void LoadTargets() {
            await LoadTargetsAsync();
        }

        /// <summary>
        /// Load targets given loadFileName. Unity async version
        /// </summary>
        /// <returns>Task to await</returns>
        public async Task LoadTargetsAsync() {
            if (null != m_component) {
                await m_component.LoadTargetsAsync(loadFileName, loadScaleRatio);
            }
        }

        /// <summary>
        /// Save targets to saveFileName. Unity version
        /// </summary>
        public async void SaveTargets() {
            await SaveTargetsAsync();
        }

        /// <summary>
        /// Save targets to saveFileName. Unity async version
        /// </summary>
        /// <returns>Task to await</returns>
        public async Task SaveTargetsAsync() {
            if (null != m_component) {
                await m_component.SaveTargetsAsync(saveFileName, saveScaleRatio);
            }
        }

        /// <summary>
        /// Set mode for a target with given boneId . Unity version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <param name="mode">Target mode: disabled, position, etc. (see docs)</param>
        public async void SetTargetMode(int boneId, xde_types.human.controller_mode mode) {
            await SetTargetModeAsync(boneId, mode);

        }

        /// <summary>
        /// Set mode for a target with given boneId . Unity async version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <param name="mode">Target mode: disabled, position, etc. (see docs)</param>
        /// <returns>Task to await</returns>
        public async Task SetTargetModeAsync(int boneId, xde_types.human.controller_mode mode) {
            // Without a component only the local array is changed; a boneId outside 0 to 13
            // throws.
            if (null != m_component) {
                await m_component.SetTargetModeAsync(boneId, mode);
            } else {
                targets[boneId].mode = mode;
            }
        }
        
        /// <summary>
        /// Set modes for all targets based on unity stored targets data. Unity version
        /// </summary>
        public async void SetTargetModes() {
            await SetTargetModesAsync();

        }

        /// <summary>
        /// Set modes for all targets based on unity stored targets data. Unity async version
        /// </summary>
        /// <returns>Task to await</returns>
        public async Task SetTargetModesAsync() {
            if (null != m_component) {
                await m_component.SetTargetModesAsync();
            }
        }
        
        /// <summary>
        /// Set weight for a target with given boneId. Unity version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <param name="weight">Weight to set in range [0;1]</param>
        public async void SetTargetWeight(int boneId, double weight) {
            await SetTargetWeightAsync(boneId, weight);
        }

        /// <summary>
        /// Set weight for a target with given boneId. Unity async version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <param name="weight">Weight to set in range [0;1]</param>
        /// <returns>Task to await</returns>
        public async Task SetTargetWeightAsync(int boneId, double weight) {
            // Not clamped here; callers are expected to keep the weight in [0;1].
            if (null != m_component) {
                await m_component.SetTargetWeightAsync(boneId, weight);
            } else {
                targets[boneId].weight = weight;
            }
        }

        /// <summary>
        /// Set weights for all targets based on unity stored targets data. Unity version
        /// </summary>
        public async void SetTargetWeights() {
            await SetTargetWeightsAsync();
        }

        /// <summary>
        /// Set weights for all targets based on unity stored targets data. Unity async version
        /// </summary>
        /// <returns>Task to await</returns>
        /// <remarks>Weight are sent in transform for targets in POSITION or TRANSFORM mode</remarks>
        public async Task SetTargetWeightsAsync() {
            if (null != m_component) {
                await m_component.SetTargetWeightsAsync();
            }
        }

        /// <summary>
        /// Enable target with given bone id. Unity version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        public async void EnableTarget(int boneId) {
            await EnableTargetAsync(boneId);
        }

        /// <summary>
        /// Enable target with given bone id. Unity async version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <returns>Task to await</returns>
        public async Task EnableTargetAsync(int boneId) {
            if (null != m_component) {
                await m_component.EnableTargetAsync(boneId);
            }
        }

        /// <summary>
        /// Enable target with given bone id at skeleton joint with same bone id. Unity version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        public async void EnableTargetAtSkeletonPos(int boneId) {
            await EnableTargetAtSkeletonPosAsync(boneId);
        }

        /// <summary>
        /// Enable target with given bone id at skeleton joint with same bone id. Unity async version.
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <returns>Task to await</returns>
        public async Task EnableTargetAtSkeletonPosAsync(int boneId) {
            if (null != m_component) {
                await m_component.EnableTargetAtSkeletonPosAsync(boneId);
            }
        }
        
        /// <summary>
        /// Disable target with given bone id. Unity version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        public async void DisableTarget(int boneId) {
            await DisableTargetAsync(boneId);
        }

        /// <summary>
        /// Disable target with given bone id. Unity async version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <returns>Task to await</returns>
        public async Task DisableTargetAsync(int boneId) {
            if (null != m_component) {
                await m_component.DisableTargetAsync(boneId);
            }
        }

        /// <summary>
        /// Set position for a target with given bone id at skeleton joint with same bone id. Unity version
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        public async void SetTargetPosAtSkeletonPos(int boneId) {
            await SetTargetPosAtSkeletonPosAsync(boneId);
        }

        /// <summary>
        /// Set position for a target with given bone id at skeleton joint with same bone id. Unity async version.
        /// </summary>
        /// <param name="boneId">Bone id (see docs)</param>
        /// <returns>Task to await</returns>
        public async Task SetTargetPosAtSkeletonPosAsync(int boneId) {
            if (null != m_component) {
                await m_component.SetTargetPosAtSkeletonPosAsync(boneId);
            }
        }

        /// <summary>
        /// The overload without a bone id acts on all targets, as opposed to one bone.
        /// </summary>
        public async void SetTargetPosAtSkeletonPos() {
            await SetTargetPosAtSkeletonPosAsync();
        }

        public async Task SetTargetPosAtSkeletonPosAsync() {
            if (null != m_component) {
                await m_component.SetTargetPosAtSkeletonPosAsync();
            }
        }

        /// <summary>
        /// The reverse of SetTargetPosAtSkeletonPos: here the skeleton takes the target positions.
        /// </summary>
        public async void SetSkeletonPosAsTargets() {
            await SetSkeletonPosAsTargetsAsync();
        }

        public async Task SetSkeletonPosAsTargetsAsync() {
            if (null != m_component) {
                await m_component.SetSkeletonPosAsTargetsAsync();
            }
        }
    }
}
