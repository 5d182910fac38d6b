/*
 * Exports a Unity robot hierarchy built from Xde joint and rigid-body components to a URDF XML
 * file, and writes non-primitive meshes as STL files into a folder beside it. ExportUrdfFile
 * resets the shared static state and picks the base joint and the root (or world) link. It then
 * stores, keyed by object name, the center offset and rotation of each joint's frame, and walks
 * the transform tree depth first: a joint object yields a joint and a link, and the root yields a
 * bare link. Ball joints become a chain of three revolute joints through temporary bodies, and
 * helical joints become a revolute joint that drives a mimic prismatic joint. Vectors are written
 * in URDF axes as (x, -z, y), and a finally block restores renamed parts and destroys created
 * objects even when the export throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;
using URDF.Context;
using IO.Files;
using Object = UnityEngine.Object;

namespace InteractEditor.IO
{
    /// <summary>
    /// Every member is static, so the fields below hold the state of one export at a time;
    /// ExportUrdfFile resets all of them before any conversion starts.
    /// </summary>
    public static class UrdfExporter
    {
        /// <summary>
        /// URDF
        /// </summary>
        static XmlDocument            s_xmlDoc    = new();
        /// <summary>
        /// Meshes waiting to be written as STL, keyed by visual path. An entry is added when a
        /// link's mesh child is read and removed once its file is written, so each path is exported
        /// at most once per run.
        /// </summary>
        static Dictionary<String, Mesh> m_meshesToExport = new();
        /// <summary>
        /// Target URDF path. Mesh files go into a folder named after this path with "_sources"
        /// appended.
        /// </summary>
        static       string                         s_registeringPath;
        static       GameObject                      s_robot;
        static       string                         s_robotName;
        /// <summary>
        /// Shared counter for generated names, so every rename in one export gets a distinct
        /// number: "Part (1)" for the first, then "arm (2)" for a later duplicate.
        /// </summary>
        static       int                            s_renameCount;
        /// <summary>
        /// Object holding the base joint: either the joint named base_link or the single joint
        /// whose parent body is missing or outside the robot. Its URDF joint is attached to the
        /// root link.
        /// </summary>
        static       GameObject                      s_base;
        /// <summary>
        /// Existing "root" or "world" object, or one created for this export. It is written as a
        /// link that takes nothing from any body in the scene.
        /// </summary>
        static       GameObject                      s_root;
        /// <summary>
        /// Maps the instance id of each part renamed during export to its original name;
        /// RestoreNamePart reads it back.
        /// </summary>
        static       Dictionary<int, string>        s_nameOfPart;
        /// <summary>
        /// Instance ids of objects created for the export that must be destroyed when it ends,
        /// whether or not it succeeds.
        /// </summary>
        static       List<int>                      s_addedObjectIds;
        /// <summary>
        /// Per-name world-space offset from an object's position to its joint frame; zero means the
        /// object's own position is the frame. Because lookups go by name, names must be unique,
        /// which InitJoints ensures.
        /// </summary>
        static       Dictionary<string, Vector3>    s_centerJoint;
        /// <summary>
        /// Per-name rotation applied after the object's own rotation to reach its joint frame;
        /// identity means no extra rotation.
        /// </summary>
        static       Dictionary<string, Quaternion> s_rotationJoint;
        /// <summary>
        /// When true, a root created here is named "world" and placed at the world origin instead
        /// of at the robot's pose.
        /// </summary>
        static       bool                           s_hasWorld;

        /// <summary>
        /// Writes the robot with all its joints, links and meshes to a URDF file.
        /// </summary>
        /// <param name="p_registeringPath"> It is the path of the URDF file to write.</param>
        /// <param name="p_robot"> It is the robot to export.</param>
        /// <param name="p_exportWorld"> If true, a missing root link is created as "world" at the origin. </param>
        public static void ExportUrdfFile(string p_registeringPath, GameObject p_robot, bool p_exportWorld = false)
        {
            // All static state is reset first, so names, offsets, pending meshes and created
            // objects never carry over from a previous export.
            s_registeringPath = p_registeringPath;
            s_renameCount     = 0;
            s_robot           = p_robot;
            s_xmlDoc          = new XmlDocument();
            // A name that is blank after trimming falls back to "robot"; any other name is kept
            // untrimmed.
            s_robotName       = p_robot.name.Trim() == "" ? "robot" : p_robot.name;
            s_nameOfPart      = new Dictionary<int, string>();
            s_addedObjectIds  = new List<int>();
            s_rotationJoint   = new Dictionary<string, Quaternion>();
            s_centerJoint     = new Dictionary<string, Vector3>();
            s_hasWorld        = p_exportWorld;
            m_meshesToExport  = new Dictionary<String, Mesh>();
            s_base            = null;
            s_root            = null;
            try
            {
                // The order matters. The base is found by the original names before InitJoints
                // renames duplicates. The root name is put into the center and rotation maps
                // before InitJoints, so a joint with that same name is renamed instead of
                // colliding with it.
                GetOrCreateBase();
                GetOrCreateRoot();
                InitJoints();
                CreateURDF();
                // Reached only when conversion finished, so a throw during conversion leaves the
                // URDF file unwritten, though mesh files written so far stay on disk.
                s_xmlDoc.Save(s_registeringPath);
            }
            finally
            {
                // Runs on success and on failure. Names are restored before created objects are
                // destroyed, using the ids recorded when they were renamed or created.
                RestoreNamePart();
                DestroyCreatedObjects();
            }
        }

        /// <summary>
        /// Visits every joint under the robot, makes its name unique, and stores the center offset
        /// and rotation of its frame under the possibly new name.
        /// </summary>
        private static void InitJoints()
        {
            foreach (XdeJoint joint in s_robot.GetComponentsInChildren<XdeJoint>())
            {
                // An empty name is replaced first, and the new name is then checked for duplicates
                // like any other.
                if (joint.name == "")
                {
                    RenamePartEmpty(joint.gameObject);
                }

                // The map only holds names already visited, so the first joint keeps its name and
                // each later joint with the same name is renamed.
                if (s_centerJoint.ContainsKey(joint.name))
                {
                    RenamePartSame(joint.gameObject);
                }

                // For hinges, RecalculateHingeCenter replaces this entry right after with a
                // world-space offset from the object to the hinge frame.
                s_centerJoint[joint.name] = GetCenter(joint);
                if (joint is XdeHingeJoint revJoint)
                {
                    RecalculateHingeCenter(revJoint);
                    RecalculateHingeRotation(revJoint);
                }
                else
                {
                    // Joints other than hinges get no extra rotation here.
                    s_rotationJoint[joint.name] = Quaternion.identity;
                }
            }
        }
        
        
        /// <summary>
        /// Returns the center field of the joint's concrete type. Any type not tested here, such as
        /// fixed or free joints, gets zero.
        /// </summary>
        private static Vector3 GetCenter(XdeJoint p_joint)
        {
            Vector3 center = Vector3.zero;
            if (p_joint is XdeHingeJoint revJoint)
            {
                center = revJoint.center;
            }

            if (p_joint is XdePrismaticJoint priJoint)
            {
                center = priJoint.center;
            }

            if (p_joint is XdeBallJoint ballJoint)
            {
                center = ballJoint.center;
            }

            if (p_joint is XdeHelicalJoint helJoint)
            {
                center = helJoint.center;
            }
            if (p_joint is XdeMappedJoint mapJoint)
            {
                center = mapJoint.center;
            }

            return center;
        }

        /// <summary>
        /// Prefers a joint named "base_link". Otherwise the base is the only joint whose parent
        /// body is missing or lies outside the robot's hierarchy.
        /// </summary>
        private static void GetOrCreateBase()
        {
            s_base = s_robot.GetComponentsInChildren<XdeJoint>().FirstOrDefault(p_joint => p_joint.name == "base_link")
                          ?.gameObject;
            if (!s_base)
            {
                foreach (XdeJoint joint in s_robot.GetComponentsInChildren<XdeJoint>())
                {
                    // A joint attached to a body inside the robot is an inner joint and cannot be
                    // the base.
                    if (joint.parentBody != null && joint.parentBody.transform.IsChildOf(s_robot.transform))
                    {
                        continue;
                    }

                    // Two joints that both hang from bodies outside the robot throw here; exactly
                    // one such joint becomes the base.
                    if (s_base != null && joint.gameObject != s_base)
                    {
                        throw new Exception("There are more than one base in the robot. Aborting Export.");
                    }

                    s_base = joint.gameObject;
                }
            }

            // When every joint has a parent inside the robot, no candidate remains, and the
            // message reports this as a loop.
            if (s_base == null)
            {
                throw new Exception("There is no base in the robot or the kinematic chain is looping. Aborting Export.");
            }
        }

        /// <summary>
        /// Takes the first object named "root" or "world" anywhere under the robot, inactive ones
        /// included; if there is none, it creates one.
        /// </summary>
        private static void GetOrCreateRoot()
        {
            foreach (Transform t in s_robot.transform.GetComponentsInChildren<Transform>(true))
            {
                if (t.name != "root" && t.name != "world")
                {
                    continue;
                }

                // An existing root keeps its own pose and gets no center offset or rotation.
                s_root                 = t.gameObject;
                s_centerJoint[t.name]   = Vector3.zero;
                s_rotationJoint[t.name] = Quaternion.identity;
                break;
            }


            if (s_root == null)
            {
                var rootName = s_hasWorld ? "world" : "root";
                s_root = new GameObject(rootName);
                // Recorded so that DestroyCreatedObjects removes it after the export.
                s_addedObjectIds.Add(s_root.GetInstanceID());
                s_root.transform.SetParent(s_robot.transform);
                // A world root sits at the origin, so joint origins relative to it are world
                // poses; a plain root follows the robot's pose.
                s_root.transform.position = s_hasWorld? Vector3.zero : s_robot.transform.position;
                s_root.transform.rotation = s_hasWorld? Quaternion.identity : s_robot.transform.rotation;
                s_centerJoint[rootName]   = Vector3.zero;
                s_rotationJoint[rootName] = Quaternion.identity;
            }
        }

       

        /// <summary>
        /// Creates the &lt;robot&gt; element named after the robot, then fills it by walking the
        /// hierarchy from the robot object itself, which is converted too if it carries a joint.
        /// </summary>
        private static void CreateURDF()
        {
            SamplingState l_ctx;
            l_ctx.robotNode = s_xmlDoc.CreateElement("robot");
            AddAttribute(l_ctx.robotNode, "name", s_robotName);
            s_xmlDoc.AppendChild(l_ctx.robotNode);
            ConvertHierarchyToUrdf(s_robot, null, ref l_ctx);
        }


        /// <summary>
        /// Carries the &lt;robot&gt; element through the recursion by reference.
        /// </summary>
        struct SamplingState
        {
            public XmlNode robotNode;
        }

        /// <summary>
        /// Walks the tree depth first. The root object yields a bare link, any other object
        /// carrying a joint yields its joint and link, and all children are visited whatever they
        /// hold, so joints nested under plain objects are still found.
        /// </summary>
        private static void ConvertHierarchyToUrdf(GameObject p_parent, string p_rootLinkName, ref SamplingState p_ctx)
        {
            //Create <link> from root node
            if (p_rootLinkName != null)
            {
                CreateLink(p_ctx.robotNode);
            }
            else if (p_parent.GetComponent<XdeJoint>())
            {
                ConvertJointToUrdf(p_parent, p_ctx.robotNode);
            }

            //recursion
            foreach (Transform child in p_parent.transform)
            {
                // The root is recognised by identity rather than by name. It is passed its name so
                // that the first branch above writes it as a link.
                if(child.gameObject != s_root) ConvertHierarchyToUrdf(child.gameObject, null, ref p_ctx);
                else ConvertHierarchyToUrdf(child.gameObject, s_root.name, ref p_ctx);
            }

        }

        private static void RenamePartSame(GameObject p_gameObject)
        {
            // Appends a fresh counter value and records the original name for restoring: with two
            // renames already done, "arm" becomes "arm (3)".
            var newName = $"{p_gameObject.name} ({s_renameCount += 1})";
            Debug.LogWarning($"The name {p_gameObject.name} is not unique in the robot. Your part named " +
                             $"{p_gameObject.name} is going to be renamed by " +
                             $"{newName} in the URDF", p_gameObject);
            s_nameOfPart[p_gameObject.GetInstanceID()] = p_gameObject.name;
            p_gameObject.name                     = newName;
        }

        private static void RenamePartEmpty(GameObject p_gameObject)
        {
            // Empty names become "Part (n)", numbered by the same counter as duplicates.
            var newName = $"Part ({s_renameCount += 1})";
            Debug.LogWarning("A joint or rigidbody with an empty name was found in the robot." +
                             $"Your part named is going to be renamed by " +
                             $"{newName} in the URDF");
            s_nameOfPart[p_gameObject.GetInstanceID()] = p_gameObject.name;
            p_gameObject.name                     = newName;
        }


        /// <summary>
        /// Looks up each renamed object by its instance id and gives back its original name.
        /// </summary>
        private static void RestoreNamePart()
        {
            foreach (var pair in s_nameOfPart)
            {
                EditorUtility.EntityIdToObject(pair.Key).name = pair.Value;
            }
        }

        private static void DestroyCreatedObjects()
        {
            // In this class only a created root is recorded here; the temporary ball and helical
            // objects are destroyed where they are made.
            s_addedObjectIds.ForEach(p_id => Object.DestroyImmediate(EditorUtility.EntityIdToObject(p_id)));
        }

        /// <summary>
        /// Ball and helical joints each need several URDF joints and links, so they have their own
        /// builders. Every other type maps to one joint followed by its child link.
        /// </summary>
        private static void ConvertJointToUrdf(GameObject p_gameObject, XmlNode p_robotNode)
        {
            XdeJoint jointComponent = p_gameObject.GetComponent<XdeJoint>();
            if (jointComponent != null)
            {
                if (jointComponent is XdeBallJoint)
                {
                    CreateUrdfBallJoint(p_robotNode, jointComponent.gameObject);
                }
                else if (jointComponent is XdeHelicalJoint)
                {
                    CreateUrdfHelicalJoint(p_robotNode, jointComponent.gameObject);
                }
                else
                {
                    // Builds the joint data once, then uses it for both the <joint> element and
                    // the child <link> element.
                    UrdfJoint jointGameObject = ConvertGameObjectToUrdfJoint(jointComponent.gameObject);

                    CreateJoint(p_robotNode, jointGameObject);
                    CreateLink(p_robotNode, jointGameObject);
                }
            }
        }

        private static void AddAttribute(XmlNode p_node, string p_nameAttribute, string p_value)
        {
            // Attributes are created from the shared document, and the null-conditional call skips
            // a null node.
            XmlAttribute attribute = s_xmlDoc.CreateAttribute(p_nameAttribute);
            attribute.Value = p_value;
            p_node?.Attributes?.Append(attribute);
        }

        /// <summary>
        /// Without a joint, writes the root link: its name comes from s_root, and no body or mesh
        /// in the scene is read for it.
        /// </summary>
        private static void CreateLink(XmlNode p_robotNode, UrdfJoint p_joint = null)
        {
            UrdfLink urdfLink;
            if (p_joint != null)
            {
                urdfLink = ConvertJointToUrdfLink(p_joint);
            }
            else
            {
                urdfLink = new UrdfLink
                           {
                               m_linkName = s_root.name
                           };
            }

            // The link's children are written in the order inertial, visual, collision.
            XmlNode linkNode = s_xmlDoc.CreateElement("link");
            AddAttribute(linkNode, "name", urdfLink.m_linkName);

            //Create balises
            CreateInertialNode(linkNode, urdfLink);
            CreateVisualNodes(linkNode, urdfLink, p_joint);
            CreateCollisionNode(linkNode, urdfLink);

            p_robotNode.AppendChild(linkNode);
        }

        /// <summary>
        /// Emits one &lt;visual&gt; element per visual of the link, each with an origin, a
        /// geometry, and a material named after the Unity material with its color as RGBA.
        /// </summary>
        private static void CreateVisualNodes(XmlNode p_linkNode, UrdfLink p_link, UrdfJoint p_joint = null)
        {
            foreach (UrdfLink.Visual visual in p_link.m_visuals)
            {
                if (visual.visualUrdfGeometry == UrdfContext.UrdfGeometry.NULL)
                {
                    return;
                }

                XmlNode visualNode = s_xmlDoc.CreateElement("visual");
                XmlNode originNode = s_xmlDoc.CreateElement("origin");

                // Visual offsets are written only for a joint that has a parent; the root link and
                // parentless joints put their visuals at the link origin.
                if (p_joint != null)
                {
                    if (p_joint.m_parent != null)
                    {
                        AddAttribute(originNode, "xyz", ConvertVector3ToString(visual.visualTransform.Translation));
                        AddAttribute(originNode, "rpy", ConvertVector3ToString(visual.visualTransform.Rotation));
                    }
                    else
                    {
                        AddAttribute(originNode, "xyz", ConvertVector3ToString(Vector3.zero));
                        AddAttribute(originNode, "rpy", ConvertVector3ToString(Vector3.zero));
                    }
                }
                else
                {
                    AddAttribute(originNode, "xyz", ConvertVector3ToString(Vector3.zero));
                    AddAttribute(originNode, "rpy", ConvertVector3ToString(Vector3.zero));
                }

                visualNode.AppendChild(originNode);

                // Uses the same geometry builder as the collision node, so a mesh referenced by
                // both is exported only once.
                AddSpecificGeometryToNode(visualNode, visual);

                XmlNode matNode = s_xmlDoc.CreateElement("material");
                AddAttribute(matNode, "name", visual.linkMat.name);

                XmlNode colorNode = s_xmlDoc.CreateElement("color");
                AddAttribute(colorNode, "rgba", ConvertColorToString(visual.linkMat.color));
                matNode.AppendChild(colorNode);
                visualNode.AppendChild(matNode);

                p_linkNode.AppendChild(visualNode);
            }
        }

        /// <summary>
        /// The element name comes from ConvertGeometryToString. Primitive sizes are derived from
        /// the visual's scale using Unity's primitive sizes: cube and sphere 1 unit across,
        /// cylinder 2 units tall.
        /// </summary>
        private static void AddSpecificGeometryToNode(XmlNode p_visualNode, UrdfLink.Visual p_visual)
        {
            XmlNode geometryNode       = s_xmlDoc.CreateElement("geometry");
            XmlNode specificGeometry   = s_xmlDoc.CreateElement(ConvertGeometryToString(p_visual));
            Vector3 visualTransformScale = p_visual.visualTransform.Scale;

            if (p_visual.visualUrdfGeometry == UrdfContext.UrdfGeometry.MESH)
            {
                // A target of "out/robot.urdf" and a visual path of "arm_body" give the folder
                // "out/robot.urdf_sources" and the file "arm_body.stl" inside it.
                var dir = s_registeringPath + "_sources";
                var meshPath = Path.Combine(dir, p_visual.visualPath + ".stl");

                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                // An existing file is never overwritten, and the entry is removed after writing,
                // so a mesh is exported at most once.
                if (!File.Exists(meshPath) && m_meshesToExport.ContainsKey(p_visual.visualPath))
                {
                    StlExporter.Export(m_meshesToExport[p_visual.visualPath], p_visual.visualPath, dir);
                    m_meshesToExport.Remove(p_visual.visualPath);
                }

                // The attribute holds the full combined path, not a path relative to the URDF
                // file.
                AddAttribute(specificGeometry, "filename",
                    meshPath);
            }
            else if (p_visual.visualUrdfGeometry == UrdfContext.UrdfGeometry.BOX)
            {
                // Z is negated first so that the (x, -z, y) conversion gives positive sizes: scale
                // (1, 2, 3) becomes (1, 2, -3) and is written "1 3 2".
                AddAttribute(specificGeometry, "size",
                    ConvertVector3ToString(Vector3.Scale(visualTransformScale, new Vector3(1, 1, -1))));
            }
            else if (p_visual.visualUrdfGeometry == UrdfContext.UrdfGeometry.SPHERE)
            {
                // Unity's sphere is 1 unit across, so a scale x of 0.4 gives a radius of 0.2.
                AddAttribute(specificGeometry, "radius",
                    (visualTransformScale.x / 2).ToString(CultureInfo.InvariantCulture));
            }
            else if (p_visual.visualUrdfGeometry == UrdfContext.UrdfGeometry.CYLINDER)
            {
                // Unity's cylinder is 2 units tall and 1 unit across, so scale (0.5, 1.5, 0.5)
                // gives a length of 3 and a radius of 0.25. Capsules also reach this branch as
                // cylinders.
                AddAttribute(specificGeometry, "length",
                    (visualTransformScale.y * 2).ToString(CultureInfo.InvariantCulture));
                AddAttribute(specificGeometry, "radius",
                    (visualTransformScale.x / 2).ToString(CultureInfo.InvariantCulture));
            }

            geometryNode.AppendChild(specificGeometry);
            p_visualNode.AppendChild(geometryNode);
        }

        /// <summary>
        /// Writes one &lt;collision&gt; per visual, reusing the visual's pose and geometry. Unlike
        /// visuals, the origin here is always the computed offset, whatever the joint's parent.
        /// </summary>
        private static void CreateCollisionNode(XmlNode p_linkNode, UrdfLink p_link)
        {
            foreach (UrdfLink.Visual visual in p_link.m_visuals)
            {
                XmlNode collisionNode = s_xmlDoc.CreateElement("collision");
                XmlNode originNode    = s_xmlDoc.CreateElement("origin");
                AddAttribute(originNode, "xyz", ConvertVector3ToString(visual.visualTransform.Translation));
                AddAttribute(originNode, "rpy", ConvertVector3ToString(visual.visualTransform.Rotation));
                collisionNode.AppendChild(originNode);

                AddSpecificGeometryToNode(collisionNode, visual);
                p_linkNode.AppendChild(collisionNode);
            }
        }

        private static void CreateInertialNode(XmlNode p_linkNode, UrdfLink p_link)
        {
            // The whole <inertial> element is omitted when the link provides no mass, center of
            // mass or inertia. Otherwise each of the three parts is written only when it is
            // provided.
            if (!p_link.m_massProvided && !p_link.m_comProvided && !p_link.m_inertiaProvided)
            {
                return;
            }

            XmlNode inertialNode = s_xmlDoc.CreateElement("inertial");

            if (p_link.m_comProvided)
            {
                XmlNode originNode = s_xmlDoc.CreateElement("origin");
                // The center of mass is already in the joint frame, computed by
                // ConvertJointToUrdfLink, and has no rotation of its own.
                AddAttribute(originNode, "xyz", ConvertVector3ToString(p_link.m_com));
                AddAttribute(originNode, "rpy", ConvertVector3ToString(Vector3.zero));
                inertialNode.AppendChild(originNode);
            }

            if (p_link.m_massProvided)
            {
                XmlNode massNode = s_xmlDoc.CreateElement("mass");
                AddAttribute(massNode, "value",
                    p_link.m_mass.ToString(CultureInfo.InvariantCulture));
                inertialNode.AppendChild(massNode);
            }

            if (p_link.m_inertiaProvided)
            {
                XmlNode inertiaNode = s_xmlDoc.CreateElement("inertia");
                // The six values are written in the order ixx, ixy, ixz, iyy, iyz, izz, which
                // matches the order of m_inertia's entries.
                AddAttribute(inertiaNode, "ixx",
                    p_link.m_inertia[0].ToString(CultureInfo.InvariantCulture));
                AddAttribute(inertiaNode, "ixy",
                    p_link.m_inertia[1].ToString(CultureInfo.InvariantCulture));
                AddAttribute(inertiaNode, "ixz",
                    p_link.m_inertia[2].ToString(CultureInfo.InvariantCulture));
                AddAttribute(inertiaNode, "iyy",
                    p_link.m_inertia[3].ToString(CultureInfo.InvariantCulture));
                AddAttribute(inertiaNode, "iyz",
                    p_link.m_inertia[4].ToString(CultureInfo.InvariantCulture));
                AddAttribute(inertiaNode, "izz",
                    p_link.m_inertia[5].ToString(CultureInfo.InvariantCulture));
                inertialNode.AppendChild(inertiaNode);
            }


            p_linkNode.AppendChild(inertialNode);
        }

        private static void CreateJoint(XmlNode p_robotNode, UrdfJoint p_joint)
        {
            // A joint without a parent is logged and skipped, so only its link is written.
            if (p_joint.m_parent == null)
            {
                Debug.LogError("Joint " + p_joint.m_child.name + " has no parent. Skipping.",
                    p_joint.m_child);
                return;
            }

            XmlNode jointNode = s_xmlDoc.CreateElement("joint");
            // The joint takes its child object's name, the same name as its child link; names are
            // unique after InitJoints.
            AddAttribute(jointNode, "name", p_joint.m_child.name);

            var jointType = GetTypeJoint(p_joint.m_child.gameObject);
            AddAttribute(jointNode, "type", jointType);

            XmlNode originNode = s_xmlDoc.CreateElement("origin");
            AddAttribute(originNode, "xyz", ConvertVector3ToString(p_joint.m_originPos));
            // The origin rotation is stored in degrees, as Unity Euler angles, and is converted to
            // radians here.
            AddAttribute(originNode, "rpy",
                ConvertVector3ToString(p_joint.m_originRot * Mathf.Deg2Rad));
            jointNode.AppendChild(originNode);

            XmlNode parentNode = s_xmlDoc.CreateElement("parent");
            AddAttribute(parentNode, "link", p_joint.m_parent.name);
            jointNode.AppendChild(parentNode);

            XmlNode childNode = s_xmlDoc.CreateElement("child");
            AddAttribute(childNode, "link", p_joint.m_child.name);
            jointNode.AppendChild(childNode);

            // A zero axis, as set for fixed, free and ball joints before any override, means no
            // <axis> element.
            if (p_joint.m_axis != default(Vector3))
            {
                XmlNode axisNode = s_xmlDoc.CreateElement("axis");
                AddAttribute(axisNode, "xyz", ConvertVector3ToString(p_joint.m_axis));
                jointNode.AppendChild(axisNode);
            }

            // <limit> appears when either bound is enabled or the velocity or effort is nonzero.
            // Velocity and effort are then always written, lower and upper only when enabled, so
            // any bound stored with its flag off never reaches the file.
            if (p_joint.m_hasLower || p_joint.m_hasUpper || !p_joint.m_speed.Equals(0) || !p_joint.m_effort.Equals(0))
            {
                XmlNode limitNode = s_xmlDoc.CreateElement("limit");
                if (p_joint.m_hasLower)
                {
                    AddAttribute(limitNode, "lower",
                        p_joint.m_lower.ToString(CultureInfo.InvariantCulture));
                }

                if (p_joint.m_hasUpper)
                {
                    AddAttribute(limitNode, "upper",
                        p_joint.m_upper.ToString(CultureInfo.InvariantCulture));
                }

                AddAttribute(limitNode, "velocity",
                    p_joint.m_speed.ToString(CultureInfo.InvariantCulture));
                AddAttribute(limitNode, "effort",
                    p_joint.m_effort.ToString(CultureInfo.InvariantCulture));
                jointNode.AppendChild(limitNode);
            }

            // NaN marks an unset value; <dynamics> appears when either damping or friction is set,
            // and holds only the set ones.
            if (!float.IsNaN(p_joint.m_damping) || !float.IsNaN(p_joint.m_friction))
            {
                XmlNode dynamicsNode = s_xmlDoc.CreateElement("dynamics");
                if (!float.IsNaN(p_joint.m_damping))
                {
                    AddAttribute(dynamicsNode, "damping",
                        p_joint.m_damping.ToString(CultureInfo.InvariantCulture));
                }

                if (!float.IsNaN(p_joint.m_friction))
                {
                    AddAttribute(dynamicsNode, "friction",
                        p_joint.m_friction.ToString(CultureInfo.InvariantCulture));
                }

                jointNode.AppendChild(dynamicsNode);
            }

            if (p_joint.m_mimicJoint != null)
            {
                var mimicNode = s_xmlDoc.CreateElement("mimic");
                // The mimic element refers to the controlling object by name, for example the
                // hinge on a helical joint's "_rudder" link.
                AddAttribute(mimicNode, "joint", p_joint.m_mimicJoint.name);
                AddAttribute(mimicNode, "multiplier", p_joint.m_mimicMultiplier.ToString(CultureInfo.InvariantCulture));
                AddAttribute(mimicNode, "offset", p_joint.m_mimicOffset.ToString(CultureInfo.InvariantCulture));
                jointNode.AppendChild(mimicNode);
            }

            p_robotNode.AppendChild(jointNode);
        }


        /// <summary>
        /// Create a ball joint as 3 differents revolutes joints
        /// </summary>
        private static void CreateUrdfBallJoint(XmlNode p_robotNode, GameObject p_joint)
        {
            XdeRigidBody joinRigidBody = p_joint.GetComponent<XdeRigidBody>();
            XdeBallJoint joinBall      = p_joint.GetComponent<XdeBallJoint>();
            // Two temporary bodies at the ball's pose form the chain parent body, then virtual1,
            // then virtual2, then the ball object, with one revolute joint between each pair.
            GameObject   virtualLink1  = new GameObject();
            virtualLink1.AddComponent<XdeRigidBody>();
            virtualLink1.transform.parent    = p_joint.transform.parent;
            virtualLink1.transform.position  = p_joint.transform.position;
            virtualLink1.transform.rotation  = p_joint.transform.rotation;
            virtualLink1.transform.localScale = Vector3.one;
            virtualLink1.name                = p_joint.name + "_virtualBall";

            GameObject virtualLink2 = new GameObject();
            XdeRigidBody joinRigidBody2 = virtualLink2
                .AddComponent<XdeRigidBody>();
            virtualLink2.transform.parent = p_joint.transform.parent;
            virtualLink2.transform.position = p_joint.transform.position;
            virtualLink2.transform.rotation = p_joint.transform.rotation;
            virtualLink2.transform.localScale = Vector3.one;
            virtualLink2.name = p_joint.name + "_virtualBall1";

            // virtual1's hinge hangs from the ball's original parent body, and virtual2's hinge
            // hangs from virtual1.
            XdeHingeJoint revJoint1 = AddRevoluteJoint(virtualLink1, joinBall.parentBody.gameObject);
            AddRevoluteJoint(virtualLink2, virtualLink1);

            // Both bodies are moved by the ball center after their hinges exist, so the revolute
            // frames sit at the ball center.
            virtualLink1.transform.position = virtualLink1.transform.position + joinBall.center;
            virtualLink2.transform.position = virtualLink2.transform.position + joinBall.center;
            // Points the ball at virtual2 for now, so the third joint converted below takes
            // virtual2 as its parent.
            joinBall.parentBody = joinRigidBody2;

            UrdfJoint q1       = ConvertGameObjectToUrdfJoint(virtualLink1);
            // Setting the axis after conversion overrides the one from GetSpecificAttribute. The
            // three joints turn about the negated Unity x, y and z axes, in that order.
            q1.m_axis = -Vector3.right; 
            CreateJoint(p_robotNode, q1);
            CreateLink(p_robotNode, q1);

            UrdfJoint q2       = ConvertGameObjectToUrdfJoint(virtualLink2);
            q2.m_axis = -Vector3.up;
            CreateJoint(p_robotNode, q2);
            CreateLink(p_robotNode, q2);

            // The real ball object becomes the last link, and GetTypeJoint reports its joint as
            // "revolute".
            UrdfJoint q3       = ConvertGameObjectToUrdfJoint(p_joint);
            // revJoint1's parent body is the ball's original parent, so this puts the ball's
            // parentBody back.
            joinBall.parentBody = revJoint1.parentBody;
             q3.m_axis          = -Vector3.forward;
             CreateJoint(p_robotNode, q3);
             CreateLink(p_robotNode, q3);

            // The temporary bodies are destroyed as soon as their joints and links are written.
            Object.DestroyImmediate(virtualLink1.gameObject);
            Object.DestroyImmediate(virtualLink2.gameObject);
        }

        private static void CreateUrdfHelicalJoint(XmlNode p_robotNode, GameObject p_joint)
        {
            // Get Helical Component
            var helicalJoint = p_joint.GetComponent<XdeHelicalJoint>();

            // Create intermediate link
            var mobileLink = Object.Instantiate(p_joint, p_joint.transform.parent, true);
            // Instantiate with worldPositionStays clones the whole subtree under the same parent.
            // Removing the helical component and keeping the name lets the clone stand for the
            // moving link under the original name.
            Object.DestroyImmediate(mobileLink.GetComponent<XdeHelicalJoint>());
            mobileLink.name                    = p_joint.name;
            mobileLink.transform.localPosition = p_joint.transform.localPosition;
            mobileLink.transform.localRotation = p_joint.transform.localRotation;
            mobileLink.transform.position = p_joint.transform.position;
            mobileLink.transform.rotation = p_joint.transform.rotation;
            mobileLink.transform.localScale = p_joint.transform.localScale;
            
            // The "_rudder" body carries a revolute joint that hangs from the helical joint's
            // parent body, turns about the helical axis, and is placed at the helical center.
            var intermediateForNonMobileLink = new GameObject();
            intermediateForNonMobileLink.AddComponent<XdeRigidBody>();
            intermediateForNonMobileLink.name                    = p_joint.name + "_rudder";
            intermediateForNonMobileLink.transform.parent        = p_joint.transform.parent;
            intermediateForNonMobileLink.transform.localPosition = p_joint.transform.localPosition;
            intermediateForNonMobileLink.transform.localRotation = p_joint.transform.localRotation;
            intermediateForNonMobileLink.transform.position = p_joint.transform.position;
            intermediateForNonMobileLink.transform.rotation = p_joint.transform.rotation;
            intermediateForNonMobileLink.transform.localScale = Vector3.one;

            // The clone gets a translational mapped joint driven by the rudder's hinge, which
            // GetTypeJoint writes as a prismatic joint with a mimic element.
            var mappedJoint      = mobileLink.AddComponent<XdeMappedJoint>();
            var virtualRevJoint= intermediateForNonMobileLink.AddComponent<XdeHingeJoint>();
            intermediateForNonMobileLink.transform.position += helicalJoint.center;
            virtualRevJoint.parentBody = helicalJoint.parentBody;
            virtualRevJoint.configurationTransform = intermediateForNonMobileLink.transform;
            virtualRevJoint.center                 = Vector3.zero;
            virtualRevJoint.axis                   = helicalJoint.axis;
            
            
            mappedJoint.parentBody        = intermediateForNonMobileLink.GetComponent<XdeRigidBody>();
            mappedJoint.configurationTransform = mobileLink.transform;
            mappedJoint.axis                   = helicalJoint.axis;
            mappedJoint.center                 = helicalJoint.center;
            
            mappedJoint.mappedType = xde_types.core.mapped_joint_type.mj_translational;
            
            mappedJoint.controllingJoint = virtualRevJoint;
            // The multiplier is the lead times a fixed factor: a lead of 100 gives 100 × 0.0001 /
            // 3.14159, about 0.00318. The offset of 1 is written as the mimic offset.
            mappedJoint.scale = (float)helicalJoint.lead * 0.0001f / 3.14159f;
            mappedJoint.offset = 1;
            
            // The hinge joint and its link are written first, so the mimic joint written next
            // refers to a joint already in the file.
            UrdfJoint q2 = ConvertGameObjectToUrdfJoint(intermediateForNonMobileLink);
            CreateJoint(p_robotNode, q2);
            CreateLink(p_robotNode, q2);
            
            UrdfJoint q1 = ConvertGameObjectToUrdfJoint(mobileLink);
            CreateJoint(p_robotNode, q1);
            CreateLink(p_robotNode, q1);

            // Both temporary objects are destroyed once their joints and links are written.
            Object.DestroyImmediate(mobileLink.gameObject);
            Object.DestroyImmediate(intermediateForNonMobileLink.gameObject);
        }

        /// <summary>
        /// Builds the link data for the joint's child: its name, center of mass, mass, inertia, and
        /// one visual per mesh child, with every pose given relative to the joint frame.
        /// </summary>
        private static UrdfLink ConvertJointToUrdfLink(UrdfJoint p_joint)
        {
            Transform          childTransform = p_joint.m_child;
            XdeRigidBody       body           = childTransform.GetComponent<XdeRigidBody>();
            // A parentless temporary object at the child's pose, shifted by the stored center and
            // rotation, stands for the joint frame. With no parent, its local and world values
            // coincide, so the offsets apply in world space.
            UnityEngine.Transform unclonedTransform            = new GameObject().transform;
            unclonedTransform.position = childTransform.position;
            unclonedTransform.rotation = childTransform.rotation;
            if (s_rotationJoint[p_joint.m_child.name] != Quaternion.identity)
            {
                unclonedTransform.localRotation =
                    unclonedTransform.localRotation * s_rotationJoint[p_joint.m_child.name];
            }

            if (s_centerJoint[p_joint.m_child.name] != Vector3.zero)
            {
                unclonedTransform.localPosition += s_centerJoint[p_joint.m_child.name];
            }

            //Needs to be recomputed because of (joint -> child) offset that can affect it
            bool comProvided = false;
            if (body != null)
            {
                comProvided    = body.overwriteCOG;
            }
            UrdfLink urdfLink = new UrdfLink
                                {
                                    m_linkName           = p_joint.m_child.name,
                                    m_comProvided        = comProvided
                                };
            if (urdfLink.m_comProvided)
            {
                // The world center of mass is the child's position plus its rotated local offset,
                // without scale. It is then expressed in the joint frame.
                Vector3 com = childTransform.position + childTransform.rotation * body.centerOfGravity;

                urdfLink.m_com =
                    ConvertPositionChildToLocalParentCoordinate(unclonedTransform.transform, com);
            }

            //For each parts of the joint which is a mesh
            foreach (Transform meshChild in GetMeshChildrenOfJoint(p_joint.m_child).ToArray())
            {
                // The visual path is the link name, "_", and the mesh object's name, then made
                // unique against the visuals already on the link.
                UrdfLink.Visual subLink = new UrdfLink.Visual(urdfLink)
                {
                    visualPath =  urdfLink.m_linkName + "_" + meshChild.name
                };
                CheckVisualPath(subLink);
                urdfLink.m_visuals.Add(subLink);
                MeshFilter meshFilter = meshChild.GetComponent<MeshFilter>();
                // A child without a usable mesh gets NULL geometry and registers nothing for
                // export.
                if (meshFilter != null && meshFilter.sharedMesh != null)
                {
                    subLink.visualUrdfGeometry = ConvertGeometryToUrdfGeometry(meshFilter.sharedMesh);
                    // Only the first mesh for a given path is kept for export.
                    if (!m_meshesToExport.ContainsKey(subLink.visualPath)) m_meshesToExport.Add(subLink.visualPath, meshFilter.sharedMesh);
                }
                else
                {
                    subLink.visualUrdfGeometry = UrdfContext.UrdfGeometry.NULL;
                }

                subLink.isVisualPrimitive = (subLink.visualUrdfGeometry != UrdfContext.UrdfGeometry.MESH);

                MeshRenderer meshRenderer = meshChild.GetComponent<MeshRenderer>();
                
                // The material and the pose are filled in only when the renderer has a shared
                // material.
                if (meshRenderer != null && meshRenderer.sharedMaterial != null)
                {
                    subLink.linkMat = meshRenderer.sharedMaterial;
                    Transform t = meshRenderer.transform;
                    subLink.visualTransform.Translation = ConvertPositionChildToLocalParentCoordinate(unclonedTransform.transform, meshChild.position);
                    // The rotation relative to the joint frame comes back in degrees and is stored
                    // in radians.
                    subLink.visualTransform.Rotation    = ConvertRotationChildToLocalRotationParent(unclonedTransform.transform.rotation , meshChild.rotation)*Mathf.Deg2Rad;
                    // The scale is the mesh object's local scale, not its world scale, and it
                    // drives the primitive sizes.
                    subLink.visualTransform.Scale       = t.localScale;
                }
            }

            // The temporary frame is no longer needed once all poses are computed.
            Object.DestroyImmediate(unclonedTransform.gameObject);

            urdfLink.m_linkName      = p_joint.m_child.name;
            urdfLink.m_robotName     = s_robotName;
            urdfLink.m_transform     = childTransform;
            if (body != null)
            {
                // The importer always sets the mass (1 when the file gives none), so it is always
                // written.
                urdfLink.m_massProvided      = true;
                urdfLink.m_mass              = body.mass;
                urdfLink.m_inertiaProvided   = body.customMomentsOfInertia;
                if (urdfLink.m_inertiaProvided)
                {
                    urdfLink.m_inertia       = new double[6];
                    // The full matrix when one is defined, else the one the moments and axes give,
                    // as the body's upload to the server reads them.
                    var inertia = RalmeTor.Core.Component.UCRigidBody.InertiaMatrix(body);
                    // The y and z entries are swapped the same way ConvertVector3ToString swaps
                    // axes: iyy comes from m33, izz from m22, ixy from m13 and ixz from m12.
                    urdfLink.m_inertia[0] = inertia.m11;
                    urdfLink.m_inertia[1] = inertia.m13;
                    urdfLink.m_inertia[2] = inertia.m12;
                    urdfLink.m_inertia[3] = inertia.m33;
                    urdfLink.m_inertia[4] = inertia.m23;
                    urdfLink.m_inertia[5] = inertia.m22;
                }
            }
            
            return urdfLink;
        }
        /// <summary>
        /// Changes the path until no visual already on the parent link has the same one: "arm_body"
        /// becomes "arm_body01", then "arm_body02", and from 10 on it has no padding, as in
        /// "arm_body10". The suffix is always added to the original path, never stacked.
        /// </summary>
        private static void CheckVisualPath(UrdfLink.Visual p_visual)
        {
            int i = 1;
            string l_visualPath = p_visual.visualPath;
            while (p_visual.parentLink.m_visuals.Any(l_otherVisual => (l_otherVisual.visualPath.CompareTo(p_visual.visualPath)==0)))
            {
                if (i<10) p_visual.visualPath = l_visualPath + "0" + i.ToString();
                else p_visual.visualPath = l_visualPath + i.ToString();
                i++;
            }
        }

        /// <summary>
        /// The base joint is attached to the root; every other joint is attached to its parent
        /// body's transform. Type-specific values and the origin are then filled in.
        /// </summary>
        private static UrdfJoint ConvertGameObjectToUrdfJoint(GameObject p_gameObject)
        {
            XdeJoint       jointComponent = p_gameObject.GetComponent<XdeJoint>();
            UrdfJoint      urdfJoint      = new UrdfJoint
                                            {
                                                m_child = p_gameObject.transform
                                            };

            if (p_gameObject == s_base)
            {
                urdfJoint.m_parent = s_root.transform;
            }
            else
            {
                urdfJoint.m_parent = jointComponent.parentBody.transform;
            }

            GetSpecificAttribute(urdfJoint, jointComponent);
            return urdfJoint;
        }


        /// <summary>
        /// Decides by mesh name only. Unity's built-in primitive names map to URDF primitives, with
        /// a capsule approximated as a cylinder, and any other name becomes a mesh for STL export.
        /// </summary>
        private static UrdfContext.UrdfGeometry ConvertGeometryToUrdfGeometry(Mesh p_meshFilter)
        {
            if (p_meshFilter.name == "Cube")
            {
                return UrdfContext.UrdfGeometry.BOX;
            }

            if (p_meshFilter.name == "Cylinder")
            {
                return UrdfContext.UrdfGeometry.CYLINDER;
            }   
            
            if (p_meshFilter.name == "Capsule")
            {
                return UrdfContext.UrdfGeometry.CYLINDER;
            }

            if (p_meshFilter.name == "Sphere")
            {
                return UrdfContext.UrdfGeometry.SPHERE;
            }

            return UrdfContext.UrdfGeometry.MESH;
        }


        /// <summary>
        /// Returns the type of the first matching joint class; objects without a joint, and types
        /// not listed, become "fixed". A mapped joint is revolute only when it is rotational.
        /// </summary>
        private static string GetTypeJoint(GameObject p_part)
        {
            XdeJoint jointComponent = p_part.GetComponent<XdeJoint>();

            if (jointComponent is XdeFixedJoint)
            {
                return "fixed";
            }

            if (jointComponent is XdePrismaticJoint)
            {
                return "prismatic";
            }

            if (jointComponent is XdeHingeJoint)
            {
                return "revolute";
            }

            if (jointComponent is XdeMappedJoint mappedJoint)
            {
                if (mappedJoint.mappedType == xde_types.core.mapped_joint_type.mj_rotational)
                {
                    return "revolute";
                }

                return "prismatic";
            }

            if (jointComponent is XdeFreeJoint)
            {
                return "floating";
            }

            if (jointComponent is XdeWeldableJoint)
            {
                return "fixed";
            }

            if (jointComponent is XdeBallJoint)
            {
                return "revolute";
            }

            if (jointComponent is XdeHelicalJoint)
            {
                return "prismatic";
            }

            return "fixed";
        }

        /// <summary>
        /// Resets this name's center and rotation, then refills them together with the limits,
        /// dynamics and mimic from the joint type, and finally computes the origin. The reset also
        /// creates entries for temporary objects that InitJoints never saw.
        /// </summary>
        private static void GetSpecificAttribute(UrdfJoint p_urdfJoint, XdeJoint p_xdeJoint)
        {
            s_centerJoint[p_xdeJoint.name] = Vector3.zero;
            s_rotationJoint[p_xdeJoint.name] = Quaternion.identity;
  
            // Velocity and effort come from the optional parameters component, and default to 0
            // when it is absent.
            if (p_xdeJoint.gameObject.TryGetComponent(out XdeUnitJointAdditionalParameters parameters))
            {
                p_urdfJoint.m_speed  = (float)parameters.maxVelocity;
                p_urdfJoint.m_effort = (float)parameters.maxTorque;
            }else {
                p_urdfJoint.m_speed = 0;
                p_urdfJoint.m_effort = 0;
            }

 
            if (p_xdeJoint is XdePrismaticJoint priJoint)
            {
                s_centerJoint[priJoint.name] = priJoint.center; 
                // Every axis is negated and normalized before being written.
                p_urdfJoint.m_axis        = Vector3.Normalize(-priJoint.axis);
                p_urdfJoint.m_hasLower    = priJoint.useMin;
                p_urdfJoint.m_lower       = priJoint.minValue;
                p_urdfJoint.m_hasUpper    = priJoint.useMax;
                p_urdfJoint.m_upper       = priJoint.maxValue;
                p_urdfJoint.m_friction    = priJoint.dryFriction;
                p_urdfJoint.m_damping     = priJoint.damping;
                p_urdfJoint.m_mimicJoint  = null;
                p_urdfJoint.m_mimicMultiplier = 0;
                p_urdfJoint.m_mimicOffset = 0;
                p_urdfJoint.m_speed       = 0;
                p_urdfJoint.m_effort      = 0;

            }
            else if (p_xdeJoint is XdeHingeJoint revJoint)
            {
                // Recomputed here because the entries were reset above.
                RecalculateHingeCenter(revJoint);
                RecalculateHingeRotation(revJoint);
                p_urdfJoint.m_axis        = Vector3.Normalize(-revJoint.axis);
                p_urdfJoint.m_hasLower    = revJoint.useMin;
                // Hinge limits are in degrees and become radians; prismatic and helical limits are
                // written as they are.
                p_urdfJoint.m_lower       = revJoint.minValue * Mathf.Deg2Rad;
                p_urdfJoint.m_hasUpper    = revJoint.useMax;
                p_urdfJoint.m_upper       = revJoint.maxValue * Mathf.Deg2Rad;
                p_urdfJoint.m_friction    = revJoint.dryFriction;
                p_urdfJoint.m_damping     = revJoint.damping;
                p_urdfJoint.m_mimicJoint  = null;
                p_urdfJoint.m_mimicMultiplier = 0;
                p_urdfJoint.m_mimicOffset = 0;
                
            }
            else if (p_xdeJoint is XdeMappedJoint mapJoint)
            {
                s_centerJoint[mapJoint.name] = mapJoint.center;

                p_urdfJoint.m_axis        = Vector3.Normalize(-mapJoint.axis);
                // The mimic target is the controlling joint's object or, when there is none, the
                // parent body.
                p_urdfJoint.m_mimicJoint  =  mapJoint.controllingJoint == null ? mapJoint.parentBody.transform : mapJoint.controllingJoint.transform;
                p_urdfJoint.m_mimicMultiplier = mapJoint.scale;
                p_urdfJoint.m_mimicOffset = mapJoint.offset;
                if (mapJoint.controllingJoint is XdePrismaticJoint prismBase)
                {
                    p_urdfJoint.m_axis        = Vector3.Normalize(-mapJoint.axis);
                    p_urdfJoint.m_hasLower    = prismBase.useMin;
                    // The fallback bound is used only with its flag off, and CreateJoint never
                    // writes a bound whose flag is off.
                    p_urdfJoint.m_lower       = prismBase.useMin ? prismBase.minValue : -100;
                    p_urdfJoint.m_hasUpper    = prismBase.useMax;
                    p_urdfJoint.m_upper       = prismBase.useMax ? prismBase.maxValue : 100;
                    p_urdfJoint.m_friction    = prismBase.dryFriction;
                    p_urdfJoint.m_damping     = prismBase.damping;
                }

                if (mapJoint.controllingJoint is XdeHingeJoint revJointBase)
                {
                    p_urdfJoint.m_hasLower    = revJointBase.useMin;
                    p_urdfJoint.m_lower       = revJointBase.useMin ? revJointBase.minValue * Mathf.Deg2Rad : -3.14159f;
                    p_urdfJoint.m_hasUpper    = revJointBase.useMax;
                    p_urdfJoint.m_upper       = revJointBase.useMax ? revJointBase.maxValue * Mathf.Deg2Rad : 3.14159f;
                    p_urdfJoint.m_friction    = revJointBase.dryFriction;
                    p_urdfJoint.m_damping     = revJointBase.damping;
                }
            }
            else if (p_xdeJoint is XdeHelicalJoint helJoint)
            {
                s_centerJoint[helJoint.name] = helJoint.center;

                p_urdfJoint.m_axis        = Vector3.Normalize(-helJoint.axis);
                p_urdfJoint.m_hasLower    = helJoint.useMin;
                p_urdfJoint.m_lower       = helJoint.minValue;
                p_urdfJoint.m_hasUpper    = helJoint.useMax;
                p_urdfJoint.m_upper       = helJoint.maxValue;
                p_urdfJoint.m_friction    = helJoint.dryFriction;
                p_urdfJoint.m_damping     = helJoint.damping;
                p_urdfJoint.m_mimicJoint  = null;
                p_urdfJoint.m_mimicMultiplier = 0;
                p_urdfJoint.m_mimicOffset = 0;
            }
            else if (p_xdeJoint is XdeBallJoint ballJoint)
            {
                s_centerJoint[ballJoint.name] = ballJoint.center;
                
                // A ball joint gets no axis and a damping of 1; CreateUrdfBallJoint then sets the
                // axis of each joint in its chain.
                p_urdfJoint.m_axis        = Vector3.zero;
                p_urdfJoint.m_hasLower    = false;
                p_urdfJoint.m_lower       = 0;
                p_urdfJoint.m_hasUpper    = false;
                p_urdfJoint.m_upper       = 0;
                p_urdfJoint.m_friction    = 0;
                p_urdfJoint.m_damping     = 1;
                p_urdfJoint.m_mimicJoint  = null;
                p_urdfJoint.m_mimicMultiplier = 0;
                p_urdfJoint.m_mimicOffset = 0;
            }
            else if (p_xdeJoint is XdeFreeJoint || p_xdeJoint is XdeFixedJoint)
            {
                s_centerJoint[p_xdeJoint.name] = Vector3.zero;

                p_urdfJoint.m_axis        = Vector3.zero;
                p_urdfJoint.m_hasLower    = false;
                p_urdfJoint.m_lower       = 0;
                p_urdfJoint.m_hasUpper    = false;
                p_urdfJoint.m_upper       = 0;
                p_urdfJoint.m_friction    = 0;
                p_urdfJoint.m_damping     = 0;
                p_urdfJoint.m_mimicJoint  = null;
                p_urdfJoint.m_mimicMultiplier = 0;
                p_urdfJoint.m_mimicOffset = 0;
            }

            // Must come last, since it reads the center and rotation just stored for this name.
            RecalculateJointTransform(p_urdfJoint);
        }

        private static string ConvertColorToString(Color p_color)
        {
            // Writes "r g b a" with invariant formatting, for example "1 0.5 0 1".
            var stringBuilder = new StringBuilder(p_color.r.ToString(CultureInfo.InvariantCulture.NumberFormat) + " "
                                                                                                                 + p_color.g.ToString(CultureInfo.InvariantCulture.NumberFormat) +
                                                  " " + p_color.b.ToString(CultureInfo.InvariantCulture.NumberFormat) +
                                                  " " + p_color.a.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return stringBuilder.ToString();
        }

        private static string ConvertVector3ToString(Vector3 p_vector)
        {
            // Writes Unity (x, y, z) as "x -z y", so (1, 2, 3) becomes "1 -3 2". It is used for
            // positions, rotation angles and axes alike, and invariant culture keeps "." as the
            // decimal separator.
            var stringBuilder = new StringBuilder(p_vector.x.ToString(CultureInfo.InvariantCulture.NumberFormat) + " "
                                                                                                                 + (-p_vector.z).ToString(CultureInfo.InvariantCulture.NumberFormat) +
                                                  " " + p_vector.y.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return stringBuilder.ToString();
        }

        private static string ConvertGeometryToString(UrdfLink.Visual p_visual)
        {
            // NULL and any unlisted geometry give "none".
            switch (p_visual.visualUrdfGeometry)
            {
                case UrdfContext.UrdfGeometry.BOX:
                    return "box";

                case UrdfContext.UrdfGeometry.CYLINDER:
                    return "cylinder";

                case UrdfContext.UrdfGeometry.SPHERE:
                    return "sphere";

                case UrdfContext.UrdfGeometry.MESH:
                    return "mesh";

                default:
                    return "none";
            }
        }

        private static Vector3 ConvertRotationChildToLocalRotationParent(Quaternion p_parent, Quaternion p_child)
        {
            // Returns the child rotation relative to the parent as Euler angles in degrees, each
            // between 0 and 360 as Unity returns them.
            return (Quaternion.Inverse(p_parent) * p_child).eulerAngles;
        }

       

        private static Vector3 ConvertPositionChildToLocalParentCoordinate(Transform p_parent, Vector3 p_child)
        {
            // The result includes the parent's scale; the temporary frames used in this class have
            // unit scale.
            return p_parent.InverseTransformPoint(p_child);
        }

        private static XdeHingeJoint AddRevoluteJoint(GameObject p_gameObject, GameObject p_parent)
        {
            // Adds a hinge whose parentBody is p_parent's rigid body; callers use the returned
            // component to read that parent back.
            XdeHingeJoint stockedRevJoint = p_gameObject.AddComponent<XdeHingeJoint>();
            stockedRevJoint.parentBody = p_parent.GetComponent<XdeRigidBody>();
            return stockedRevJoint;
        }
        
        /// <summary>
        /// Recalculate the transform of the child according to its center. This new position and rotation
        /// will be used to calculate the rotation and the transform of the child.
        /// The parameters of the request were previously recalculate for the center of the joint.
        /// </summary>
        private static void RecalculateJointTransform(UrdfJoint p_urdfJoint)
        {
            // Rebuilds both frames as parentless temporary objects with their stored offsets, then
            // gives the joint origin as the child frame seen from the parent frame. Both names
            // need entries in the center and rotation maps.
            if (p_urdfJoint.m_parent != null)
            {
                var child = new GameObject();
                child.transform.position = p_urdfJoint.m_child.gameObject.transform.position;
                child.transform.rotation = p_urdfJoint.m_child.gameObject.transform.rotation;

                if (s_centerJoint[p_urdfJoint.m_child.name] != Vector3.zero)
                {
                    child.transform.localPosition += s_centerJoint[p_urdfJoint.m_child.name];
                }

                if (s_rotationJoint[p_urdfJoint.m_child.name] != Quaternion.identity)
                {
                    child.transform.localRotation = child.transform.localRotation * s_rotationJoint[p_urdfJoint.m_child.name];
                }

                var parent = new GameObject(p_urdfJoint.m_parent.name);
                parent.transform.position = p_urdfJoint.m_parent.gameObject.transform.position;
                parent.transform.rotation = p_urdfJoint.m_parent.gameObject.transform.rotation;

                if (s_centerJoint[p_urdfJoint.m_parent.name] != Vector3.zero)
                {
                    parent.transform.localPosition += s_centerJoint[p_urdfJoint.m_parent.name];
                }

                if (s_rotationJoint[p_urdfJoint.m_parent.name] != Quaternion.identity)
                {
                    parent.transform.localRotation = parent.transform.localRotation * s_rotationJoint[p_urdfJoint.m_parent.name];
                }

                p_urdfJoint.m_originPos = ConvertPositionChildToLocalParentCoordinate(
                    parent.transform, child.transform.position);
                p_urdfJoint.m_originRot =
                    ConvertRotationChildToLocalRotationParent(parent.transform.rotation, child.transform.rotation);
                

                // The temporary frames are destroyed once the origin is computed.
                Object.DestroyImmediate(parent);
                Object.DestroyImmediate(child);
            }
            else
            {
                // With no parent, the origin is the child's world pose, with rotation in degrees
                // like the other branch.
                p_urdfJoint.m_originRot = p_urdfJoint.m_child.rotation.eulerAngles;
                p_urdfJoint.m_originPos = p_urdfJoint.m_child.position;
            }
        }

        private static Transform GetReferentialTransform(XdeJoint p_joint)
        {
            // Returns the frame the joint center is given in: configurationTransform when set,
            // else the parent body, else the base. Other joint types use their own transform.
            if (p_joint is XdeHingeJoint revJoint)
            {
                if (revJoint.configurationTransform != null) return revJoint.configurationTransform;
                if (revJoint.parentBody != null) return revJoint.parentBody.transform;
                return s_base.transform; 
            }
            if (p_joint is XdePrismaticJoint priJoint)
            {
                if (priJoint.configurationTransform != null) return priJoint.configurationTransform;
                if (priJoint.parentBody != null) return priJoint.parentBody.transform;
                return s_base.transform; 
            }
            if (p_joint is XdeBallJoint ballJoint)
            {
                if (ballJoint.configurationTransform != null) return ballJoint.configurationTransform;
                if (ballJoint.parentBody != null) return ballJoint.parentBody.transform;
                return s_base.transform; 
            }
            if (p_joint is XdeHelicalJoint helJoint)
            {
                if (helJoint.configurationTransform != null) return helJoint.configurationTransform;
                if (helJoint.parentBody != null) return helJoint.parentBody.transform;
                return s_base.transform; 
            }
            if (p_joint is XdeMappedJoint mapJoint)
            {
                if (mapJoint.configurationTransform != null) return mapJoint.configurationTransform;
                if (mapJoint.parentBody != null) return mapJoint.parentBody.transform;
                return s_base.transform; 
            }

            return p_joint.transform;
        }

        private static void RecalculateHingeCenter(XdeHingeJoint p_joint)
        {
            // Computes the hinge frame from its center and referential, then stores it as a world
            // offset from the joint's position and a rotation relative to the joint's rotation.
            var origTransform = p_joint.transform;
            Vector3 center = p_joint.center;

            xde.unity.math.Displacement frame;

            var referential = GetReferentialTransform(p_joint);
            Vector3 referentialScale = referential.lossyScale;
            
            if (referential != null)
            {
                // The center is divided by the referential's world scale, component by component:
                // scale (2, 2, 2) and center (1, 0, 0) give (0.5, 0, 0).
                center = new Vector3(center.x / referentialScale.x, center.y / referentialScale.y, center.z / referentialScale.z);
                frame = xde.unity.math.Displacement.FromTransformWorld(referential)
                        * new xde.unity.math.Displacement(center);
            }
            else
            {
                var parentPart = UrdfUtils.GetPartParent(origTransform);

                if (parentPart != null)
                {
                    var parentScale = parentPart.lossyScale;
                    center = Vector3.Scale(parentScale, center);

                    frame = xde.unity.math.Displacement.FromTransformWorld(parentPart)
                            * new xde.unity.math.Displacement(center);
                }
                else
                {
                    frame = new xde.unity.math.Displacement(center);
                }
            }

            // A world-space offset, matching how ConvertJointToUrdfLink and
            // RecalculateJointTransform apply it to parentless frames.
            s_centerJoint[p_joint.name] = frame.position - origTransform.position;
            s_rotationJoint[p_joint.name] = Quaternion.Inverse(origTransform.rotation) * frame.rotation;
        }
        private static void RecalculateHingeRotation(XdeHingeJoint p_joint)
        {
            // Adds the turn by referenceAngle and a turn about the hinge axis toward the joint
            // origin. It does nothing when the center coincides with the joint's position.
            if(s_centerJoint[p_joint.name] == Vector3.zero) return;
            // Unit direction from the hinge center back to the joint object's position.
            Vector3 translation = - Vector3.Normalize(s_centerJoint[p_joint.name]);
            var axis = p_joint.transform.localToWorldMatrix.MultiplyVector(p_joint.axis);
            // That direction is projected onto the plane perpendicular to the axis in world space,
            // so only its part around the axis is measured.
            var a_proj = Vector3.ProjectOnPlane(translation, axis).normalized;
            Vector3 a = p_joint.axis.normalized;
            double x = 0; double y = 0; double z = 0;
            var inverseJointTransform = Quaternion.AngleAxis((float) p_joint.referenceAngle, p_joint.axis);
            Quaternion rota = Quaternion.identity;
            // Only positive components of the local axis contribute. For axis (0, 1, 0), only the
            // angle between the joint's right vector and the projection is measured, giving
            // Euler(0, angle, 0).
            if (a.x > 0)
            {
                x = Vector3.Angle(p_joint.transform.forward, a_proj);
                // The x case adds 90 degrees to the measured angle.
                x += 90;
            }
            
            if (a.y > 0)
            {
                y = Vector3.Angle(p_joint.transform.right, a_proj);
            }
            
            if (a.z > 0)
            {
               z = Vector3.Angle(p_joint.transform.up, a_proj);
            }
            rota                              = Quaternion.Euler((float)x*a.x,(float)y*a.y,(float)z*a.z);
            // The referenceAngle rotation is applied before the measured rotation, and the result
            // is normalized after each step.
            s_rotationJoint[p_joint.name]     = Quaternion.Normalize(s_rotationJoint[p_joint.name]*inverseJointTransform);
            s_rotationJoint[p_joint.name]     = Quaternion.Normalize(s_rotationJoint[p_joint.name]*rota);
        }

        /// <summary>
        /// Return all the meshs children of a joint
        /// </summary>
        /// <param name="p_joint"> it is a joint</param>
        /// <returns> it returns the mesh children of one joint.</returns>
        private static IEnumerable<Transform> GetMeshChildrenOfJoint(Transform p_joint)
        {
            // The joint object counts when it has a MeshFilter. Its descendants are gathered depth
            // first, and the descent stops at any object with its own joint.
            List<Transform> children = new List<Transform>();

            if (p_joint.GetComponent<MeshFilter>())
            {
                children.Add(p_joint);
            }

            foreach (Transform child in p_joint)
            {
                children.AddRange(GetMeshChildrenOf(child));
            }

            return children;

        }

        /// <summary>
        /// Return all the mesh children of the parent who are not a joint.
        /// </summary>
        /// <param name="p_parent"> It is a transform.</param>
        /// <returns> It returns the mesh children of one transform.</returns>
        private static IEnumerable<Transform> GetMeshChildrenOf(Transform p_parent)
        {
            List<Transform> children = new List<Transform>();

            // Returning empty for a joint object keeps meshes under nested joints out of this
            // link.
            if (p_parent.GetComponent<XdeJoint>())
            {
                return children;
            }

            if (p_parent.GetComponent<MeshFilter>())
            {
                children.Add(p_parent);
            }

            foreach (Transform child in p_parent)
            {
                // Children carrying a joint are skipped before recursing, so their subtrees are
                // left for their own links.
                if (!child.GetComponent<XdeJoint>())
                {
                    children.AddRange(GetMeshChildrenOf(child));
                }
            }

            return children;
        }
    }
}
