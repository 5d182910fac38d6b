/*
 * Holds the mutable state of one URDF file import: progress counters, the name of the file being
 * imported, links and joints keyed by string, the robots already created as GameObjects, and
 * materials by name. It also nests a transform type with identity defaults and an enum of geometry
 * kinds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace InteractEditor.IO
{
    internal class UrdfContext
    {
        public float Progress { get; set; }
        public float MaxProgress { get; set; }
        public string FileImporting { get; set; }
        public Dictionary<string, UrdfLink> UrdfLinksToImport { get; }
        public Dictionary<string, UrdfJoint> UrdfJointsToImport { get; }
        public List<GameObject> ImportedRobots { get; }
        public Dictionary<string, Material> Materials { get; } = new Dictionary<string, Material>();
        public string UrdfFile { get; }

        public UrdfContext(string p_urdfFile)
        {
            // Progress starts at 0 and MaxProgress at 1, so the ratio Progress / MaxProgress
            // starts at 0 instead of dividing by zero.
            MaxProgress = 1f;
            FileImporting = "";
            UrdfLinksToImport = new Dictionary<string, UrdfLink>();
            UrdfJointsToImport = new Dictionary<string, UrdfJoint>();
            ImportedRobots = new List<GameObject>();
            UrdfFile = p_urdfFile;
        }

        public class UrdfTransform
        {
            public Vector3 Translation { get; set; }
            public Vector3 Rotation { get; set; }
            public Vector3 Scale { get; set; }

            public UrdfTransform()
            {
                Translation = Vector3.zero;
                Rotation = Vector3.zero;
                // Scale defaults to one, not zero, so an unset transform leaves an object's size
                // unchanged.
                Scale = Vector3.one;
            }
        }

        public enum UrdfGeometry
        {
            /// <summary>
            /// NULL comes first and has value 0, so it is the default of any unassigned
            /// UrdfGeometry.
            /// </summary>
            NULL,
            BOX,
            CYLINDER,
            SPHERE,
            MESH
        }
    }
}
