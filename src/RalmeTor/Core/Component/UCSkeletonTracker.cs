/*
 * Links a skeleton-tracking behaviour to its tracker client component. Create subscribes to
 * simulation start and end events, and Destroy unsubscribes; both events are forwarded to the
 * behaviour. Configure sets the initial bone mapping, colocation offsets, filter taus, saturation,
 * reset-on-detach and untracked-bone gains as properties of m_icc. The public Update methods later
 * resend the same data from the current behaviour values through asynchronous calls. Attach,
 * Detach, SetDevice and the calibration methods work only while m_icc exists. Write sends the base
 * frame each time it is permitted.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core.Component
{
    internal class UCSkeletonTracker : UnityComponent<xde.client.core.SkeletonTracker, XdeSkeletonTracker>
    {
        /// <summary>
        /// Calling this more than once adds duplicate subscriptions. UnregisterEvents removes one
        /// of each per call.
        /// </summary>
        public void RegisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted += new XsmSceneManager.SimulationStartedHandler(OnSimulationStarted);
                m_manager.SimulationEnded += new XsmSceneManager.SimulationEndedHandler(OnSimulationEnded);
            }
        }

        public void UnregisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted -= new XsmSceneManager.SimulationStartedHandler(OnSimulationStarted);
                m_manager.SimulationEnded -= new XsmSceneManager.SimulationEndedHandler(OnSimulationEnded);
            }
        }

        public Task OnSimulationStarted()
        {
            m_behaviour.OnSimulationStarted();
            return Task.FromResult(0);
        }

        public Task OnSimulationEnded()
        {
            m_behaviour.OnSimulationEnded();
            return Task.FromResult(0);
        }

        public override void Create()
        {
            // Events are subscribed before the base creation step runs.
            RegisterEvents();
            base.Create();
        }

        public override void Configure()
        {

            // The Init helpers clear and refill m_icc's lists, so a repeated Configure replaces
            // earlier entries instead of appending to them.
            InitBoneMapping();
            InitColocation();

            m_icc.p_use_taus = m_behaviour.useTaus;
            m_icc.p_trans_tau = m_behaviour.transTau;
            m_icc.p_rot_tau = m_behaviour.rotTau;

            m_icc.p_use_saturation = m_behaviour.useSaturation;

            m_icc.p_trans_saturation = m_behaviour.transSaturation;
            m_icc.p_rot_saturation = m_behaviour.rotSaturation;

            m_icc.p_reset_on_detach = m_behaviour.resetOnDetach;

            InitUntrackedBoneGains();
        }

        public override void Destroy()
        {
            UnregisterEvents();
            base.Destroy();
        }

        /// <summary>
        /// The bone mapping is resent first, even when the attach is then refused. The result is
        /// false without calling attach if there is no client component, no target skeleton, or the
        /// simulation is not ACTIVE. Otherwise it is the remote call's result.
        /// </summary>
        public async Task<bool> Attach()
        {
            await UpdateBoneMapping();
            bool ret = m_icc != null && m_behaviour.targetSkeleton != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ret)
            {
                // The skeleton id is cast to int for the remote call.
                ret = await m_icc.call_attachAsync((int)m_behaviour.targetSkeleton.Skeleton.getId());
            }
            return ret;
        }

        /// <summary>
        /// Returns false when there is no client component; otherwise it returns whatever the
        /// remote detach reports.
        /// </summary>
        public async Task<bool> Detach()
        {
            bool ret = m_icc != null;
            if (ret)
            {
                ret = await m_icc.call_detachAsync();
            }
            return ret;
        }

        public async Task<bool> SetDevice()
        {
            // The device must exist and be active and enabled in the hierarchy; otherwise false is
            // returned without a remote call.
            bool ret = m_icc != null && m_behaviour.device != null && m_behaviour.device.isActiveAndEnabled;
            if (ret)
            {
                ret = await m_icc.call_setDeviceAsync(m_behaviour.device.DeviceId);
            }
            return ret;
        }

        public override void Write()
        {
            // Nothing is sent when CheckPermission fails. Without a baseFrame transform, the
            // identity displacement is sent, so the base frame is then the world origin.
            if (m_icc != null && m_behaviour.CheckPermission())
            {
                if (m_behaviour.baseFrame != null)
                {
                    m_icc.write_base_frame(xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame));
                }
                else
                {
                    m_icc.write_base_frame(xde.unity.math.Displacementd.identity);
                }
            }
        }


        /// <summary>
        /// Only entries with enable set are copied. Example: three entries with the second disabled
        /// give two pairs, for the first and third indices.
        /// </summary>
        private void InitBoneMapping()
        {
            m_icc.p_bone_mapping.data.Clear();
            for(int i=0;i<m_behaviour.boneMapping.Count;i++)
            {
                if(m_behaviour.boneMapping[i].enable)
                {
                    xde_types.pair_int_string bone_mapping = xde_types.xde_pair_int_string.default_value();
                    bone_mapping.first = m_behaviour.boneMapping[i].index;
                    bone_mapping.second = m_behaviour.boneMapping[i].name;
                    m_icc.p_bone_mapping.data.Add(bone_mapping);
                }
            }
        }

        /// <summary>
        /// Builds a new vector instead of touching p_bone_mapping, so the configured property stays
        /// as it was. The same enable filter as InitBoneMapping applies.
        /// </summary>
        private async Task UpdateBoneMapping()
        {
            if (m_icc != null)
            {
                xde_types.vector_pair_int_string bone_mapping_vector = xde_types.xde_vector_pair_int_string.default_value();
                bone_mapping_vector.data = new XSMList<xde_types.pair_int_string>();
                // Capacity is reserved for all entries, as an upper bound, even though disabled
                // ones are skipped.
                bone_mapping_vector.data.Capacity = m_behaviour.boneMapping.Count;
                for (int i = 0; i < m_behaviour.boneMapping.Count; i++)
                {
                    if (m_behaviour.boneMapping[i].enable)
                    {
                        xde_types.pair_int_string bone_mapping = xde_types.xde_pair_int_string.default_value();
                        bone_mapping.first = m_behaviour.boneMapping[i].index;
                        bone_mapping.second = m_behaviour.boneMapping[i].name;
                        bone_mapping_vector.data.Add(bone_mapping);
                    }
                }
                await m_icc.call_setBoneMappingAsync(bone_mapping_vector);
            }
        }

        /// <summary>
        /// Unlike bone mapping, every custom gain is copied, because there is no enable flag to
        /// filter on.
        /// </summary>
        private void InitUntrackedBoneGains()
        {
            m_icc.p_use_predefined_untracked_bone_gains = m_behaviour.usePredefinedUntrackedBoneGains;
            m_icc.p_default_untracked_bone_gain = m_behaviour.defaultUntrackedBoneGain;
            m_icc.p_custom_untracked_bone_gains.data.Clear();
            for (int i=0;i<m_behaviour.customUntrackedBoneGains.Count;i++)
            {
                xde_types.pair_string_double custom_gain = xde_types.xde_pair_string_double.default_value();
                custom_gain.first = m_behaviour.customUntrackedBoneGains[i].name;
                custom_gain.second = m_behaviour.customUntrackedBoneGains[i].gain;
                m_icc.p_custom_untracked_bone_gains.data.Add(custom_gain);
            }
        }
        /// <summary>
        /// Sends the predefined-gain flag, the default gain and all custom gains together in one
        /// call, so the remote side receives a complete set.
        /// </summary>
        public async Task UpdateUntrackedBoneGains()
        {
            if (m_icc != null)
            {
                xde_types.vector_pair_string_double custom_gains_vector = xde_types.xde_vector_pair_string_double.default_value();
                custom_gains_vector.data = new XSMList<xde_types.pair_string_double>();
                custom_gains_vector.data.Capacity = m_behaviour.customUntrackedBoneGains.Count;
                for (int i = 0; i < m_behaviour.customUntrackedBoneGains.Count; i++)
                {
                    xde_types.pair_string_double custom_gain = xde_types.xde_pair_string_double.default_value();
                    custom_gain.first = m_behaviour.customUntrackedBoneGains[i].name;
                    custom_gain.second = m_behaviour.customUntrackedBoneGains[i].gain;
                    custom_gains_vector.data.Add(custom_gain);
                }
                await m_icc.call_setUntrackedBoneGainsAsync(m_behaviour.usePredefinedUntrackedBoneGains,m_behaviour.defaultUntrackedBoneGain, custom_gains_vector);
            }
        }

        /// <summary>
        /// Each offset goes through CastAndNormalize before it reaches m_icc, and custom offsets
        /// are keyed by bone index.
        /// </summary>
        private void InitColocation()
        {
            m_icc.p_use_colocation = m_behaviour.useColocation;
            m_icc.p_default_target_offset = xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.targetOffset);
            m_icc.p_custom_target_offsets.data.Clear();
            for (int i=0;i<m_behaviour.customTargetOffsets.Count;i++)
            {
                xde_types.pair_int_Displacementd offset = new xde_types.pair_int_Displacementd();
                offset.first = m_behaviour.customTargetOffsets[i].index;
                offset.second = xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.customTargetOffsets[i].disp);
                m_icc.p_custom_target_offsets.data.Add(offset);
            }
        }

        /// <summary>
        /// Rebuilds the offsets from current behaviour values and sends them with the colocation
        /// flag and the default offset in one call.
        /// </summary>
        public async Task UpdateColocation()
        {
            if (m_icc != null)
            {
                xde_types.vector_pair_int_Displacementd offsets = new xde_types.vector_pair_int_Displacementd();
                offsets.data = new XSMList<xde_types.pair_int_Displacementd>();
                offsets.data.Capacity = m_behaviour.customTargetOffsets.Count;
                for (int i = 0; i < m_behaviour.customTargetOffsets.Count; i++)
                {
                    xde_types.pair_int_Displacementd offset = new xde_types.pair_int_Displacementd();
                    offset.first = m_behaviour.customTargetOffsets[i].index;
                    offset.second = xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.customTargetOffsets[i].disp);
                    offsets.data.Add(offset);
                }
                await m_icc.call_setColocationAsync(m_behaviour.useColocation, xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.targetOffset), offsets);
            }
        }

        /// <summary>
        /// Sends the flag and both taus together; nothing happens without a client component.
        /// </summary>
        public async Task UpdateTaus()
        {
            if (m_icc != null)
            {
                await m_icc.call_setTausAsync(m_behaviour.useTaus, m_behaviour.transTau, m_behaviour.rotTau);
            }
        }

        public async Task UpdateSaturation()
        {
            if (m_icc != null)
            {
                await m_icc.call_setSaturationAsync(m_behaviour.useSaturation, m_behaviour.transSaturation, m_behaviour.rotSaturation);
            }
        }

        /// <summary>
        /// The calibration frame priority is calibBaseFrame, then baseFrame, then identity when
        /// neither is set.
        /// </summary>
        public async Task CalibrateRotationOffsets()
        {
            if (m_icc != null)
            {
                xde.unity.math.Displacementd base_frame = xde.unity.math.Displacementd.identity;

                if (m_behaviour.calibBaseFrame != null)
                {
                    base_frame = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.calibBaseFrame);
                }
                else if (m_behaviour.baseFrame != null)
                {
                    base_frame = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame);
                }

                await m_icc.call_calibrateRotationOffsetsAsync(base_frame);
            }
        }

        public async Task ClearRotationOffsets()
        {
            if (m_icc != null)
            {
                await m_icc.call_clearRotationOffsetsAsync();
            }
        }

        /// <summary>
        /// False means either that no client component exists or that the remote side reports not
        /// attached.
        /// </summary>
        public async Task<bool> IsAttached()
        {
            bool ret = m_icc != null;
            if (ret)
            {
                ret = await m_icc.call_isAttachedAsync();
            }
            return ret;
        }

    }

}
