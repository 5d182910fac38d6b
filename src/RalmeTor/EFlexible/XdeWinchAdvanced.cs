using UnityEngine;
using System;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Component;
using RalmeTor.Core.Monitoring;
using XdeRendering;
using Zenject;
using xde.unity.math;
using xde_types.core;
using xde_types.eflexible;
using RalmeTor.EFlexible.Component;

namespace RalmeTor.EFlexible {
    
    [AddComponentMenu("XDE/EFlexible/Xde WinchAdvanced")]
    public class XdeWinchAdvanced : XdeBehaviour, IXdeStateSaver, IXdeStateLoader {

        [Inject] UCWinchAdvanced m_component;
        
        public override IUnityComponent UnityComponent {
            get {
                return m_component;
            }
        }

        [Inject] protected XsmSceneManager m_manager;

        /// <summary>
        /// defines positive direction of angle
        /// </summary>
        public enum BeamDirection 
        {
            Normal,    /// <summary> Normal is with winch attached to beam start node, reverse is the opposed </summary>
            Reverse
        };

        /// <summary>
        /// the winch's operating mode
        /// </summary>
        public enum WinchMode 
        {
            Stopped, 
            Coiling,
            UnCoiling
        };

        public XdeRigidBody parentBody;
        public XdeRigidBody drum;
        public XdeHingeJoint hinge;

        public XdeCircularBeam beam;

        public XdeUnitJointMonitor drumMonitor;

        [Tooltip("Normal is with winch attached to beam start node, reverse is the opposed")]
        public BeamDirection direction = BeamDirection.Normal;

        public Transform beamPearlRoot;

        public XdeRigidBody beamStart;

        XdeFlexibleRenderer fr;

        /// <summary>
        /// all nodes over this angle are welded. Current configuration only
        /// </summary>
        [ReadOnly]
        public int weldIndex = -1;

        /// <summary>
        /// A beam node going over this angle will be welded to the drum
        /// </summary>
        [Tooltip("A beam node going over this angle will be welded to the drum")]
        public float weldAngle = 90f;

        /// <summary>
        /// Angle under which a beam node is unwelded from the drum, it should be < to weldAngle
        /// </summary>
        [Tooltip("Angle under which a beam node is unwelded from the drum, it should be < to weldAngle")]
        public float unweldAngle = 45f;

        /// <summary>
        /// all beam nodes beneath this one will start welded, must be zero if all cable is uncoiled
        /// </summary>
        [Tooltip("all beam nodes beneath this one will start welded, must be zero if all cable is uncoiled")]
        public int firstWeldedNode = 0;

        /// <summary>
        /// custom vector defining the angular origin for weldAngle and unweldAngple
        /// </summary>
        [ReadOnly]
        [Tooltip("custom direction of angle origin, should be 0 unless used in custom saved states")]
        public Vector3 customZeroDirection = Vector3.zero;

        /// <summary>
        /// the mass of the central drum
        /// </summary>
        public float drumMass = 50f;
        
        /// <summary>
        /// mass of wheel (each)
        /// </summary>
        public float wheelMass = 1f;

        /// <summary>
        /// control livening the drum, will be used as a break if the winch is
        /// wheel driven.
        /// </summary>
        public XdeJointDryFrictionControl drumControl;
        /// <summary>
        /// control liviening the wheels, will be used as a break if the winch is 
        /// drum driven
        /// </summary>
        public XdeJointDryFrictionControl wheelControl;

        /// <summary>
        /// desired Linear speed of the cable in m/s
        /// </summary>
        [ReadOnly]
        [Tooltip("desired Linear speed of the cable in m/s")]
        public float currentCoilSpeed;

        /// <summary>
        /// current dilation of wheels
        /// </summary>
        [ReadOnly]
        public float wheelDilation;

        /// <summary>
        /// current distance of wheel from drum
        /// </summary>
        [ReadOnly]
        public float wheelDistance;

        /// <summary>
        /// the winch will try to exert this force when pulling the cable
        /// </summary>
        [Tooltip("the winch will try to exert this force when pulling the cable")]
        public float desiredMotorTension = 1000f;

        /// <summary>
        /// the winch will try to exert this tension between the drum and the wheels
        /// </summary>
        [Tooltip("the winch will try to exert this tension between the drum and the wheels")]
        public float desiredInternalTension = 100f;

        /// <summary>
        /// currenty operating mode in {stopped, coiling, uncoiling}
        /// </summary>
        [ReadOnly]
        public WinchMode current_mode;

        /// <summary>
        /// coil speed apply when up or down is activated
        /// </summary>
        public float coilSpeedIncrement = 0.5f;

        /// <summary>
        /// Radius of the drumn in meters, in local units. Read Only
        /// </summary>
        [ReadOnly]
        public float drumRadius = 1.0f;

        /// <summary>
        /// radius of the wheels in meters, in local units. Read only
        /// </summary>
        [ReadOnly]
        public float wheelRadius = 1.0f;

