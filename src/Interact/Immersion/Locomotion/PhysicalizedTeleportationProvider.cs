/*
 * A teleportation provider whose moves run inside a PhysicalizedLocomotion session, so simulated
 * bodies are carried to the destination. The base Update is replaced with an empty one, and each
 * accepted request goes to an async handler while m_isTeleporting refuses new ones. The handler
 * prepares locomotion, waits delayTime, starts the session, queues the up, forward and position
 * transformations the request asks for, ends locomotion and stops the session.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace Interact.Immersion.Locomotion
{
    public class PhysicalizedTeleportationProvider : TeleportationProvider
    {
        [SerializeField]
        private PhysicalizedLocomotion m_physicalizedLocomotion;

        private float m_baseMaxHeight;

        private bool m_isTeleporting;

        /// <summary>
        /// With the base per-frame handling gone, requests are carried out only through the async
        /// path started in QueueTeleportRequest.
        /// </summary>
        protected override void Update()
        {
            // this neutralizes the method
        }

        public override bool QueueTeleportRequest(TeleportRequest p_teleportRequest)
        {
            // The base call comes before the m_isTeleporting check, so during a teleport the base
            // still receives the request, but this returns false and starts nothing.
            if (!base.QueueTeleportRequest(p_teleportRequest))
            {
                return false;
            }

            if (m_isTeleporting)
            {
                return false;
            }

            ProcessTeleportRequestAsync(p_teleportRequest);
            return true;
        }

        /// <summary>
        /// async void fire-and-forget; the finally clears the flag even if the handler throws.
        /// </summary>
        private async void ProcessTeleportRequestAsync(TeleportRequest p_teleportRequest)
        {
            try
            {
                m_isTeleporting = true;

                await ProcessTeleportRequest(p_teleportRequest);
            }
            finally
            {
                m_isTeleporting = false;
            }
        }
        
        private async Task<bool> ProcessTeleportRequest(TeleportRequest p_teleportRequest)
        {
            if (locomotionState == LocomotionState.Idle && !TryPrepareLocomotion())
            {
                Debug.LogError("Failed TryPrepareLocomotion");
                return false;
            }

            // The wait is always awaited; a zero delayTime finishes at once.
            await Task.Delay(TimeSpan.FromSeconds(delayTime));

            if (!await m_physicalizedLocomotion.StartSession())
            {
                return false;
            }

            if (locomotionState == LocomotionState.Preparing && !TryStartLocomotionImmediately())
            {
                Debug.LogError("Failed TryStartLocomotionImmediately");
                await m_physicalizedLocomotion.StopSession();
                return false;
            }

            // The locomotion system has been prepared so queue the transformations to the locomotion origin (the XR rig)
            if (locomotionState == LocomotionState.Moving)
            {
                // Orientation transformations are queued before the position one.
                switch (p_teleportRequest.matchOrientation)
                {
                    case MatchOrientation.WorldSpaceUp:
                    {
                        upTransformation.targetUp = Vector3.up;
                        TryQueueTransformation(upTransformation);
                    }
                        break;
                    case MatchOrientation.TargetUp:
                    {
                        // Orientation, like the position below, comes from the passed request.
                        upTransformation.targetUp = p_teleportRequest.destinationRotation * Vector3.up;
                        TryQueueTransformation(upTransformation);
                    }
                        break;
                    case MatchOrientation.TargetUpAndForward:
                    {
                        upTransformation.targetUp = p_teleportRequest.destinationRotation * Vector3.up;
                        TryQueueTransformation(upTransformation);

                        // For example a destination rotation of 90 degrees about up gives a
                        // forward of (1, 0, 0).
                        forwardTransformation.targetDirection = p_teleportRequest.destinationRotation * Vector3.forward;
                        TryQueueTransformation(forwardTransformation);
                    }
                        break;
                    case MatchOrientation.None:
                    default:
                        break;
                }

                // Position is queued in every case, None included.
                positionTransformation.targetPosition = p_teleportRequest.destinationPosition;
                TryQueueTransformation(positionTransformation);
            }

            TryEndLocomotion();

            return await m_physicalizedLocomotion.StopSession();
        }
    }
}
