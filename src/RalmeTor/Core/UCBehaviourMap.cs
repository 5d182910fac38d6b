/*
 * Static lookup tables tying three families of types together: the component types from
 * RalmeTor.Core.Component, the client types from xde.client.core, and the Xde behaviour types.
 * UC2BMap maps component types to behaviours, CC2BMap maps client types to behaviours, and
 * CC2UCMap maps client types to component types, so a client object can be matched to both its
 * component and its behaviour. Each public property returns its static core dictionary after
 * adding a morphological-parameters entry when the optional human assemblies can be loaded by
 * name.
 */
using System;
using System.Collections.Generic;

using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using static RalmeTor.Core.UCBehaviourMap;

using xde.client.core;

using UCMappedJointMonitor = RalmeTor.Core.Component.UCMappedJointMonitor;
using UCUnitJointMonitor = RalmeTor.Core.Component.UCUnitJointMonitor;

namespace RalmeTor.Core
{
    /// <summary>
    /// The tables are static and shared by every caller, and the property getters write into them,
    /// so any change made through a returned map is seen by all later callers.
    /// </summary>
    internal class UCBehaviourMap
    {
        /// <summary>
        /// Table followint the behaviour-unity type correspondence for XdeBehaviour
        /// </summary>
        static Dictionary<Type, Type> UC2BMapCore = new Dictionary<Type, Type>
        {
            {typeof(Component.UCRigidBody), typeof(XdeRigidBody)},
            {typeof(Component.UCMeshCollider), typeof(XdeMeshCollider)},
            
            {typeof(Component.UCFreeJoint), typeof(XdeFreeJoint)},
            {typeof(Component.UCFixedJoint), typeof(XdeFixedJoint)},
            {typeof(Component.UCHingeJoint), typeof(XdeHingeJoint)},
            {typeof(Component.UCPrismaticJoint), typeof(XdePrismaticJoint)},
            {typeof(Component.UCWeldableJoint), typeof(XdeWeldableJoint)},
            {typeof(Component.UCRigidBodyVelocityMonitor), typeof(XdeRigidBodyVelocityMonitor)},
            
            {typeof(Component.UCScene), typeof(XdeScene)},
            
            {typeof(Component.UCVelocityBasedManipulator), typeof(XdeVelocityBasedManipulator)},
            {typeof(Component.UCPositionBasedManipulator), typeof(XdePositionBasedManipulator)},

            {typeof(Component.UCCartesianPDCoupling), typeof(XdeCartesianPDcoupling)},
            {typeof(Component.UCInternalPDCoupling), typeof(XdeInternalPDcoupling)},

            {typeof(Component.UCMappedJoint), typeof(XdeMappedJoint)},
            {typeof(Component.UCMappedJointMonitor), typeof(XdeMappedJointMonitor)},

            {typeof(Component.UCSerialHinge2), typeof(XdeSerialHinge2)},
            {typeof(Component.UCSerialHinge3), typeof(XdeSerialHinge3)},		
            {typeof(Component.UCBallJoint), typeof(XdeBallJoint)},		
            {typeof(Component.UCUnitJointMonitor), typeof(XdeUnitJointMonitor)},		
            {typeof(Component.UCUnitJointPDController), typeof(XdeUnitJointPDController)},		
            
        };

        /// <summary>
        /// Table followint the behaviour-unity type correspondence for XdeBehaviour
        /// </summary>
        public static Dictionary<Type, Type> UC2BMap
        {
            // Evaluated on every access, so the reflection lookups below run each time.
            get
            {
                // map is the same instance as UC2BMapCore, not a copy, so the added entry stays in
                // the core table after this getter returns.
                Dictionary<Type, Type> map = UC2BMapCore;
                // Type.GetType with an assembly-qualified name returns null when the
                // xsm_human_unity assembly or the type cannot be found; in that case the table is
                // returned as declared.
                if (Type.GetType("RalmeTor.Core.Component.UCMorphologicalParameters, xsm_human_unity") != null)
                {
                    // The indexer assigns rather than adds, so repeated calls overwrite the same
                    // key instead of throwing on a duplicate.
                    map[Type.GetType("RalmeTor.Core.Component.UCMorphologicalParameters, xsm_human_unity")] =
                    Type.GetType("XdeMorphologicalParameters, xsm_human_unity");
                }
                return map;
            }
        }


