/*
 * Abstract joint base class. It declares asynchronous setters for position, velocity, damping, dry
 * friction, limits and weld state, and subclasses do their work. Each setter is paired with an
 * async void wrapper that starts the task without returning it. Callers of the wrappers therefore
 * cannot wait for completion or catch exceptions from the task.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core {
    [AddComponentMenu("")]
    public abstract class XdeUnitJoint : XdeJoint {
        protected const string deprecatedDryFrictionMsg = "Use XdeJointDryFrictionControl::SetFrictionLimit if you want to keep the legacy behaviour, or use SetDryFriction[Async] if you want to change the dryFriction of this joint.";

        /// <summary>
        /// HideInInspector only hides these two fields from the Inspector; as public fields they
        /// are still serialized.
        /// </summary>
        [HideInInspector]
        public bool  useDryFriction;
        [HideInInspector]
        public float dryFriction;
        
        
        public abstract float Scale { get; }
        public abstract bool Welded { get; }

        public abstract Task            WeldAsync(bool value);
        public abstract Task            SetPositionAsync(double value);
        public abstract Task            SetVelocityAsync(double value);
        public abstract Task<bool>      SetUseDampingAsync(bool enabled);
        public abstract Task            SetDampingAsync(double value);
        public abstract Task            SetDryFrictionAsync(double value);
        /// <summary>
        /// Marked obsolete as an error, so any call to it fails to compile, and the message points
        /// to SetDryFrictionAsync instead.
        /// </summary>
        [System.Obsolete(deprecatedDryFrictionMsg, true)]
        public abstract Task            SetDryFrictionLimitAsync(double value);
        public abstract Task<bool>      SetUseMinAsync(bool     value);
        public abstract Task<bool>      SetMinValueAsync(float  value);
        public abstract Task<bool>      SetUseMaxAsync(bool     value);
        public abstract Task<bool>      SetMaxValueAsync(float  value);

        public async void Weld(bool value) {
            await WeldAsync(value);
        }

        public async void SetPosition(double value) {
            await SetPositionAsync(value);
        }

        public async void SetVelocity(double value) {
            await SetVelocityAsync(value);
        }

        public async void SetUseDamping(bool enabled) {
            await SetUseDampingAsync(enabled);
        }

        public async void SetDamping(double value) {
            await SetDampingAsync(value);
        }

        public async void SetDryFriction(double value) {
            await SetDryFrictionAsync(value);
        }

        /// <summary>
        /// Also an obsolete error. Its body only awaits a completed task and does not call
        /// SetDryFrictionLimitAsync.
        /// </summary>
        [System.Obsolete(deprecatedDryFrictionMsg, true)]
        public async void SetDryFrictionLimit(double value) {
            await Task.FromResult(0);  
        }

        public async void SetUseMin(bool value) {
            await SetUseMinAsync(value);
        }

        public async void SetMinValue(float value) {
            await SetMinValueAsync(value);
        }

        public async void SetUseMax(bool value) {
            await SetUseMaxAsync(value);
        }

        public async void SetMaxValue(float value) {
            await SetMaxValueAsync(value);
        }
    }
}
