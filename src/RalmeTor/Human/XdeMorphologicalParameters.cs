/*
 * Holds a humanoid's morphological parameters, segment lengths, heights and masses plus overall
 * mass and stature, in Unity-serializable form and passes them to a UCMorphologicalParameters
 * component. The nested UnityMorphoParameters converts field by field to and from the xde_types
 * morphological_parameters struct, clamping negatives to zero only on export. At runtime the
 * injected component handles updates and file generation; when it has no client component,
 * generation falls back to an editor component built by GetComponentForResolve and run through
 * RunInLocalServerAsync. This behaviour declares no dependencies of its own and can be listed as
 * one by others such as XdeLowerBody.
 */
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

#pragma warning disable 1591 // xml doc not added to code

namespace RalmeTor.Human {
    using Component;

    [UnityEngine.AddComponentMenu("XDE/Human/Xde Morphological Parameters")]
    public class XdeMorphologicalParameters : XdeSuperBehaviour, IXdeEditorBehaviour {
        /// <summary>
        /// Min(0) only limits edits made in the inspector; values set from code or from
        /// FromXsmToUnityParams are not checked, which is why export clamps each field.
        /// </summary>
        [Serializable]
        public class UnityMorphoParameters {
            [UnityEngine.Min(0)]
            public double topHead;

            [UnityEngine.Min(0)]
            public double footLength;

            [UnityEngine.Min(0)]
            public double armSpan;

            [UnityEngine.Min(0)]
            public double ankleHeight;

            [UnityEngine.Min(0)]
            public double kneeHeight;

            [UnityEngine.Min(0)]
            public double hipHeight;

            [UnityEngine.Min(0)]
            public double hipWidth;

            [UnityEngine.Min(0)]
            public double shoulderHeight;

            [UnityEngine.Min(0)]
            public double upperArmLength;

            [UnityEngine.Min(0)]
            public double forearmLength;

            [UnityEngine.Min(0)]
            public double handLength;

            [UnityEngine.Min(0)]
            public double headMass;

            [UnityEngine.Min(0)]
            public double handMass;

            [UnityEngine.Min(0)]
            public double forearmMass;

            [UnityEngine.Min(0)]
            public double upperArmMass;

            [UnityEngine.Min(0)]
            public double footMass;

            [UnityEngine.Min(0)]
            public double shankMass;

            [UnityEngine.Min(0)]
            public double thighMass;

            [UnityEngine.Min(0)]
            public double upperTrunkMass;

            [UnityEngine.Min(0)]
            public double middleTrunkMass;

            [UnityEngine.Min(0)]
            public double lowerTrunkMass;

            /// <summary>
            /// Builds a fresh struct on each call and clamps field by field, e.g. footLength of
            /// -0.1 becomes 0 with one logged warning while 0.26 passes unchanged; each negative
            /// field logs its own warning.
            /// </summary>
            public xde_types.human.morphological_parameters FromUnityToXsmParams() {
                var params_ = new xde_types.human.morphological_parameters();

                params_.topHead = XdeMorphologicalParameters.GetPositiveValue(topHead);
                params_.footLength = XdeMorphologicalParameters.GetPositiveValue(footLength);
                params_.armSpan = XdeMorphologicalParameters.GetPositiveValue(armSpan);
                params_.ankleHeight = XdeMorphologicalParameters.GetPositiveValue(ankleHeight);
                params_.kneeHeight = XdeMorphologicalParameters.GetPositiveValue(kneeHeight);
                params_.hipHeight = XdeMorphologicalParameters.GetPositiveValue(hipHeight);
                params_.hipWidth = XdeMorphologicalParameters.GetPositiveValue(hipWidth);
                params_.shoulderHeight = XdeMorphologicalParameters.GetPositiveValue(shoulderHeight);
                params_.upperArmLength = XdeMorphologicalParameters.GetPositiveValue(upperArmLength);
                params_.forearmLength = XdeMorphologicalParameters.GetPositiveValue(forearmLength);
                params_.handLength = XdeMorphologicalParameters.GetPositiveValue(handLength);
                params_.headMass = XdeMorphologicalParameters.GetPositiveValue(headMass);
                params_.handMass = XdeMorphologicalParameters.GetPositiveValue(handMass);
                params_.forearmMass = XdeMorphologicalParameters.GetPositiveValue(forearmMass);
                params_.upperArmMass = XdeMorphologicalParameters.GetPositiveValue(upperArmMass);
                params_.footMass = XdeMorphologicalParameters.GetPositiveValue(footMass);
                params_.shankMass = XdeMorphologicalParameters.GetPositiveValue(shankMass);
                params_.thighMass = XdeMorphologicalParameters.GetPositiveValue(thighMass);
                params_.upperTrunkMass = XdeMorphologicalParameters.GetPositiveValue(upperTrunkMass);
                params_.middleTrunkMass = XdeMorphologicalParameters.GetPositiveValue(middleTrunkMass);
                params_.lowerTrunkMass = XdeMorphologicalParameters.GetPositiveValue(lowerTrunkMass);

                return params_;
            }

