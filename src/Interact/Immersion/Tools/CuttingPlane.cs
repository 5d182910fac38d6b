/*
 * Drives up to three global cross-section shader slots, each a pair of an on/off flag and a plane
 * equation, from the CuttingPlane components in the scene. The static list is shared by every
 * instance, and a component's position in it picks its slot: index 0, 1 and 2 map to the first,
 * second and third flag and equation, and later entries get none. Awake rebuilds the list and
 * switches flags on, Update writes the slot's plane equation each frame, and enable, disable and
 * destroy turn flags off or on again. Because the class runs in edit mode, all of this also
 * happens outside play.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.Tools
{
    [ExecuteInEditMode]
    public class CuttingPlane : MonoBehaviour
    {
        private static readonly int CUTTING_ON = Shader.PropertyToID("_cuttingOn");
        private static readonly int CUTTING_ON2 = Shader.PropertyToID("_cuttingOn2");
        private static readonly int CUTTING_ON3 = Shader.PropertyToID("_cuttingOn3");
        private static readonly int PLANE_EQUATION = Shader.PropertyToID("_planeEquation");
        private static readonly int PLANE_EQUATION2 = Shader.PropertyToID("_planeEquation2");
        private static readonly int PLANE_EQUATION3 = Shader.PropertyToID("_planeEquation3");

        [SerializeField]
        private Transform m_plane;
        [SerializeField]
        private GameObject m_cuttingPlanePrefab;

        /// <summary>
        /// Shared by all instances; it is rebuilt by every Awake and shrunk by OnDestroy, so the
        /// slot a plane owns can change.
        /// </summary>
        public static List<CuttingPlane> s_cuttingPlaneObjects;

        public Transform Plane
        {
            get => m_plane;
        }

        /// <summary>
        /// SubsystemRegistration runs before the first scene loads, so a list and flags left from
        /// an earlier play session cannot leak into the next one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            s_cuttingPlaneObjects = null;

            Shader.SetGlobalInt(CUTTING_ON, 0);
            Shader.SetGlobalInt(CUTTING_ON2, 0);
            Shader.SetGlobalInt(CUTTING_ON3, 0);
        }

        private void Awake()
        {
            // Each instance's Awake replaces the whole list, so the last Awake to run decides the
            // order. Sorting by instance ID and then reversing fixes which plane lands in which
            // slot.
            s_cuttingPlaneObjects = FindObjectsByType<CuttingPlane>(FindObjectsSortMode.InstanceID).ToList();
            s_cuttingPlaneObjects.Reverse();
            // With no plane assigned, one is created from the prefab, so the prefab must be set in
            // that case.
            if (!m_plane)
                m_plane = Instantiate(m_cuttingPlanePrefab).transform;
            // The plane is reset to the component's origin and rotation before the first equation
            // is written.
            m_plane.transform.parent = transform;
            m_plane.localPosition = Vector3.zero;
            m_plane.transform.localEulerAngles = Vector3.zero;

            for (int i = 0; i < s_cuttingPlaneObjects.Count; ++i)
            {
                // Turns on one flag per listed plane, up to three; with five planes, only the
                // three flags are set.
                if (i == 0)
                    Shader.SetGlobalInt(CUTTING_ON, 1);
                else if (i == 1)
                    Shader.SetGlobalInt(CUTTING_ON2, 1);
                else if (i == 2)
                    Shader.SetGlobalInt(CUTTING_ON3, 1);
            }
        }

        private void Update()
        {
            if (s_cuttingPlaneObjects == null)
                return;

            // The plane's world pose is read through m_plane, so a detached plane keeps cutting
            // where it was left.
            if (this == s_cuttingPlaneObjects[0])
            {
                Shader.SetGlobalVector(PLANE_EQUATION, GetPlaneEquation());
            }
            else if (this == s_cuttingPlaneObjects[1])
            { 
                Shader.SetGlobalVector(PLANE_EQUATION2, GetPlaneEquation());
            }
            else if (this == s_cuttingPlaneObjects[2])
            {
                Shader.SetGlobalVector(PLANE_EQUATION3, GetPlaneEquation());
            }
        }

        private Vector4 GetPlaneEquation()
        {
            // Its normal is the plane's downward axis and d is that normal dotted with its
            // position. A plane at y = 2 with up (0,1,0) gives (0,-1,0,-2), and every point p on
            // it has dot(normal, p) = -2.
            var normal = -m_plane.up;
            var d = Vector3.Dot(normal, m_plane.position);
            return new Vector4(normal.x, normal.y, normal.z, d);
        }

        public void Attach()
        {
            m_plane.SetParent(transform);
        }

        public void Detach()
        {
            // The plane stays in world space while this object moves; Attach parents it again
            // without resetting its local pose.
            m_plane.SetParent(null);
        }

        public void DisableCutShader()
        {
            if (s_cuttingPlaneObjects == null)
                return;

            if (this == s_cuttingPlaneObjects[0])
            {
                StopCrossSection(CUTTING_ON);
            }
            else if (this == s_cuttingPlaneObjects[1])
            {
                StopCrossSection(CUTTING_ON2);
            }
            else if (this == s_cuttingPlaneObjects[2])
            {
                StopCrossSection(CUTTING_ON3);
            }
        }

        public void EnableCutShader()
        {
            if (s_cuttingPlaneObjects == null)
                return;

            if (this == s_cuttingPlaneObjects[0])
            {
                StartCrossSection(CUTTING_ON);
            }
            else if (this == s_cuttingPlaneObjects[1])
            {
                StartCrossSection(CUTTING_ON2);
            }
            else if (this == s_cuttingPlaneObjects[2])
            {
                StartCrossSection(CUTTING_ON3);
            }
        }

        private void OnDestroy()
        {
            if (s_cuttingPlaneObjects != null)
            {
                // After removing this plane, all flags are cleared and re-enabled once per
                // remaining enabled plane, so the remaining planes shift down into the lower slots.
                s_cuttingPlaneObjects.Remove(this);

                StopCrossSection(CUTTING_ON3);
                StopCrossSection(CUTTING_ON2);
                StopCrossSection(CUTTING_ON);

                // The loop index, not the number of enabled planes, picks the slot, so a disabled
                // plane still holds its place. With [B, C] left and B disabled, only the second
                // flag comes back on.
                for (int i = 0; i < s_cuttingPlaneObjects.Count; ++i)
                {
                    if (!s_cuttingPlaneObjects[i].isActiveAndEnabled)
                        continue;
                    if (i == 0)
                        StartCrossSection(CUTTING_ON);
                    else if (i == 1)
                        StartCrossSection(CUTTING_ON2);
                    else if (i == 2)
                        StartCrossSection(CUTTING_ON3);
                }

                // DestroyImmediate is used so the plane is also removed in edit mode, where
                // Destroy is not allowed.
                if (m_plane != null)
                    DestroyImmediate(m_plane.gameObject);
            }
        }

        private void OnDisable()
        {
            DisableCutShader();
        }
        private void OnEnable()
        {
            EnableCutShader();
        }

        private static void StopCrossSection(int p_cuttingOnID)
        {
            Shader.SetGlobalInt(p_cuttingOnID, 0);
        }

        private static void StartCrossSection(int p_cuttingOnID)
        {
            Shader.SetGlobalInt(p_cuttingOnID, 1);
        }
    }
}