        /// <summary>
        /// point where the cable will exit the winch
        /// </summary>
        [Tooltip("point where the cable will exit the winch")]
        public Transform beamExit;

        /// <summary>
        /// ratio between sphere radius and segment length
        /// </summary>
        [Tooltip("ratio between sphere radius and segment length")]
        public float beamSphereRatio = 0.3f;

        /// <summary>
        /// group to apply to drum
        /// </summary>
        [Tooltip("group to apply to drum")]
        public XdeCollisionGroup drumGroup;

        /// <summary>
        /// group to apply to pearls welded to cable
        /// </summary>
        [Tooltip("group to apply to pearls welded to cable")]
        public XdeCollisionGroup pearlGroup;

        /// <summary>
        /// group to apply to motorized wheels
        /// </summary>
        [Tooltip("group to apply to motorized wheels")]
        public XdeCollisionGroup wheelGroup;

        /// <summary>
        /// material to apply to drum
        /// </summary>
        [Tooltip("material to apply to drum")]
        public XdeContactMaterial drumMaterial;

        /// <summary>
        /// material to apply to pearls welded to cable
        /// </summary>
        [Tooltip("material to apply to pearls welded to cable")]
        public XdeContactMaterial pearlMaterial;

        /// <summary>
        /// material to apply to motorized wheels
        /// </summary>
        [Tooltip("material to apply to motorized wheels")]
        public XdeContactMaterial wheelMaterial;

        /// <summary>
        /// wheels dilation ratio
        /// </summary>
        [Tooltip("wheels dilation ratio")]
        public float wheelDilationRatio;
        /// <summary>
        /// ratio between wheels size and segment length
        /// </summary>
        [Tooltip("ratio between wheels size and segment length")]
        public float wheelRadiusRatio = 0.75f;

        /// <summary>
        /// wheels distance ratio
        /// </summary>
        [Tooltip("wheels distance ratio")]
        public float wheelDistanceRatio = 1f;

        /// <summary>
        /// ratio between drum radius and segment length
        /// </summary>
        [Tooltip("ratio between drum radius and segment length")]
        public float drumRadiusRatio = 1.2f;

        /// <summary>
        /// ratio between side of the drum radius and drum radius
        /// </summary>
        [Tooltip("ratio between side of the drum radius and drum radius")]
        public float drumSideRadiusRatio = 1.4f;

        /// <summary>
        /// ratio between width of the drum and drum radius
        /// </summary>
        [Tooltip("ratio between width of the drum and drum radius")]
        public float drumWitdhRadiusRatio = 0.2f;

        public int hideBeamNodeOffset;

        public bool hideGeneratedElements;

        [Inject]
        void Register() 
        {
            // The behaviour registers only if it is enabled in the hierarchy. The renderer lookup
            // and the post-configuration hook still run either way.
            if (EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);

            if (beam!=null) {
                // fr stays null when there is no beam or the beam has no XdeFlexibleRenderer.
                // DisabledNodes then only stores weldIndex.
                fr = beam.GetComponent<XdeFlexibleRenderer>();
            }

            m_manager.OnPostConfiguration += PostConfigure;
        }

        /// <summary>
        /// initialise the winch once the model is read
        /// </summary>
        public System.Threading.Tasks.Task PostConfigure() {
            // if this is true, we're loading a sledding state file
            // and we can't apply the speed settings just now. they will
            // applied once the start method is called

            if (startingCoilSpeed != 0) {
                SetLinearSpeed(startingCoilSpeed);
            }

            // ApplyMode always runs here so that the friction limits match current_mode even when
            // no speed was restored.
            ApplyMode();
            return System.Threading.Tasks.Task.FromResult(0);
        }
        

        public void Reset() 
        {
            if (drum == null)
                drum = GetComponent<XdeRigidBody>();
            if (hinge == null)
                hinge = GetComponent<XdeHingeJoint>();
            if (beam == null)
                beam = GetComponent<XdeCircularBeam>();
        }

        public bool IsReverse { get { return direction == BeamDirection.Reverse; } }


        public int DisabledNodes 
        {
            set 
            {
                weldIndex = value;

                if (fr != null)
                {
                    // only works for normal beams !!
                    if (!IsReverse) 
                    {
                        // The hidden range is counted from the welded end of the beam. A normal
                        // beam hides from its start and a reverse beam hides from its end. With
                        // weldIndex = 0 and no offset, the count passed is -1.
                        fr.SetHiddenNodes(weldIndex - 1 + hideBeamNodeOffset, 0);
                    } else 
                    {
                        fr.SetHiddenNodes(0, weldIndex - 1 + hideBeamNodeOffset);
                    }
                }
            }
        }