        /// <summary>
        /// Table followint the client-behaviour type correspondence for XdeBehaviour
        /// </summary>
        static Dictionary<Type, Type> CC2BMapCore= new Dictionary<Type, Type>
        {
            {typeof(RigidBody), typeof(XdeRigidBody)},
            {typeof(Collider), typeof(XdeMeshCollider)},
            {typeof(FreeJoint), typeof(XdeFreeJoint)},
            {typeof(FixedJoint), typeof(XdeFixedJoint)},
            {typeof(HingeJoint), typeof(XdeHingeJoint)},
            {typeof(PrismaticJoint), typeof(XdePrismaticJoint)},
            
            {typeof(WeldableJoint), typeof(XdeWeldableJoint)},
            {typeof(RigidBodyVelocityMonitor), typeof(XdeRigidBodyVelocityMonitor)},
            {typeof(Scene), typeof(XdeScene)},

            {typeof(VelocityBasedManipulator), typeof(XdeVelocityBasedManipulator)},
            {typeof(PositionBasedManipulator), typeof(XdePositionBasedManipulator)},
            {typeof(CartesianPDCoupling), typeof(XdeCartesianPDcoupling)},
            {typeof(InternalPDCoupling), typeof(XdeInternalPDcoupling)},
            {typeof(SerialHinge2), typeof(XdeSerialHinge2)},
            {typeof(SerialHinge3), typeof(XdeSerialHinge3)},
            {typeof(BallJoint), typeof(XdeBallJoint)},
            {typeof(MappedJoint), typeof(XdeMappedJoint)},
            {typeof(MappedJointMonitor), typeof(XdeMappedJointMonitor)},
            {typeof(UnitJointMonitor), typeof(XdeUnitJointMonitor)},
            {typeof(UnitJointController), typeof(XdeUnitJointPDController)},
        };

        /// <summary>
        /// Table followint the client-behaviour type correspondence for XdeBehaviour
        /// </summary>
        public static Dictionary<Type, Type> CC2BMap
        {
            get
            {
                // Same pattern as UC2BMap: the shared CC2BMapCore instance is extended in place.
                Dictionary<Type, Type> map = CC2BMapCore;
                // Only the key's assembly, xsm_human_sdk_cs, is tested here; the value is looked
                // up separately in xsm_human_unity.
                if (Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs") != null)
                {
                    map[Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs")] =
                    Type.GetType("XdeMorphologicalParameters, xsm_human_unity");
                }
                // Names need not match on both sides: Collider maps to XdeMeshCollider and
                // UnitJointController to XdeUnitJointPDController.
                return map;
            }
        }

        /// <summary>
        /// Table followint the client-behaviour type correspondence for XdeBehaviour
        /// </summary>
        static Dictionary<Type, Type> CC2UCMapCore = new Dictionary<Type, Type>
        {
            {typeof(RigidBody), typeof(RalmeTor.Core.Component.UCRigidBody)},
            {typeof(Collider), typeof(RalmeTor.Core.Component.UCMeshCollider)},
            {typeof(FreeJoint), typeof(RalmeTor.Core.Component.UCFreeJoint)},
            {typeof(FixedJoint), typeof(RalmeTor.Core.Component.UCFixedJoint)},
            {typeof(HingeJoint), typeof(RalmeTor.Core.Component.UCHingeJoint)},
            {typeof(PrismaticJoint), typeof(RalmeTor.Core.Component.UCPrismaticJoint)},
            
            {typeof(WeldableJoint), typeof(RalmeTor.Core.Component.UCWeldableJoint)},
            {typeof(RigidBodyVelocityMonitor), typeof(RalmeTor.Core.Component.UCRigidBodyVelocityMonitor)},
            {typeof(Scene), typeof(RalmeTor.Core.Component.UCScene)},

            {typeof(VelocityBasedManipulator), typeof(RalmeTor.Core.Component.UCVelocityBasedManipulator)},
            {typeof(PositionBasedManipulator), typeof(RalmeTor.Core.Component.UCPositionBasedManipulator)},
            {typeof(CartesianPDCoupling), typeof(RalmeTor.Core.Component.UCCartesianPDCoupling)},
            {typeof(InternalPDCoupling), typeof(RalmeTor.Core.Component.UCInternalPDCoupling)},
            {typeof(SerialHinge2), typeof(RalmeTor.Core.Component.UCSerialHinge2)},
            {typeof(SerialHinge3), typeof(RalmeTor.Core.Component.UCSerialHinge3)},
            {typeof(BallJoint), typeof(RalmeTor.Core.Component.UCBallJoint)},
            {typeof(MappedJoint), typeof(RalmeTor.Core.Component.UCMappedJoint)},
            {typeof(MappedJointMonitor), typeof(RalmeTor.Core.Component.UCMappedJointMonitor)},
            {typeof(UnitJointMonitor), typeof(RalmeTor.Core.Component.UCUnitJointMonitor)},
            {typeof(UnitJointController), typeof(RalmeTor.Core.Component.UCUnitJointPDController)},
        };

        /// <summary>
        /// Table followint the client-behaviour type correspondence for XdeBehaviour
        /// </summary>
        public static Dictionary<Type, Type> CC2UCMap
        {
            get
            {
                // Extends CC2UCMapCore in place, like the other two getters.
                Dictionary<Type, Type> map = CC2UCMapCore;
                if (Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs") != null)
                {
                    // The client type is keyed to the component type, mirroring the CC2BMap entry
                    // for the same key.
                    map[Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs")] =
                        Type.GetType("RalmeTor.Core.Component.UCMorphologicalParameters, xsm_human_unity");
                }
                // Chaining this map with UC2BMap gives the same behaviour as CC2BMap for every
                // declared entry, for example HingeJoint → UCHingeJoint → XdeHingeJoint.
                return map;
            }
        }
    }

}