            /// <summary>
            /// Copies every field with no clamping, so negative incoming values stay in the Unity
            /// fields until the next export clamps them.
            /// </summary>
            public void FromXsmToUnityParams(xde_types.human.morphological_parameters morphoParams) {
                topHead = morphoParams.topHead;
                footLength = morphoParams.footLength;
                armSpan = morphoParams.armSpan;
                ankleHeight = morphoParams.ankleHeight;
                kneeHeight = morphoParams.kneeHeight;
                hipHeight = morphoParams.hipHeight;
                hipWidth = morphoParams.hipWidth;
                shoulderHeight = morphoParams.shoulderHeight;
                upperArmLength = morphoParams.upperArmLength;
                forearmLength = morphoParams.forearmLength;
                handLength = morphoParams.handLength;
                headMass = morphoParams.headMass;
                handMass = morphoParams.handMass;
                forearmMass = morphoParams.forearmMass;
                upperArmMass = morphoParams.upperArmMass;
                footMass = morphoParams.footMass;
                shankMass = morphoParams.shankMass;
                thighMass = morphoParams.thighMass;
                upperTrunkMass = morphoParams.upperTrunkMass;
                middleTrunkMass = morphoParams.middleTrunkMass;
                lowerTrunkMass = morphoParams.lowerTrunkMass;
            }
        }

        // component
        [Inject] private UCMorphologicalParameters m_component;

        /// <summary>
        /// Overall mass (user value, see docs).
        /// </summary>
        [UnityEngine.HideInInspector]
        [UnityEngine.Min(0)]
        public double mass = 50;

        /// <summary>
        /// TotalHeight reads topHead from this object.
        /// </summary>
        public UnityMorphoParameters internalParams;

        /// <summary>
        /// Overall height (user value, see docs).
        /// </summary>
        [UnityEngine.HideInInspector]
        [UnityEngine.Min(0)]
        public double stature = 1.7;

        [UnityEngine.HideInInspector]
        public string xmlFile = "";

        /// <summary>
        /// This path is what file generation passes to the component; an empty string is forwarded
        /// as is.
        /// </summary>
        [UnityEngine.HideInInspector]
        public string xmlOutputFile = "";
        
        public xde_types.human.morpho_parameters_generator generatorMode;

        /// <summary>
        /// Separate from the public mass field: TotalMass returns this value, and only the
        /// InternalMass setter changes it from code; both defaults are 50.
        /// </summary>
        [UnityEngine.HideInInspector]
        [UnityEngine.SerializeField]
        private double internalMass = 50;

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        internal UCMorphologicalParameters Component {
            get { return m_component; }
        }

        // editor
        private UCMorphologicalParameters m_component_for_resolve;
        internal UCMorphologicalParameters ComponentForResolve {
            get { return m_component_for_resolve; }
        }

        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// Requires both the injected component and its client component; updates and generation
        /// branch on this check.
        /// </summary>
        private bool HasComponent() {
            return null != m_component && null != m_component.ClientComponent;
        }

        /// <summary>
        /// Builds a new editor component each call, replacing the previous one.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve() {
            m_component_for_resolve = new UCMorphologicalParameters();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }       

        public IClientComponent GetClientComponentForResolve() {
            // Throws NullReferenceException if GetComponentForResolve has not run first.
            return m_component_for_resolve.ClientComponent;
        }

        public override IUnitySuperComponent GetSuperComponentForResolve() {
            return null;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve() {
            return new IXdeEditorBehaviour[] {
                // none!
            };
        }

        /// <summary>
        /// (Re)generate xmlOutputFile parameters file using XsmMorphoParams tool and xmlFile parameters file.
        /// </summary>
        public async void GenerateMorphoParamsFile() {
            // The async void wrapper returns to its caller at the first await, so exceptions from
            // the task cannot be caught by that caller.
            await GenerateMorphoParamsFileAsync();
        }

        /// <summary>
        /// (Re)generate xmlOutputFile parameters file using XsmMorphoParams tool and xmlFile parameters file.
        /// Async version.
        /// </summary>
        /// <returns>Task to await</returns>
        public async Task GenerateMorphoParamsFileAsync() {
            if (HasComponent()) {
                await m_component.GenerateMorphoParamsFileAsync(xmlOutputFile);
            } else {
                // The lambda dereferences m_component_for_resolve when it runs, so
                // GetComponentForResolve must have been called first on this path.
                await RunInLocalServerAsync(() =>
                    m_component_for_resolve.GenerateMorphoParamsFileAsync(xmlOutputFile), null);
            }
        }

        /// <summary>
        /// Return full height of Humanoid (i.e. topHead parameter)
        /// </summary>
        public double TotalHeight {
            get {
                return internalParams.topHead;
            }
        }

        /// <summary>
        /// Write-only; TotalMass reports whatever was last set here.
        /// </summary>
        public double InternalMass {
            set {
                internalMass = value;
            }
        }

        /// <summary>
        /// Return full mass of Humanoid (i.e. mass parameters)
        /// </summary>
        public double TotalMass {
            get {
                return internalMass;
            }
        }

        public static double GetPositiveValue(double value) {
            // Zero and positive values pass unchanged, and NaN also passes because every
            // comparison with NaN is false.
            if (value < 0) {
                UnityEngine.Debug.LogWarning("Morphological param cannot be negative. Using 0 instead.");
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Update all internal params from current parameters values. Unity update version.
        /// </summary>
        public async void UpdateParams() {            
            await UpdateParamsAsync();
        }

        /// <summary>
        /// Update all internal params from current parameters values. Unity async version.
        /// </summary>
        /// <returns>Task to await</returns>
        public async Task UpdateParamsAsync() {
            // Unlike generation there is no local fallback, so without a connected client
            // component parameter edits are not pushed anywhere.
            if (HasComponent()) {
                await m_component.UpdateParamsAsync();
            }
        }
    }
}