        public float GetCoiledLength() {
            if (drumMonitor == null) {
                UnityEngine.Debug.LogError("Whinch : missing monitor");
                return 0.0f;
            }

            float angle = (float)drumMonitor.currentPosition;
            // The hinge position is read in degrees. Coiled length is the arc length r * angle in
            // radians. For example, 360 degrees on a 0.6 m drum gives about 3.77 m.
            return drumRadius * angle * Mathf.Deg2Rad;
        }


        /// <summary>
        /// called when the winch is winding, increases the speed
        /// </summary>
        public void Up() {
            currentCoilSpeed += coilSpeedIncrement;

            // A speed change can move the mode by at most one step per call. Uncoiling goes to
            // Stopped first, and only a later call moves it on to Coiling.
            if (currentCoilSpeed>=0)
            {
                if (current_mode==WinchMode.UnCoiling) 
                {
                    current_mode = WinchMode.Stopped;
                    ApplyMode();
                }
                else if (current_mode==WinchMode.Stopped) 
                {
                    current_mode = WinchMode.Coiling;
                    ApplyMode();
                }
            }

            ChangeSpeed();
        }

        /// <summary>
        /// called when the winch is unwinding, decreases the speed
        /// </summary>
        public void Down() {
            currentCoilSpeed -= coilSpeedIncrement;

            // This mirrors Up: Coiling passes through Stopped before reaching UnCoiling. At
            // exactly zero, Stopped moves on to UnCoiling.
            if (currentCoilSpeed<=0)
            {
                if (current_mode==WinchMode.Coiling) 
                {
                    current_mode = WinchMode.Stopped;
                    ApplyMode();
                }
                else if (current_mode==WinchMode.Stopped) 
                {
                    current_mode = WinchMode.UnCoiling;
                    ApplyMode();
                }
            }

            ChangeSpeed();
        }


        /// <summary>
        /// returns the desires winding speed
        /// </summary>
        /// <returns>speed for motorized wheels in degrees per seconds</returns>
        public float GetSpeed() {
            return currentCoilSpeed;
        }

        /// <summary>
        /// sets the desires speed of the winch
        /// </summary>
        /// <param name="newspeed">speed in degree per second</param>
        public void SetSpeed(float newspeed)
        {
            Debug.LogWarning("SetSpeed is obsolete, use SetLinearSpeed instead");
            SetLinearSpeed(newspeed);
        }

        public void SetLinearSpeed(float newspeed)
        {
            // set desired speed
            currentCoilSpeed = newspeed;

            WinchMode last_mode = current_mode;

            if (currentCoilSpeed == 0.0f)
            {
                current_mode = WinchMode.Stopped;
            } 
            else if (currentCoilSpeed > 0.0f)
            {
                current_mode = WinchMode.Coiling;
            }
            else
            {
                current_mode = WinchMode.UnCoiling;
            }
            
            // ApplyMode rewrites the friction limits and zeroes velocities, so it runs only when
            // the sign of the speed changes the mode.
            if ( last_mode != current_mode) ApplyMode();

            ChangeSpeed();
        }

        /// <summary>
        /// applies the current coil speed to the driving joint
        /// </summary>
        public void ChangeSpeed()
        {
            if (current_mode == WinchMode.Coiling)
            {
                // Coiling drives the drum. Linear speed v in m/s becomes angular speed in degrees
                // per second as Rad2Deg * v / drumRadius. For example, v = 0.5 with drumRadius =
                // 0.6 gives about 47.7 deg/s.
                float drumSpeed = Mathf.Rad2Deg * currentCoilSpeed / drumRadius;
                drumControl.WriteDesiredVelocity(drumSpeed);
                return;
            }

            if (current_mode == WinchMode.UnCoiling)
            {
                // Uncoiling drives the wheels instead. currentCoilSpeed is negative here, so the
                // wheel speed is negative too, matching the wheel hinge. For example, v = -0.5 with
                // wheelRadius = 0.375 gives about -76.4 deg/s.
                float wheelSpeed = Mathf.Rad2Deg * currentCoilSpeed / wheelRadius;
                wheelControl.WriteDesiredVelocity(wheelSpeed);
            }
        }
        

        /// <summary>
        /// ApplyMode is called when the winch changes mode (UnCoiling/Coiling)
        /// it will swith the values of wheels and drums tension if needed
        /// </summary>
#pragma warning disable 1998
        public async void ApplyMode() {
            // Whichever joint is not driving acts as a brake. Its friction limit is set from
            // desiredInternalTension, while the driving joint gets desiredMotorTension. Both
            // limits are torques, found as force divided by radius.
            XdeJoint drumJoint = drumControl.targetJoint;
            XdeJoint wheelJoint = wheelControl.targetJoint;

            float drumFriction=0, wheelFriction=0;

            if (current_mode == WinchMode.Stopped) 
            {
                // When stopped, both joints hold at zero velocity, each with half the motor
                // tension. For example, desiredMotorTension = 1000 with drumRadius = 0.6 gives a
                // drum limit of about 833.
                drumFriction = desiredMotorTension*0.5f/drumRadius;
                wheelFriction = desiredMotorTension*0.5f/wheelRadius;
                drumControl.WriteDesiredVelocity(0.0);
                wheelControl.WriteDesiredVelocity(0.0);
            }
            else if (current_mode == WinchMode.Coiling)
            {
                drumFriction = desiredMotorTension/drumRadius;
                wheelFriction = desiredInternalTension/wheelRadius;
                // Only the braking joint's velocity is reset here. The driving joint's velocity is
                // written afterwards by ChangeSpeed.
                wheelControl.WriteDesiredVelocity(0.0);
            } 
            else 
            {
                drumFriction = desiredInternalTension/drumRadius;
                wheelFriction = desiredMotorTension/wheelRadius;
                drumControl.WriteDesiredVelocity(0.0);
            }

            // The drum limit is awaited before the wheel limit. Because the method is async void,
            // callers such as Up, Down and SetLinearSpeed carry on to ChangeSpeed without waiting
            // for these limits to be applied.
            await drumControl.SetFrictionLimitAsync( (double)drumFriction);
            await wheelControl.SetFrictionLimitAsync((double)wheelFriction);
        }
#pragma warning restore 1998

        /// <summary>
        /// Generates the winch's C++ components
        /// </summary>
        public void CreateComponents() {
            if (beam == null) {
                Debug.LogError("can't generate without a beam");
                return;
            }

            // compute the distance between beam nodes
            Vector3 cable = beam.referenceStartPosition.position - beam.referenceEndPosition.position;
            // The segment size is the cable length divided by the number of intervals, NbNodes -
            // 1. For example, 10 m with 11 nodes gives 1 m. A beam with a single node divides by
            // zero.
            float segSize = cable.magnitude / (beam.NbNodes - 1);
            Debug.Log("segment size " + segSize);

            // remove previously generated element if any
            for (int i = 0; i < transform.childCount; ++i) {
                Transform t = transform.GetChild(i);
                if (t.name == "generated") {
                    UnityEngine.Object.DestroyImmediate(t.gameObject);
                    break;
                }
            }

            // create an empty container
            GameObject container = new GameObject("generated");
            container.transform.SetParent(transform);

            // compute some radii from the segment size
            drumRadius = segSize * drumRadiusRatio;
            wheelRadius = segSize * wheelRadiusRatio;
            wheelDilation = segSize * wheelDilationRatio;
            wheelDistance = segSize * wheelDistanceRatio;

            // compute approximated max radius ration for drum
            float bRadius = (float)beam.beamMaterial.radius;
            // The hinge limit is the number of turns needed to hold the whole cable, measured at
            // drum radius plus cable radius. For example, 10 m on a radius of 1.25 gives about
            // 1.27 turns.
            float maxTurn = cable.magnitude / (6.28312f * (drumRadius + bRadius));
            
            // create the central drum
            CreateDrum(container.transform, drumRadius, transform.position, maxTurn);
            
            // create all the spheres composing the beam
            CreateSpheres(container.transform, segSize*beamSphereRatio);
            
            // create rotating wheels
            CreateWheels(container.transform, wheelRadius, wheelDilation, wheelDistance, segSize * beamSphereRatio);
        }


        private void CreateDrum(Transform p, float radius, Vector3 hint, float maxTurn)
        {
            Vector3 origin = IsReverse ? beam.referenceEndPosition.position : beam.referenceStartPosition.position ;
            Vector3 beamDir = origin - beamExit.position;

            // This double cross product gives the direction perpendicular to the cable, in the
            // plane of the cable and the winch position. The drum centre is offset along it.
            Vector3 exitDir = Vector3.Cross(beamDir, hint - origin);
            exitDir = Vector3.Cross(exitDir.normalized, beamDir);
            Vector3 center = exitDir.normalized;

            // create the drum rigid body
            GameObject drumObj = new GameObject("winch drum");
            drumObj.transform.SetParent(p);
            // The drum centre sits one drum radius plus two cable radii from the cable origin, so
            // the cable clears the drum surface.
            drumObj.transform.position = origin + (radius + beam.beamMaterial.Radius*2.0f)*center;
            drumObj.transform.LookAt(origin);
            XdeRigidBody dbody = drumObj.AddComponent<XdeRigidBody>();
            dbody.weightEnabledOnStart = false;
            dbody.mass = drumMass;
            dbody.collisionGroups = new System.Collections.Generic.List<XdeCollisionGroup>() { drumGroup };
            dbody.contactMaterial = drumMaterial;
            XdeCapsule dcapsule = drumObj.AddComponent<XdeCapsule>();
            dcapsule.length = drumWitdhRadiusRatio*radius;
            dcapsule.radius = radius;
            dcapsule.direction = Vector3.right;

            // The side-disc scale is only a container for the Set values that follow. The
            // transform's own scale is overwritten.
            Vector3 drumSide = transform.localScale;
            drumSide.Set(
                drumSideRadiusRatio*2.0f*radius,
                0.1f*radius,
                drumSideRadiusRatio*2.0f*radius
            );

            GameObject ds1 = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            ds1.transform.SetParent(drumObj.transform, false);
            // The side discs sit at ±0.5 * (width ratio + 0.2) * radius. That puts them just past
            // the capsule's half-length of 0.5 * width ratio * radius.
            ds1.transform.localPosition = Vector3.left * 0.5f*(drumWitdhRadiusRatio+0.2f)*radius;
            ds1.transform.localRotation = Quaternion.AngleAxis(90.0f, Vector3.forward);
            ds1.transform.localScale = drumSide;
            ds1.AddComponent<XdeMeshCollider>();

            GameObject ds2 = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            ds2.transform.SetParent(drumObj.transform, false);
            ds2.transform.localPosition = Vector3.left * -0.5f*(drumWitdhRadiusRatio+0.2f)*radius;
            ds2.transform.localRotation = Quaternion.AngleAxis(90.0f, Vector3.forward);
            ds2.transform.localScale = drumSide;
            ds2.AddComponent<XdeMeshCollider>();

            if (hideGeneratedElements) 
            {
                // removes meshes
                UnityEngine.Object.DestroyImmediate(ds1.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(ds2.GetComponent<MeshRenderer>());
            }

            XdeHingeJoint djoint = drumObj.AddComponent<XdeHingeJoint>();
            djoint.axis = Vector3.left;
            djoint.parentBody = parentBody;
            djoint.useMin = true;
            // The drum turns only between zero and the full cable capacity. maxTurn is converted
            // from turns to degrees.
            djoint.minValue = 0.0f;
            djoint.useMax = true;
            djoint.maxValue = maxTurn*360.0f;

            XdeJointDryFrictionControl controllerJoint = drumObj.AddComponent<XdeJointDryFrictionControl>();
            // The starting limit equals the Stopped-mode value from ApplyMode, which is half the
            // motor tension divided by drumRadius.
            controllerJoint.controlFrictionLimit = desiredMotorTension/(2.0f*drumRadius);
            
            XdeUnitJointMonitor dmonitor = drumObj.AddComponent<XdeUnitJointMonitor>();

            drum = dbody;
            drumControl = controllerJoint;
            hinge = djoint;
            drumMonitor = dmonitor;
        }

        /// <summary>
        /// creates the spheres around the beam
        /// </summary>
        /// <param name="p">parent object</param>
        /// <param name="radius">sphere's radius</param>
        private void CreateSpheres(Transform p, float radius) 
        {
            if (beam == null) {
                UnityEngine.Debug.LogError("can't create sphere, beam not set");
                return ;
            }

            Transform spheresRoot = new GameObject("beam spheres").transform;
            spheresRoot.parent = p;
            spheresRoot.localPosition = Vector3.zero;
            spheresRoot.localRotation = Quaternion.identity;

            Displacement[] displ;
            if (beam.customStartConfiguration)
            {
                // A custom start configuration is used as stored. Otherwise the nodes are spread
                // along a straight line from the winch end.
                displ = beam.startConfiguration;
            } 
            else
            {
                Vector3 startPos = IsReverse ? beam.referenceEndPosition.position : beam.referenceStartPosition.position;
                Vector3 endPos = direction == BeamDirection.Normal ? beam.referenceEndPosition.position : beam.referenceStartPosition.position;
                displ = new Displacement[beam.NbNodes];
             
                Vector3 del = endPos - startPos;
                for (int i = 0; i < beam.NbNodes; ++i) {
                    // The divisor is NbNodes - 1, so the last node lands on endPos.
                    displ[i] = new Displacement( startPos + (((float)(i)) / (beam.NbNodes - 1)) * del );
                }
            }
            // Index 0 is skipped, so no sphere is created on the node at the winch end.
            for(int i=1;i<displ.Length;++i) {

                GameObject obj = new GameObject("sphere_"+i);
                obj.transform.parent = spheresRoot;
                obj.transform.position = displ[i].position;
                obj.transform.rotation = Quaternion.identity;
                
                XdeRigidBody rb = obj.AddComponent<XdeRigidBody>();
                obj.AddComponent<XdeFreeJoint>();

                // The spheres are massless and ignore weight, so they affect the cable only
                // through collision.
                rb.mass = 0;
                rb.weightEnabledOnStart = false;
                rb.collisionGroups = new System.Collections.Generic.List<XdeCollisionGroup>() {pearlGroup};
                rb.contactMaterial = pearlMaterial;

                XdeSphere sphere = obj.AddComponent<XdeSphere>();
                sphere.radius = radius;
            }

            beamPearlRoot = spheresRoot;
        }

        private void CreateWheels(Transform p, float radius, float dilation, float distance, float beamSphereRatio) 
        {
            GameObject wcor = new GameObject("beam motor wheel");
            GameObject wchild = new GameObject("beam motor wheel child");

            wcor.transform.SetParent(p, false);
            wcor.transform.SetParent(p, false);
            wcor.transform.position = beamExit.position;
            wcor.transform.localRotation = Quaternion.AngleAxis(90.0f, Vector3.left);
            // The scale is set before parenting, with worldPositionStays false, so the child keeps
            // a local scale of 2 * radius.
            wchild.transform.localScale = 2.0f * radius * Vector3.one;
            wchild.transform.SetParent(wcor.transform, false);

            // create the wheel
            XdeRigidBody b = wcor.AddComponent<XdeRigidBody>();
            b.weightEnabledOnStart = false;
            b.collisionGroups = new System.Collections.Generic.List<XdeCollisionGroup>() { wheelGroup };
            b.contactMaterial = wheelMaterial;
            b.mass = wheelMass;

            Vector3 wheelScale = new Vector3(2.0f*dilation, 2.0f*dilation, 2.0f*dilation);
            Vector3 o1 = new Vector3(0, -radius, 0);
            Vector3 o2 = new Vector3(0, radius, 0);

            // size of hull capsule arround wheel
            Vector3 cRad = new Vector3(1.9f*(distance-beamSphereRatio), 1.9f*(distance-beamSphereRatio), 1.9f*(distance-beamSphereRatio));

            // hull capasule 
            GameObject capsule = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            capsule.transform.SetParent(wcor.transform, false);
            capsule.transform.localScale = cRad;
            capsule.transform.localRotation = Quaternion.AngleAxis(90.0f, Vector3.forward);
            capsule.AddComponent<XdeMeshCollider>();

            // disks at end of drum iner cylidner
            GameObject sphere1 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere1.transform.SetParent(wcor.transform, false);
            sphere1.transform.localPosition = o1;
            sphere1.transform.localScale = wheelScale;

            GameObject sphere2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere2.transform.SetParent(wcor.transform, false);
            sphere2.transform.localPosition = o2;
            sphere2.transform.localScale = wheelScale;

            // child quad (actual collider inside drums)
            GameObject wheelColliderObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
            wheelColliderObject.transform.SetParent(wchild.transform, false);
            XdeMeshCollider wcollider = wheelColliderObject.AddComponent<XdeMeshCollider>();
            
            // child quad at 60 deg
            GameObject wheelColliderObject2 = GameObject.CreatePrimitive(PrimitiveType.Quad);
            wheelColliderObject2.transform.SetParent(wchild.transform, false);
            wheelColliderObject2.transform.localRotation = Quaternion.AngleAxis(60.0f, Vector3.right);
            XdeMeshCollider wcollider2 = wheelColliderObject2.AddComponent<XdeMeshCollider>();

            // disk 1 at child quad's end plus 60 deg
            GameObject sphere3 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere3.transform.SetParent(wcor.transform, false);
            sphere3.transform.localPosition = o1;
            sphere3.transform.localScale = wheelScale;
            // The extra discs are rotated around the wheel centre by ±60 degrees to line up with
            // the rotated quads.
            sphere3.transform.RotateAround(wchild.transform.position, Vector3.right, 60.0f);

            // disk 2 at child quad's end plus 60 deg
            GameObject sphere4 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere4.transform.SetParent(wcor.transform, false);
            sphere4.transform.localPosition = o2;
            sphere4.transform.localScale = wheelScale;
            sphere4.transform.RotateAround(wchild.transform.position, Vector3.right, 60.0f);

            // child quad at -60 deg
            GameObject wheelColliderObject3 = GameObject.CreatePrimitive(PrimitiveType.Quad);
            wheelColliderObject3.transform.SetParent(wchild.transform, false);
            wheelColliderObject3.transform.localRotation = Quaternion.AngleAxis(-60.0f, Vector3.right);
            XdeMeshCollider wcollider3 = wheelColliderObject3.AddComponent<XdeMeshCollider>();

            // disk 1 at child quad's end minus 60 deg
            GameObject sphere5 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere5.transform.SetParent(wcor.transform, false);
            sphere5.transform.localPosition = o1;
            sphere5.transform.localScale = wheelScale;
            sphere5.transform.RotateAround(wchild.transform.position, Vector3.right, -60.0f);

            // disk 2 at child quad's end minus 60 deg
            GameObject sphere6 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere6.transform.SetParent(wcor.transform, false);
            sphere6.transform.localPosition = o2;
            sphere6.transform.localScale = wheelScale;
            sphere6.transform.RotateAround(wchild.transform.position, Vector3.right, -60.0f);

            wcollider.dilation = dilation;
            wcollider2.dilation = dilation;
            wcollider3.dilation = dilation;

            if (hideGeneratedElements) 
            {
                // removes meshes
                UnityEngine.Object.DestroyImmediate(capsule.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(wheelColliderObject.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(wheelColliderObject2.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(wheelColliderObject3.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(wcollider.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(wcollider2.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(wcollider3.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(sphere1.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(sphere2.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(sphere3.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(sphere4.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(sphere5.GetComponent<MeshRenderer>());
                UnityEngine.Object.DestroyImmediate(sphere6.GetComponent<MeshRenderer>());
            }

            // beam attach point 
            Vector3 exitDir0 = beamExit.TransformVector(Vector3.up);
            Vector3 exitDir1 = beamExit.TransformVector(Vector3.forward);

            // The clones are taken before the hinge and friction control are added. This way only
            // the main wheel carries the driving joint, and the clones get mapped joints instead.
            GameObject w1 = GameObject.Instantiate(wcor);
            w1.transform.SetParent(p, false);
            GameObject w2 = GameObject.Instantiate(wcor);
            w2.transform.SetParent(p, false);
            GameObject w3 = GameObject.Instantiate(wcor);
            w3.transform.SetParent(p, false);

            XdeHingeJoint wjoint = wcor.AddComponent<XdeHingeJoint>();
            wjoint.axis = Vector3.right;
            wjoint.parentBody = parentBody;
            wjoint.useMax = true;
            // With only the maximum set at zero, the main wheel can turn only in the negative
            // direction.
            wjoint.maxValue = 0;

            w1.name = ("beam wheel 2");
            w2.name = ("beam wheel 3");
            w3.name = ("beam wheel 4");

            // All four wheels are pushed out by distance along the exit's up vector after their
            // own rotation. The rotations are 0, 180, 90 and -90 degrees, which places them around
            // the cable.
            wcor.transform.Translate(exitDir0 * distance);


            w1.transform.Rotate(Vector3.forward, 180, Space.Self);
            w1.transform.Translate(exitDir0 * distance);
            w2.transform.Rotate(Vector3.forward, 90, Space.Self);
            w2.transform.Translate(exitDir0 * distance);
            w3.transform.Rotate(Vector3.forward, -90, Space.Self);
            w3.transform.Translate(exitDir0 * distance);
            
            XdeMappedJoint j1 = w1.AddComponent<XdeMappedJoint>();
            XdeMappedJoint j2 = w2.AddComponent<XdeMappedJoint>();
            XdeMappedJoint j3 = w3.AddComponent<XdeMappedJoint>();
            // The three clone wheels copy the main wheel's hinge, so one control drives all four.
            j1.controllingJoint = wjoint;
            j2.controllingJoint = wjoint;
            j3.controllingJoint = wjoint;
            j1.axis = Vector3.right;
            j2.axis = Vector3.right;
            j3.axis = Vector3.right;
            j1.parentBody = parentBody;
            j2.parentBody = parentBody;
            j3.parentBody = parentBody;

            // creates a dry firction control on the main wheel
            XdeJointDryFrictionControl controlJoint = wcor.AddComponent<XdeJointDryFrictionControl>();
            wheelControl = controlJoint;
            // The starting limit equals the Stopped-mode value from ApplyMode, which is half the
            // motor tension divided by wheelRadius.
            controlJoint.controlFrictionLimit = 0.5f * desiredMotorTension / wheelRadius;
            XdeUnitJointMonitor wmonitor = wcor.AddComponent<XdeUnitJointMonitor>();
        }

        private void OnDrawGizmosSelected() {
            // Nothing is drawn during play mode, and nothing is drawn without both a beam and a
            // hinge.
            if (UnityEngine.Application.isPlaying) return;
            if (beam == null || hinge == null) return;

            Vector3 zeroVector = Vector3.zero;
            Vector3 beamEnd = Vector3.zero;
            
            // draw the beam axis
            int last = beam.NbNodes - 1;
            if (beam.customStartConfiguration) 
            {
                Displacement end = IsReverse ? beam.startConfiguration[last] : beam.startConfiguration[0];
                beamEnd = beam.transform.TransformPoint(beam.startConfiguration[0].position);
            } 
            else 
            {
                if (beam.configurationType == beam_configuration.NonOriented) 
                {
                    beamEnd = IsReverse ? beam.referenceConfiguration[last].position : beam.referenceConfiguration[0].position;
                } 
                else 
                {
                    beamEnd = IsReverse ? beam.referenceEndPosition.position : beam.referenceStartPosition.position;
                }
            }

            // draw small cube around welding extremity
            UnityEngine.Gizmos.color = UnityEngine.Color.red;
            UnityEngine.Gizmos.DrawCube(beamEnd, new Vector3(0.01f, 0.01f, 0.01f));

            // draw hinge axis
            Vector3 cent = hinge.center;
            Vector3 axis = hinge.axis;

            Transform configTransform = null;
            configTransform = hinge.configurationTransform;
            if (configTransform == null && hinge.parentBody != null)
                configTransform = hinge.parentBody.transform;

            if (configTransform != null) 
            {
                cent = configTransform.TransformPoint(cent);
                axis = configTransform.TransformVector(axis);
            }

            // A custom zero direction shorter than 0.1 is treated as unset. The angle origin then
            // falls back to the direction from the hinge centre to the welded cable end.
            if (customZeroDirection.magnitude > 0.1) {
                if (hinge.parentBody != null) {
                    zeroVector = hinge.parentBody.transform.TransformVector(customZeroDirection);
                } else {
                    zeroVector = customZeroDirection;
                }
            } else {
                zeroVector = beamEnd - cent;
            }
            
            // compute arrows normal
            float arrowSize = (beamEnd - cent).magnitude;

            UnityEngine.Gizmos.DrawLine(cent, beamEnd);
            // draw weld conf
            Vector3 N1start = UnityEngine.Vector3.Cross(axis, zeroVector).normalized;
            Vector3 N2start = UnityEngine.Vector3.Cross(N1start, axis);
            Vector3 N1 = Mathf.Cos(Mathf.Deg2Rad * weldAngle) * N2start + Mathf.Sin(Mathf.Deg2Rad * weldAngle) * N1start;
            Vector3 N2 = Mathf.Cos(Mathf.Deg2Rad * unweldAngle) * N2start + Mathf.Sin(Mathf.Deg2Rad * unweldAngle) * N1start;
            Vector3 N1side = UnityEngine.Vector3.Cross(axis, N2);
            Vector3 N2side = UnityEngine.Vector3.Cross(axis, N1);

            // draw unweld conf
            UnityEngine.Gizmos.color = UnityEngine.Color.green;
            UnityEngine.Gizmos.DrawLine(cent, cent + arrowSize * N2);
            // The tick mark sits at 80% of the arrow length and spans 10% of it sideways. The two
            // short lines are the arrowhead.
            Vector3 tip2 = cent + 0.8f * arrowSize * N2;
            Vector3 side2 = tip2 - 0.1f * arrowSize * N1side;
            UnityEngine.Gizmos.DrawLine(tip2, side2);
            UnityEngine.Gizmos.DrawLine(side2, side2 + 0.05f * arrowSize * (N2 + N1side));
            UnityEngine.Gizmos.DrawLine(side2, side2 + 0.05f * arrowSize * (-N2 + N1side));
           
            // draw weld
            UnityEngine.Gizmos.color = UnityEngine.Color.yellow;
            UnityEngine.Gizmos.DrawLine(cent, cent + arrowSize * N1);
            Vector3 tip1 = cent + 0.8f * arrowSize * N1;
            side2 = tip1 + 0.1f * arrowSize * N2side;
            UnityEngine.Gizmos.DrawLine(tip1, side2);
            UnityEngine.Gizmos.DrawLine(side2, side2 + 0.05f * arrowSize * (N1 - N2side));
            UnityEngine.Gizmos.DrawLine(side2, side2 + 0.05f * arrowSize * (-N1 - N2side));
        }



        ///////////////////////////////////////////////////////
        // BELOW : NAIVE, NON DEFT IMPLEMENTATION
        ///////////////////////////////////////////////////////


        /// <summary>
        /// Applies a saved sate.
        /// </summary>
        /// <param name="o">new state, should be of type mplexible.winch_state</param>
        /// <param name="apply_velocity">should we apply velocities if available</param>
        /// <returns></returns>
        public bool ApplyState(object o, bool apply_velocity)
        {
            // the different cases
            if (o.GetType() == typeof(winch_state))
            {
                winch_state state = (winch_state)o;

                // Only the weld count and the zero direction are restored. apply_velocity is not
                // used here.
                firstWeldedNode = state.welded_elements;
                customZeroDirection = (Vector3)state.zero_vector;
                return true;
            }

            return false;
        }

        public byte[] SaveState() {
            // Only currentCoilSpeed is saved. ApplySerializedUnityState reads back exactly this
            // one float.
            int size = xde_types.xde_float.size(ref currentCoilSpeed);
            byte[] state = new byte[size];
            xde_types.xde_float.serialize(state, currentCoilSpeed, 0);

            return state;
        }

        public int ApplySerializedUnityState(byte[] src, int offset, bool apply_velocity) {
            float read_speed = 0.0f;
            int bread = xde_types.xde_float.deserialize(src, ref read_speed, offset);

            if (apply_velocity) {
                // The read speed is held until PostConfigure applies it. The bytes are consumed
                // even when apply_velocity is false, so the returned offset stays correct.
                startingCoilSpeed = read_speed;
            }

            return bread;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
            winch_state state = new winch_state();

            int bread = xde_winch_state.deserialize(src, ref state, offset);

            ApplyState(state, apply_velocity);

            return bread;
        }  


        // speed changed since last update
        [SerializeField]
        private float startingCoilSpeed = 0;
    }

}
