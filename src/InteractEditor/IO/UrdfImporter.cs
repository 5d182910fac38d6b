using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using Interact;
using Interact.Helpers;
using Interact.Physic;
using Interact.Simulation;

using InteractEditor.Simulation;
using InteractEditor.UI;

using Octopcl;

using UnityEditor;

using UnityEngine;

using xde.unity.math;
using xde.unity.utils;

using xde_types.core;

using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Core.Collision;

using Object = UnityEngine.Object;

namespace InteractEditor.IO
{
    public class UrdfImporter
    {
        /// <summary>
        /// s'incrémente à chaque parsing d'un matériaux, permet de s'assurer que chaque material ai un nom différent si pas de nom renseigné dans l'urdf
        /// </summary>
        private int m_colorCount = 0;

        /// <summary>
        /// Le nombre de liens importé d'un URDF.
        /// Une fois la méthode ImportUrdfFile appelée, il renvoit le nombre de liens présents dans le modèle URDF.
        /// </summary>
        internal int UrdfLinksToImportCount { get; private set; }

        /// <summary>
        /// Le nombre de joints importé d'un URDF.
        /// Une fois la méthode ImportUrdfFile appelée, il renvoit le nombre de joints présents dans le modèle URDF.
        /// </summary>
        internal int UrdfJointsToImportCount { get; private set; }

        /// <summary>
        /// Charge un fichier URDF à partir d'un chemin. Le méthode de haut niveau pour l'appel.
        /// </summary>
        /// <param name="p_filePath">
        /// Le chemin vers le fichier urdf à importer.
        /// </param>
        public void ImportUrdfFile(string p_filePath)
        {
            // Everything that follows reads and fills this one context, so it has to be created
            // from the path before parsing starts.
            var context = new UrdfContext(p_filePath);

            if (ParseUrdfFile(context))
            {
                try
                {
                    // Order matters here. Physicalize first adds the joint components to each
                    // child. That way the GetComponent checks in ConfigureUrdfBody find them and
                    // only add an XdeFixedJoint to links that no joint has reached.
                    // ConfigureUrdfJoints then works on bodies whose parent links already exist.
                    PhysicalizeUrdfJoints(context);
                    ConfigureUrdfBody(context);
                    ConfigureUrdfJoints(context);

                    // The counts are taken before RemoveRoot, so they include the virtual links it
                    // is about to destroy.
                    UrdfLinksToImportCount = context.UrdfLinksToImport.Count;
                    UrdfJointsToImportCount = context.UrdfJointsToImport.Count;

                    RemoveRoot(context);
                }
                catch (FileNotFoundException missingMesh)
                {
                    Debug.LogError($"{missingMesh.FileName}: {missingMesh.Message}");
                    // The error is logged here and rethrown, so the caller still sees the missing
                    // mesh. The finally block below still clears the progress bar.
                    throw;
                }
                finally
                {
                    EditorUtility.ClearProgressBar();

                    // The counter is reset so the generated names restart at color0 on the next
                    // import. Otherwise a second import would keep counting up.
                    m_colorCount = 0;
                    context.Materials.Clear();
                    context.Progress = 0f;
                }
            }
            else
            {
                Debug.LogError("Cannot parse File : "+p_filePath);
            }
        }

        /// <summary>
        /// Déserialise les données d'un fichier urdf dans un UrdfContext
        /// </summary>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        /// <returns>
        /// True si il y a eu un ou plusieurs robots de définit dans le fichier urdf
        /// </returns>
        internal bool ParseUrdfFile(UrdfContext p_context)
        {
            // An empty path or a missing file returns false before the link and joint lists are
            // cleared. In that case the context keeps whatever it held before.
            if (p_context.UrdfFile.Length == 0 || File.Exists(p_context.UrdfFile) == false)
            {
                return false;
            }

            p_context.UrdfLinksToImport.Clear();
            p_context.UrdfJointsToImport.Clear();

            // parse the XML file to extract data for each robot
            var doc = new XmlDocument();
            doc.Load(p_context.UrdfFile);

            //Récupère en 1er tout les matériaux
            ParseMaterials(doc, p_context);

            // One file may hold several robot elements. Each one gets its own root GameObject, and
            // its link and joint keys are prefixed with its name.
            var nodes = doc.GetElementsByTagName("robot");

            for (var i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                var robotName = ParseString(node, "name");

                // create the game object that will be the root of the robot
                var robotRoot = new GameObject(robotName);
                p_context.ImportedRobots.Add(robotRoot);
                Undo.RegisterCreatedObjectUndo(robotRoot, robotName);
                // Each new root is selected in turn, so the last robot in the file ends up
                // selected.
                Selection.activeGameObject = robotRoot;

                ParseLinks(node, robotRoot, p_context);
                // Joints must be parsed after links. ParseLinkObject resolves parent and child by
                // looking them up in UrdfLinksToImport, and that lookup returns null for a link
                // not yet registered.
                ParseJoints(node, robotRoot, p_context);
            }

            // The result is true as soon as one robot element exists, even if it has no links or
            // joints.
            return nodes.Count > 0;
        }

        /// <summary>
        /// Déserialise les données des marterials d'un fichier urdf dans UrdfContext
        /// </summary>
        /// <param name="p_doc">
        /// Le document sur le quel on va travailler
        /// </param>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private void ParseMaterials(XmlDocument p_doc, UrdfContext p_context)
        {

            // "//material" also matches material elements nested inside visuals. Only the named
            // ones with children are kept here. The inline, unnamed colors are handled in
            // ParseLinks.
            foreach (XmlNode XmlNode in p_doc.SelectNodes("//material"))
            {
                if (XmlNode.Name == "material")
                {
                    
                    string xMaterialName = ParseString(XmlNode, "name");

                    //On ajoute un materiaux que si il est renseigné dans l'urdf 
                    if (!string.IsNullOrEmpty(xMaterialName))
                    {
                        string name = xMaterialName;

                        // When several elements share a name, the first definition wins and later
                        // ones are ignored.
                        if (XmlNode.HasChildNodes && !p_context.Materials.ContainsKey(name))
                        {
                            // ParseVector reads only the first three of the four rgba values, so
                            // alpha is dropped and the Color is built opaque.
                            Vector3 color = ParseVector(XmlNode["color"], "rgba");
                            Material mat = new Material(Shader.Find("LS/Standard Triplanar with Cut"));
                            mat.name = name;
                            mat.color = new Color(color[0], color[1], color[2]);
                            p_context.Materials.Add(name, mat);
                        }

                    }


                }
            }

        }

        private List<XmlNode> ConvertNodeListToArray(XmlNodeList nodes)
        {
            List<XmlNode> nodesList = new List<XmlNode>();
            foreach (XmlNode node in nodes)
            {
                nodesList.Add(node);
            }
            return nodesList;
        }

        /// <summary>
        /// This reorders the link nodes using the (parent, child) pairs of every joint that is not
        /// inside a transmission element. Links named in no joint are only moved when a neighbour
        /// is moved around them. The list passed in is modified in place as well as returned.
        /// </summary>
        private XmlNode[] SortLinkNodesList(XmlNode robotNode_, List<XmlNode> linkNodes_)
        {

            XmlNodeList jointsNodes = (robotNode_ as XmlElement).GetElementsByTagName("joint");

            var parentChildLinkNames = new List<KeyValuePair<string, string>>();

            for (int i = 0; i < jointsNodes.Count; i++)
            {
                var jointNode = jointsNodes[i];

                // if it's not inside a <transmission> element
                if (jointNode.ParentNode.Name != "transmission")
                {
                    var key = "link";

                    var parentLinkName = ParseString(jointNode["parent"], key);
                    var childLinkName = ParseString(jointNode["child"], key);

                    parentChildLinkNames.Add(new KeyValuePair<string, string>(parentLinkName, childLinkName));
                    
                }
            }

            foreach (var parentChild in parentChildLinkNames)
            {
                for (int i = 0; i < linkNodes_.Count; i++)
                {
                    XmlNode node = linkNodes_[i];
                    string linkName = ParseString(node, "name");

                    if (linkName.CompareTo(parentChild.Key) == 0)
                    {
                        int indexChild = GetIndexOfLink(linkNodes_, parentChild.Value);
                        // The child is moved only when it does not already sit right after its
                        // parent. Its index is looked up again after the RemoveAt, because the
                        // removal shifts every later position by one.
                        if(i != indexChild - 1)
                        {
                            XmlNode child = linkNodes_[indexChild];
                            linkNodes_.RemoveAt(indexChild);
                            int indexParent = GetIndexOfLink(linkNodes_, parentChild.Key);
                            if(indexParent != -1)
                            {
                                linkNodes_.Insert(indexParent, child);
                            }
                        }
                    } else if (linkName.CompareTo(parentChild.Value) == 0){
                        int indexParent = GetIndexOfLink(linkNodes_, parentChild.Key);
                        // When the parent is not found, indexParent is -1, and the range check
                        // skips the move.
                        if(i != indexParent + 1 && indexParent < linkNodes_.Count && indexParent >= 0)
                        {
                            XmlNode parent = linkNodes_[indexParent];
                            linkNodes_.RemoveAt(indexParent);
                            linkNodes_.Insert(GetIndexOfLink(linkNodes_, parentChild.Value), parent);
                        }

                    }
                }
            }

            return linkNodes_.ToArray();
        }

        private int GetIndexOfLink(List<XmlNode> linkNodes_, string linkName_)
        {
            for (int i = 0; i < linkNodes_.Count; i++)
            {
                var name = ParseString(linkNodes_[i], "name");
                if (name == linkName_)
                {
                    return i;
                }
            }
            // -1 means no link with that name. Callers must check for it before indexing the list.
            return -1;
        }

        /// <summary>
        /// Déserialise les données d'un lien d'un fichier urdf dans URDFContext
        /// </summary>
        /// <param name="p_robotNode">
        /// Le noeud sur le quel on va travailler
        /// </param>
        /// <param name="p_robotRoot">
        /// l'objet sur le quel les données du lien vont se charger
        /// </param>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private void ParseLinks(XmlNode p_robotNode, GameObject p_robotRoot, UrdfContext p_context)
        {
            List<XmlNode> nodesList = ConvertNodeListToArray((p_robotNode as XmlElement).GetElementsByTagName("link"));
            // The links are sorted before GameObjects are created, so the order of creation and of
            // UrdfLinksToImport follows the joint structure rather than the file order.
            XmlNode[] nodes = SortLinkNodesList(p_robotNode, nodesList);

            // This is overwritten for each robot, so with several robots the progress bar uses the
            // link count of the last one parsed.
            p_context.MaxProgress = nodes.Length;

            for (var i = 0; i < nodes.Length; i++)
            {
                var node = nodes[i];
                var name = ParseString(node, "name");

                var urdfJoint = new UrdfLink();
                urdfJoint.m_linkName = name;
                urdfJoint.m_robotName = p_robotRoot.name;

                var go = new GameObject(name);
                go.transform.parent = p_robotRoot.transform;

                urdfJoint.m_transform = go.transform;
                // A link element with no child nodes becomes virtual. It still gets a GameObject,
                // but no mass or visuals are read for it. RemoveRoot may delete it later.
                urdfJoint.m_isVirtual = node.HasChildNodes == false;

                if (urdfJoint.m_isVirtual == false)
                {
                    //INERTIAL
                    var inertialNode = node["inertial"];
                    if (inertialNode != null)
                    {
                        // mass
                        urdfJoint.m_massProvided = inertialNode["mass"] != null;
                        if (urdfJoint.m_massProvided)
                        {
                            // si mass est renseigné dans L urdf, on charge cette mass sinon on laisse celle déjà inscrite
                            urdfJoint.m_mass = ParseDouble(inertialNode["mass"], "value");
                        }

                        // Centre de masse ?
                        var originNode = inertialNode["origin"];
                        urdfJoint.m_comProvided = originNode != null;
                        if (urdfJoint.m_comProvided)
                        {
                            urdfJoint.m_com = UrdfToUnityPosition(ParseVector(originNode, "xyz"));
                        }

                        //INERTIA
                        // Matrice d'inertia

                        urdfJoint.m_inertiaProvided = inertialNode["inertia"] != null;
                        if (urdfJoint.m_inertiaProvided)
                        {
                            double ixx = ParseDouble(inertialNode["inertia"], "ixx");
                            double ixy = ParseDouble(inertialNode["inertia"], "ixy");
                            double ixz = ParseDouble(inertialNode["inertia"], "ixz");
                            double iyy = ParseDouble(inertialNode["inertia"], "iyy");
                            double iyz = ParseDouble(inertialNode["inertia"], "iyz");
                            double izz = ParseDouble(inertialNode["inertia"], "izz");
                            // The terms are reordered for Unity's axes, where Unity y is URDF z.
                            // Unity m12 (x,y) therefore takes ixz, m22 takes izz and m33 takes
                            // iyy. Signs are kept as they are in the file.
                            urdfJoint.m_inertia = new double[] { ixx, ixz, ixy, izz, iyz, iyy };
                        }
                    }


                    // VISUAL
                    foreach (XmlNode visualNode in(node as XmlElement).GetElementsByTagName("visual"))
                    {
                        UrdfLink.Visual visual = new UrdfLink.Visual(urdfJoint);
                        urdfJoint.m_visuals.Add(visual);

                        //GEOMETRY
                        var geometry = visualNode["geometry"];
                        if (geometry != null)
                        {
                            // When the geometry element holds none of the known shapes, the type
                            // is NULL. It is then flagged as a primitive, and ConfigureUrdfBody's
                            // default case turns it into a sphere.
                            visual.visualUrdfGeometry = ParseType(geometry);

                            if (visual.visualUrdfGeometry == UrdfContext.UrdfGeometry.MESH)
                            {
                                visual.visualPath = ParseString(geometry["mesh"], "filename");
                                visual.ext = Path.GetExtension(visual.visualPath);
                            }
                            else
                            {
                                visual.isVisualPrimitive = true;
                            }

                            switch (visual.visualUrdfGeometry)
                            {
                                case UrdfContext.UrdfGeometry.BOX:
                                    Vector3 boxDimension = ParseVector(geometry["box"], "size");
                                    visual.visualTransform.Scale = UrdfToUnityScale(boxDimension);
                                    break;

                                // le scale de blender ne prends pas en compte les valeurs X et Y, ces valeurs sont remplacées par le multiple de Z.
                                case UrdfContext.UrdfGeometry.CYLINDER:
                                    float radius = ParseFloat(geometry["cylinder"], "radius");
                                    float length = ParseFloat(geometry["cylinder"], "length");

                                    // Unity's built-in cylinder is 1 unit wide and 2 units tall,
                                    // so the height factor is length/2. For example, radius 0.1
                                    // and length 0.4 give 0.2, 0.2, 0.2 before the axis swap.
                                    visual.visualTransform.Scale = UrdfToUnityScale(new Vector3(radius * 2, radius * 2, length / 2));
                                    break;

                                case UrdfContext.UrdfGeometry.SPHERE:
                                    float sphereradius = ParseFloat(geometry["sphere"], "radius");
                                    // Unity's built-in sphere has a diameter of 1, so the scale is
                                    // the diameter. A radius of 0.05 gives a uniform scale of 0.1.
                                    visual.visualTransform.Scale = UrdfToUnityScale(Vector3.one * sphereradius * 2);

                                    break;
                            }

                            var originNode = visualNode["origin"];
                            if (originNode != null)
                            {
                                var xyz = ParseVector(originNode, "xyz");
                                var rpy = ParseVector(originNode, "rpy");
                                visual.visualTransform.Translation = UrdfToUnityPosition(xyz);
                                visual.visualTransform.Rotation = UrdfToUnityRotation(rpy);
                            }

                        }
                        else
                        {
                            // An empty path makes ParsePath return null without triggering the
                            // missing-file exception in ConfigureUrdfBody.
                            visual.visualPath = "";
                        }

                        // MATERIAL
                        XmlNode xMaterialNode = visualNode["material"];
                        if (xMaterialNode != null) //ajoute un materiaux de base
                        {
                            string xMaterialName = ParseString(xMaterialNode, "name");
                            // A named reference only links to a material that ParseMaterials
                            // registered from the file. A missing name only logs a warning and
                            // leaves linkMat unset.
                            if (xMaterialName != "")
                            {
                                if (p_context.Materials.ContainsKey(xMaterialName))
                                {
                                    visual.linkMat = p_context.Materials[xMaterialName];
                                }
                                else
                                {
                                    Debug.LogWarning("Material named " + xMaterialName + " is not initialized");
                                }
                            }else if (xMaterialNode.HasChildNodes)
                            {
                                bool isAlreadyExist = false;
                                Vector3 color = ParseVector(xMaterialNode["color"], "rgba");
                                Color newColor = new Color(color[0], color[1], color[2]);


                                var mat = new Material(Shader.Find("LS/Standard Triplanar with Cut"));

                                // An inline color reuses any existing material with exactly the
                                // same RGB. If several match, the last one enumerated wins. Only a
                                // new color adds a material named robot_colorN.
                                foreach (KeyValuePair<string, Material> existingMat in p_context.Materials)
                                {
                                    if (existingMat.Value.color == newColor)
                                    {
                                        mat = existingMat.Value;
                                        isAlreadyExist = true;
                                    }
                                }

                                if (!isAlreadyExist)
                                {
                                    mat.name = $"{p_robotRoot.name}_color{m_colorCount}";

                                    mat.color = newColor;
                                    m_colorCount += 1;

                                    p_context.Materials.Add(mat.name, mat);
                                    visual.linkMat = mat;
                                }


                                visual.linkMat = mat;
                            }
                            else
                            {
                                Debug.LogWarning("No reference or color has been specified");
                            }
                        }
                    }
                }

                // Keys take the form "robot/link". If a link name appears twice in one robot, its
                // GameObject is still created, but only the first is registered and reachable by
                // joints.
                if (!p_context.UrdfLinksToImport.ContainsKey(p_robotRoot.name + "/" + name))
                {
                    p_context.UrdfLinksToImport.Add(p_robotRoot.name + "/" + name, urdfJoint);
                }
            }
        }

        /// <summary>
        /// Déserialise les données d'un joint d'un fichier urdf dans URDFContext
        /// </summary>
        /// <param name="p_robotNode">
        /// Le noeud sur le quel on va travailler
        /// </param>
        /// <param name="p_robotRoot">
        /// l'objet sur le quel les données du joint vont se charger
        /// </param>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private void ParseJoints(XmlNode p_robotNode, GameObject p_robotRoot, UrdfContext p_context)
        {
            var nodes = (p_robotNode as XmlElement).GetElementsByTagName("joint");

            for (var i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];

                // if it's not inside a <transmission> element
                if (node.ParentNode.Name != "transmission")
                {
                    // check joint type and call appropriate parser
                    var name = ParseString(node, "name");
                    var type = ParseString(node, "type");

                    // "continuous" is imported as REVOLUTE. Its limits are not read below, because
                    // only "revolute" and "prismatic" look at lower and upper.
                    JointTypes? jointType = null;
                    if (type == "fixed")
                    {
                        jointType = JointTypes.FIXED;
                    }
                    else if (type == "prismatic")
                    {
                        jointType = JointTypes.PRISMATIC;
                    }
                    else if (type == "revolute" || type == "continuous")
                    {
                        jointType = JointTypes.HINGE;
                    }else if (type == "floating")
                    {
                        jointType = JointTypes.FREE;
                    }
                    else if (type == "planar")
                    {
                        jointType = JointTypes.PLANAR;
                    }
                    else
                    {
                        Debug.LogWarning(name + ": this type of joint " + jointType + " is not handled");
                        continue;
                    }

                    var urdfJoint = new UrdfJoint
                    {
                        m_hasLower = false,
                        m_hasUpper = false,

                        m_type = jointType.Value,
                        m_parent = ParseLinkObject(node["parent"], p_robotRoot.name, "link", p_context),
                        m_child = ParseLinkObject(node["child"], p_robotRoot.name, "link", p_context),

                        m_originPos = UrdfToUnityPosition(ParseVector(node["origin"], "xyz")),
                        m_originRot = UrdfToUnityRotation(ParseVector(node["origin"], "rpy")),

                        m_axis = -UrdfToUnityPosition(ParseVector(node["axis"], "xyz")),
                    };


                    //Pour les joints de type révolute et prismatic j'ai ajouté cette petite vérification afin d'éviter les potentiels Exceptions en cas d'erreur
                    if (type == "revolute" || type =="prismatic")
                    {
                        // The limits are tested as raw attribute text first, so a missing or empty
                        // attribute leaves hasLower and hasUpper false. Without this, ParseFloat's
                        // default of 0 would read as a real limit.
                        string lower = node["limit"]?.Attributes?["lower"]?.Value;
                        urdfJoint.m_hasLower = !String.IsNullOrEmpty(lower);

                        //Si le joint de base est de type REVOLUTE et que dans l'urdf le joint de type revolute a bien une valeur "lower" valable
                        if (urdfJoint.m_hasLower)
                        {
                            urdfJoint.m_lower = ParseFloat(node["limit"], "lower");
                        }

                        string upper = node["limit"]?.Attributes?["upper"]?.Value;
                        urdfJoint.m_hasUpper = !String.IsNullOrEmpty(upper);

                        //Si le joint de base est de type REVOLUTE et que dans l'urdf le joint de type revolute a bien une valeur "limit"
                        if (urdfJoint.m_hasUpper)
                        {
                            urdfJoint.m_upper = ParseFloat(node["limit"], "upper");
                        }
                    }

                    // A missing limit element or attribute gives 0 for effort and velocity.
                    urdfJoint.m_effort = ParseFloat(node["limit"], "effort");
                    urdfJoint.m_speed = ParseFloat(node["limit"], "velocity");


                    // Friction and damping are only assigned when the attribute is present.
                    // Otherwise they keep UrdfJoint's own value, and ConfigureUrdfJoints treats
                    // NaN as "not set".
                    if (!String.IsNullOrEmpty(node["dynamics"]?.Attributes?["friction"]?.Value))
                    {
                        urdfJoint.m_friction = ParseFloat(node["dynamics"], "friction");
                    }
                    
                    if (!String.IsNullOrEmpty(node["dynamics"]?.Attributes?["damping"]?.Value))
                    {
                        urdfJoint.m_damping = ParseFloat(node["dynamics"], "damping");
                    }

                    //si le joint à la propriété mimic alors son jopin de type revoulte parent doit être changé en mapped

                    var mimicNode = node["mimic"];

                    if (mimicNode != null)
                    {
                        // The mimic lookup only finds joints already added to UrdfJointsToImport,
                        // which means joints earlier in this robot. It returns the controlling
                        // joint's child transform, not the joint itself.
                        urdfJoint.m_mimicJoint = ParseJointChildObject(mimicNode, p_robotRoot.name, "joint", p_context);
                        urdfJoint.m_mimicMultiplier = ParseFloat(node["mimic"], "multiplier");
                        urdfJoint.m_mimicOffset = ParseFloat(node["mimic"], "offset");
                    }
                    else
                    {
                        urdfJoint.m_mimicJoint = null;
                        // Without mimic, the scale is 1 and the offset is 0, so the mapping leaves
                        // the motion unchanged.
                        urdfJoint.m_mimicMultiplier = 1;
                        urdfJoint.m_mimicOffset = 0;
                    }

                    // Dictionary.Add throws ArgumentException when two joints of one robot share a
                    // name, which aborts the whole parse.
                    p_context.UrdfJointsToImport.Add(p_robotRoot.name + "/" + name, urdfJoint);
                }
            }
        }
        #region INTERNAL METHODS

        /// <summary>
        /// Retourne le type de géométrie
        /// </summary>
        /// <param name="p_geometryNode">
        /// Le noeud sur le quel on va travailler
        /// </param>
        private UrdfContext.UrdfGeometry ParseType(XmlNode p_geometryNode)
        {
            // The shapes are tested in a fixed order. When a geometry holds several, box wins over
            // cylinder, sphere and mesh.
            if (p_geometryNode?["box"] != null)
            {
                return UrdfContext.UrdfGeometry.BOX;
            }

            if (p_geometryNode?["cylinder"] != null)
            {
                return UrdfContext.UrdfGeometry.CYLINDER;
            }

            if (p_geometryNode?["sphere"] != null)
            {
                return UrdfContext.UrdfGeometry.SPHERE;
            }

            if (p_geometryNode?["mesh"] != null)
            {
                return UrdfContext.UrdfGeometry.MESH;
            }
            return UrdfContext.UrdfGeometry.NULL;
        }

        /// <summary>
        /// Parse le chemin (evite d'avoir package:// ou model:// dans l'URL)
        /// </summary>
        /// <param name="p_meshPath">
        /// le chemin de l'objet
        /// </param>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private string ParsePath(string p_meshPath, UrdfContext p_context)
        {

            if (string.IsNullOrEmpty(p_meshPath))
            {
                return null;
            }

            char sep = Path.DirectorySeparatorChar;

            string meshPath;

            if (p_meshPath.StartsWith("package://"))
            {
                meshPath = p_meshPath.Substring(10);
            }
            else if (p_meshPath.StartsWith("model://"))
            {
                meshPath = p_meshPath.Substring(8);
            }
            else
            {
                meshPath = p_meshPath;
            }
            // Forward slashes are converted to the platform separator before the path is combined
            // with directories.
            meshPath = meshPath.Replace('/', sep);


            return RetrievePathFromUrdfFolder(meshPath, p_context);
        }

        private string RetrievePathFromUrdfFolder(string p_relative, UrdfContext p_context)
        {
            return RetrievePath(Directory.GetParent(p_context.UrdfFile).ToString(), p_relative);
        }

        /// <summary>
        /// Retourne le chemin du fichier si il existe dans os arbre en remontant dans tout les dossiers parents 
        /// </summary>
        /// <param name="p_path2Urdf">
        /// chemin de l'urdf de base où l'on commence à aller chercher les fichiers stl
        /// </param>
        /// <param name="p_relative"> 
        /// chemin relatif du fichier 
        /// </param>
        /// <returns>
        /// le chemin une fois trouvé
        /// </returns>
        private string RetrievePath(string p_path2Urdf, string p_relative)
        {
            // The search goes up one directory at a time from the URDF's folder. Example: the URDF
            // is in /ws/robot/urdf and the mesh is robot/meshes/a.stl. The first tries are
            // /ws/robot/urdf/robot/meshes/a.stl and /ws/robot/robot/meshes/a.stl, and the third,
            // /ws/robot/meshes/a.stl, is found.
            string concat = Path.Combine(p_path2Urdf, p_relative);
            if (File.Exists(concat))
            {
                return concat;
            }
            else {
                var parent = Directory.GetParent(p_path2Urdf)?.ToString();
                if(parent == null)
                {
                    // Null means the file system root was reached without a match.
                    // ConfigureUrdfBody turns that into a FileNotFoundException.
                    return null;
                }
                return RetrievePath(parent, p_relative);
            }
        }

        /// <summary>
        /// Retourne la valeur d'une cléf (values : valeur de la cléf, nom de la cléf inscrite dans l'urdf) de type string pour un noeud donné
        /// </summary>
        /// <param name="p_node">
        /// le noeud sur le quel on rend la valeur
        /// </param>
        /// <param name="p_tag">
        /// la cléf a retourner
        /// </param>
        private string ParseString(XmlNode p_node, string p_tag)
        {
            // This returns null when the node, the attribute list or the attribute is missing.
            // Callers compare it to "" or use IsNullOrEmpty.
            return p_node?.Attributes?[p_tag]?.Value;
        }

        /// <summary>
        /// Retourne la valeur d'une cléf (values : valeur de la cléf, nom de la cléf inscrite dans l'urdf) de type Int pour un noeud donné
        /// </summary>
        /// <param name="p_node">
        /// le noeud sur le quel on rend la valeur
        /// </param>
        /// <param name="p_tag">
        /// la cléf a retourner
        /// </param>
        private int ParseInt(XmlNode p_node, string p_tag)
        {
            var value = p_node.Attributes?[p_tag].Value;
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            return int.Parse(value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Retourne la valeur d'une cléf (values : valeur de la cléf, nom de la cléf inscrite dans l'urdf) de type float pour un noeud donné
        /// </summary>
        /// <param name="p_node">
        /// le noeud sur le quel on rend la valeur
        /// </param>
        /// <param name="p_tag">
        /// la cléf a retourner
        /// </param>
        private float ParseFloat(XmlNode p_node, string p_tag)
        {
            // A missing node or attribute gives 0, not NaN. Callers that must tell "absent" from
            // "zero" check the attribute text themselves first.
            var value = p_node?.Attributes?[p_tag]?.Value;
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            try
            {
                // The invariant culture keeps "0.5" parsing the same under locales that use a
                // comma as decimal separator.
                return float.Parse(value, NumberFormatInfo.InvariantInfo);
            }
            catch (OverflowException)
            {
                // On .NET Framework an out-of-range value throws OverflowException. It is clamped
                // to the nearest finite extreme instead, so "1e40" gives float.MaxValue and
                // "-1e40" gives float.MinValue.
                return value.Contains('-') ? float.MinValue : float.MaxValue;
            }
        }

        /// <summary>
        /// Retourne la valeur d'une cléf (values : valeur de la cléf, nom de la cléf inscrite dans l'urdf) de type double pour un noeud donné
        /// </summary>
        /// <param name="p_node">
        /// le noeud sur le quel on rend la valeur
        /// </param>
        /// <param name="p_tag">
        /// la cléf a retourner
        /// </param>
        private double ParseDouble(XmlNode p_node, string p_tag)
        {
            var value = p_node?.Attributes?[p_tag]?.Value;

            if (string.IsNullOrEmpty(value))
            {
                // A missing value gives 0, which for mass later becomes 1 through Max in
                // ConfigureUrdfBody.
                return 0.0f;
            }
            return double.Parse(value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Retourne l'array (séparé par des espaces ) de la valeur d'une cléf (values : valeur de la cléf, nom de la cléf inscrite dans l'urdf) de type float pour un noeud donné 
        /// </summary>
        /// <param name="p_node">
        /// le noeud sur le quel on rend la valeur
        /// </param>
        /// <param name="p_tag">
        /// la cléf a retourner
        /// </param>
        private Vector3 ParseVector(XmlNode p_node, string p_tag)
        {
            var str = p_node?.Attributes?[p_tag]?.Value;
            if (string.IsNullOrWhiteSpace(str))
            {
                return Vector3.zero;
            }

            // Repeated spaces or tabs produce empty entries, which the loops below skip. "1  2\t3"
            // still gives (1, 2, 3). Fewer than three numbers runs past the array and throws
            // IndexOutOfRangeException. Any values after the third are ignored.
            string[] values = str.Split(Sep);

            var result = new Vector3();

            var i = 0;
            while (string.IsNullOrWhiteSpace(values[i]))
            {
                i++;
            }
            result.x = float.Parse(values[i], NumberFormatInfo.InvariantInfo);

            i++;
            while (string.IsNullOrWhiteSpace(values[i]))
            {
                i++;
            }
            result.y = float.Parse(values[i], NumberFormatInfo.InvariantInfo);

            i++;
            while (string.IsNullOrWhiteSpace(values[i]))
            {
                i++;
            }
            result.z = float.Parse(values[i], NumberFormatInfo.InvariantInfo);

            return result;
        }

        /// <summary>
        /// Retourne le GameObject appelé par son nom ([nom_du_robot]/[nom_du_node])
        /// </summary>
        /// <param name="p_node">
        /// le nom du node sur le quel on rend le GameObject
        /// </param>
        /// <param name="p_itemName">
        /// le nom du robot le quel on rend le GameObject
        /// </param>
        /// <param name="p_tag">
        /// la cléf a retourner
        /// </param>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private Transform ParseLinkObject(XmlNode p_node, string p_itemName, string p_tag, UrdfContext p_context)
        {
            // Unlike ParseString, this dereferences p_node directly, so a joint without a parent
            // or child element throws here.
            var name = p_node.Attributes?[p_tag].Value;
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string key = p_itemName + "/" + name;
            if (p_context.UrdfLinksToImport.ContainsKey(key))
            {
                return p_context.UrdfLinksToImport[key].m_transform;
            }

            return null;
        }

        /// <summary>
        /// Retourne le GameObject appelé par son nom ([nom_du_robot]/[nom_du_node])
        /// </summary>
        /// <param name="p_node">
        /// le nom du node sur le quel on rend le GameObject
        /// </param>
        /// <param name="p_itemName">
        /// le nom du robot le quel on rend le GameObject
        /// </param>
        /// <param name="p_tag">
        /// la cléf a retourner
        /// </param>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private Transform ParseJointChildObject(XmlNode p_node, string p_itemName, string p_tag, UrdfContext p_context)
        {
            switch (p_node?.Attributes?[p_tag]?.Value)
            {
                case null:
                case "":
                    return null;

                default:
                    var name = p_itemName + "/" + p_node.Attributes[p_tag].Value;
                    if (p_context.UrdfJointsToImport.ContainsKey(name))
                    {
                        return p_context.UrdfJointsToImport[name].m_child;
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Convertit une position de blender en position Unity
        /// </summary>
        /// <param name="p_v">
        /// La position à convertir
        /// </param>
        private Vector3 UrdfToUnityPosition(Vector3 p_v)
        {
            // URDF is z-up and Unity is y-up, so z becomes y and y becomes -z. URDF (1, 2, 3)
            // becomes Unity (1, 3, -2).
            return new Vector3(p_v.x, p_v.z, -p_v.y);
        }

        /// <summary>
        /// Convertit une rotation de blender en rotation Unity
        /// </summary>
        /// <param name="p_v">
        /// La rotation à convertir
        /// </param>
        private Vector3 UrdfToUnityRotation(Vector3 p_v)
        {
            // Angles are permuted like positions, then converted from radians to degrees for
            // Quaternion.Euler. A roll of 1.5708 gives about 90 on x.
            return new Vector3(p_v.x, p_v.z, -p_v.y) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Convertit un scale de blender en scale Unity
        /// </summary>
        /// <param name="p_v">
        /// Le scale à convertir
        /// </param>
        private Vector3 UrdfToUnityScale(Vector3 p_v)
        {
            // This uses the same permutation as positions, without the sign: a size is never negative.
            return new Vector3(p_v.x, p_v.z, p_v.y);
        }

        /// <summary>
        /// Ajoute aux GameObject du URDFContext un collider ainsi que les components nécessaires à leur physicalisation
        /// </summary>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private void PhysicalizeUrdfJoints(UrdfContext p_context)
        {
            // Only joints that resolved a child are physicalized. A joint with a mimic is built as
            // MAPPED whether it is prismatic or revolute.
            foreach (var urdfJoint in p_context.UrdfJointsToImport.Values)
            {
                if(urdfJoint.m_child == null)
                {
                    continue;
                }
                var child = urdfJoint.m_child.gameObject;
                var type = urdfJoint.m_type;

                switch (type)
                {
                    case JointTypes.FIXED:
                    case JointTypes.PLANAR:
                        PhysicsEditorUtility.Physicalize(child, urdfJoint.m_type);
                        break;
                    case JointTypes.PRISMATIC:
                        PhysicsEditorUtility.Physicalize(child, urdfJoint.m_mimicJoint == null ? urdfJoint.m_type : JointTypes.MAPPED);
                        break;

                    case JointTypes.HINGE:
                        PhysicsEditorUtility.Physicalize(child, urdfJoint.m_mimicJoint == null ? urdfJoint.m_type : JointTypes.MAPPED);
                        break;
                    case JointTypes.FREE:
                        PhysicsEditorUtility.Physicalize(child, urdfJoint.m_type);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// prendre le plus grand
        /// </summary>
        /// <param name="p_a">
        /// un double
        /// </param>
        /// <param name="p_b">
        /// un double
        /// </param>
        private double Max(double p_a, double p_b)
        {
            return p_a > p_b ? p_a : p_b;
        }

        /// <summary>
        /// Ajoute aux GameObject du URDFContext un collider, les components, les boundingBox et définit les visuals des body nécessaire à leur physicalisation
        /// </summary>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private void ConfigureUrdfBody(UrdfContext p_context)
        {
            // The collision group is named after the robot of the first registered link, and every
            // link of every robot gets that one group. First() throws when no link was registered
            // at all.
            string robotName = p_context.UrdfLinksToImport.Values.First()?.m_robotName;

            XdeCollisionGroup collGr;
            if (!string.IsNullOrEmpty(robotName))
            {
                collGr = PhysicsEditorUtility.CreateCollisionGroup(robotName, InteractPhysicsManager.Instance.CollisionRule);
            }
            else
            {
                // With no robot name, the method returns before any body, mass or visual is
                // created.
                return;
            }

            foreach (var urdfJoint in p_context.UrdfLinksToImport.Values)
            {
                if(urdfJoint.m_transform == null)
                {
                    continue;
                }

                if (urdfJoint.m_transform.GetComponent<XdeRigidBody>() == null)
                {
                    urdfJoint.m_transform.gameObject.AddComponent<XdeRigidBody>();
                }

                if (urdfJoint.m_transform.GetComponent<XdeJoint>() == null)
                {
                    urdfJoint.m_transform.gameObject.AddComponent<XdeFixedJoint>();
                }

                // A provided mass below 1 is raised to 1, and a missing mass also gives 1. For
                // example, 0.25 becomes 1.0 and 3.5 stays 3.5.
                RigidBodyManager.SetMassValue(urdfJoint.m_transform, urdfJoint.m_massProvided ? Max(1.0, urdfJoint.m_mass) : 1.0);

                // The flag is set even when it is false, so a body already in the scene goes back
                // to its computed centre of gravity when no origin was given.
                RigidBodyManager.SetOverwriteCog(urdfJoint.m_transform, urdfJoint.m_comProvided);

                if (urdfJoint.m_comProvided)
                {
                    RigidBodyManager.SetCog(urdfJoint.m_transform, urdfJoint.m_com);
                }

                if (urdfJoint.m_inertiaProvided)
                {
                    RigidBodyManager.SetCustomMomentsOfInertia(urdfJoint.m_transform, true);
                    RigidBodyManager.SetDefineFullInertia(urdfJoint.m_transform, true);
                    RigidBodyManager.SetInertiaMatrix(urdfJoint.m_transform, new Matrix3s
                    {
                        m11 = urdfJoint.m_inertia[0],
                        m12 = urdfJoint.m_inertia[1],
                        m13 = urdfJoint.m_inertia[2],
                        m22 = urdfJoint.m_inertia[3],
                        m23 = urdfJoint.m_inertia[4],
                        m33 = urdfJoint.m_inertia[5]
                    });
                }

                foreach (UrdfLink.Visual visual in urdfJoint.m_visuals)
                {

                    var importedPath = ParsePath(visual.visualPath, p_context);
                    // This throws only when the file named a path and the upward search failed.
                    // Primitives have an empty path and pass through.
                    if (!string.IsNullOrEmpty(visual.visualPath) && importedPath == null)
                    {
                        throw new FileNotFoundException(
                            "Visual file not found. Please make sure the name of the root directory of the " +
                            "robot matches the name of the package.", visual.visualPath);
                    }

                    // From here importedPath is never null, so the comparison with "" below is
                    // enough.
                    importedPath = importedPath ?? "";


                    // FileImporting feeds the progress bar text in GameObjectSetup.
                    p_context.FileImporting = importedPath;
                    if (visual.isVisualPrimitive)
                    {
                        switch (visual.visualUrdfGeometry)
                        {
                            case UrdfContext.UrdfGeometry.BOX:
                            GameObject boxObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                            GameObjectSetup(boxObject, p_context, visual, collGr);
                            break;

                            case UrdfContext.UrdfGeometry.CYLINDER:
                                GameObject cylinderObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                                GameObjectSetup(cylinderObject, p_context, visual, collGr);
                                break;

                            // This default also catches the NULL geometry type, so an unrecognised
                            // shape shows up as a sphere.
                            default:
                                GameObject sphereObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                                GameObjectSetup(sphereObject, p_context, visual, collGr);
                                break;
                        }
                    }
                    else
                    {
                        if (importedPath != "")
                        {
                            Import(importedPath, p_context, visual, collGr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Import un fichier 3D en fonction de son extension
        /// </summary>
        /// <param name="p_path">
        /// Le chemin du fichier 3D
        /// </param>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private void Import(string p_path, UrdfContext p_context, UrdfLink.Visual p_visual, XdeCollisionGroup p_collisionGroup)
        {
            // The object is named from the raw URDF path, not the resolved one. GameObjectSetup
            // later reduces that name to the lower-case file name without extension.
            GameObject importedObject = CreateGameObject(p_visual.visualPath);

            // Only STL meshes are loaded. Any other extension still gets an empty GameObject set
            // up and parented, but without a mesh.
            if (Path.GetExtension(p_path).ToLower() != ".stl")
            {
                Debug.LogWarning("Extension " + Path.GetExtension(p_path) + " is not supported.");
            }
            else
            {
                Mesh mesh = StlImporter.Load(p_path);

                if (mesh == null)
                {
                    Debug.LogWarning("No mesh found in " + p_path + "!");
                }
                // on ajoute un mesh renderer
                importedObject.AddComponent<MeshRenderer>();
                // When the STL yields no mesh, a renderer and filter are still added with a null
                // mesh, so a later setup step still runs on this object.
                importedObject.AddComponent<MeshFilter>().mesh = mesh;
            }
            GameObjectSetup(importedObject, p_context, p_visual, p_collisionGroup);
        }

        /// <summary>
        /// Créé un GameObject
        /// </summary>
        /// <param name="p_name">
        /// Le nom du GameObject
        /// </param>
        private GameObject CreateGameObject(string p_name)
        {
            var go = new GameObject();
            go.name = p_name;
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Appelé si l'import d'un objet 3D échoue
        /// </summary>
        /// <param name="p_exception">
        /// L'exception renvoyée telle que "FileNotFoundException" si on a pas réussi à trouver le fichier
        /// </param>
        private void ImportFailed(Exception p_exception)
        {
            EditorUtility.ClearProgressBar();
            throw p_exception;

        }

        private void GameObjectSetup(GameObject p_gameObject, UrdfContext p_context, UrdfLink.Visual p_visual, XdeCollisionGroup p_collisionGroup)
        {
            // The object is parented before its transform is set, so it follows the link when
            // joints move the link later.
            p_gameObject.transform.parent = p_visual.parentLink.m_transform;

            p_gameObject.name = Path.GetFileNameWithoutExtension(p_gameObject.name).ToLower();
            var meshFilter = p_gameObject.GetComponent<MeshFilter>();
            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                meshFilter.sharedMesh.name = p_gameObject.name;
            }

            if (p_visual.visualUrdfGeometry == UrdfContext.UrdfGeometry.MESH)
            {
                // The bar is only refreshed for meshes, but Progress counts every visual. It can
                // therefore exceed MaxProgress, which counts links and not visuals.
                EditorUtility.DisplayProgressBar($"Importing {p_visual.parentLink.m_robotName} ... ({(int)p_context.Progress}/{(int)p_context.MaxProgress})", p_context.FileImporting, p_context.Progress / p_context.MaxProgress);
            }
            
            p_context.Progress += 1;

            //localScale
            p_gameObject.transform.localScale = p_visual.visualTransform.Scale;
            // Position and rotation are assigned in world space, while scale is local.
            p_gameObject.transform.position = p_visual.visualTransform.Translation;
            p_gameObject.transform.rotation = Quaternion.Euler(p_visual.visualTransform.Rotation);

            //Material Setup
            if (p_gameObject.TryGetComponent<Renderer>(out var renderer))
            {
                // on definit le sharedMaterial du game Object sur L material du visual du gameObject parent
                renderer.sharedMaterial = p_visual.linkMat;

                //on ajoute ce component pour pouvoir détecter le c# script XdeMeshCollider du Gameobject
                p_gameObject.gameObject.AddComponent<XdeMeshCollider>();

                //add a mesh Collider component
                p_gameObject.AddComponent<MeshCollider>();
            }

            //Collisions Computing
            XdeBody body = p_visual.parentLink.m_transform.gameObject.GetComponent<XdeRigidBody>();

            //add the collision Group
            body.collisionGroups.Add(p_collisionGroup);

        }

        /// <summary>
        /// Ajoute aux GameObject du URDFContext leur parent, leur type, leur position, les contraintes éventuelles et les bodies
        /// </summary>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param>
        private void ConfigureUrdfJoints(UrdfContext p_context)
        {
            // The parent of the first joint is captured before the loop, because the loop
            // reparents transforms and would change what first.parent points at.
            Transform first = p_context.UrdfJointsToImport.Count > 0 ? p_context.UrdfJointsToImport.First().Value.m_parent : null;

            foreach (var urdfJoint in p_context.UrdfJointsToImport.Values)
            {

                if(urdfJoint.m_child == null)
                {
                    continue;
                }


                // set up the current parent and axis, it's important since no joint has been created fo the time being
                UrdfUtils.SetCurrentTargetParent(urdfJoint.m_child, urdfJoint.m_parent);
                UrdfUtils.SetCurrentTargetAxis(urdfJoint.m_child, urdfJoint.m_axis);

                // set the parent link
                if (urdfJoint.m_parent != null)
                {
                    urdfJoint.m_child.parent = urdfJoint.m_parent.transform;

                    // and the relative transform
                    var displacement = new Displacement(urdfJoint.m_originPos, Quaternion.Euler(urdfJoint.m_originRot));
                    urdfJoint.m_child.localPosition = displacement.position;
                    urdfJoint.m_child.localRotation = displacement.rotation;
                }

                // setup the type and the related parameters
                // Setup axis constraints
                UrdfUtils.SetCurrentTargetAxisMinUse(urdfJoint.m_child, urdfJoint.m_hasLower);
                UrdfUtils.SetCurrentTargetAxisMaxUse(urdfJoint.m_child, urdfJoint.m_hasUpper);
                
                //Si c'est un revolute joint
                if (urdfJoint.m_type == JointTypes.HINGE)
                {
                    // Angles constraints
                    if (urdfJoint.m_hasLower)
                    {
                        // URDF revolute limits are in radians and are stored in degrees. A lower
                        // limit of -1.5708 becomes about -90.
                        UrdfUtils.SetCurrentTargetAxisMinValue(urdfJoint.m_child, Mathf.Rad2Deg * urdfJoint.m_lower);
                    }

                    if (urdfJoint.m_hasUpper)
                    {
                        UrdfUtils.SetCurrentTargetAxisMaxValue(urdfJoint.m_child, Mathf.Rad2Deg * urdfJoint.m_upper);
                    }
                }else if (urdfJoint.m_type == JointTypes.PRISMATIC) //si c'est un prismatic joint
                {
                    if (urdfJoint.m_hasLower)
                    {
                        // Prismatic limits are distances, so they are passed through without
                        // conversion.
                        UrdfUtils.SetCurrentTargetAxisMinValue(urdfJoint.m_child, urdfJoint.m_lower);
                    }

                    if (urdfJoint.m_hasUpper)
                    {
                        UrdfUtils.SetCurrentTargetAxisMaxValue(urdfJoint.m_child, urdfJoint.m_upper);
                    }
                }

                //set damping of joint
                if (!float.IsNaN(urdfJoint.m_damping))
                {
                    UrdfUtils.SetAxisDampingUse(urdfJoint.m_child, true);
                    UrdfUtils.SetAxisDampingValue(urdfJoint.m_child, urdfJoint.m_damping);
                }
                else
                {
                    UrdfUtils.SetAxisDampingUse(urdfJoint.m_child, false);
                }

                //set friction of joint
                if (!float.IsNaN(urdfJoint.m_friction))
                {
                    UrdfUtils.SetCurrentTargetAxisFrictionUse(urdfJoint.m_child, true);
                    UrdfUtils.SetAxisFrictionValue(urdfJoint.m_child, urdfJoint.m_friction);
                }
                else
                {
                    UrdfUtils.SetCurrentTargetAxisFrictionUse(urdfJoint.m_child, false);
                }

                // And, if any, related to the friction
                UrdfUtils.SetAxisFrictionValue(urdfJoint.m_child, urdfJoint.m_friction);

                //set mapping of joint
                UrdfUtils.SetCurrentTargetMappingControllingJoint(urdfJoint.m_child, urdfJoint.m_mimicJoint);
                UrdfUtils.SetCurrentTargetMappingScale(urdfJoint.m_child, urdfJoint.m_mimicMultiplier);
                UrdfUtils.SetCurrentTargetMappingOffset(urdfJoint.m_child, urdfJoint.m_mimicOffset);

                // on change le type de joint une fois que ses axes sont configurés
                UrdfUtils.SetCurrentTargetMappingType(urdfJoint.m_child, urdfJoint.m_type == JointTypes.HINGE ? mapped_joint_type.mj_rotational : mapped_joint_type.mj_translational);

            }

            if(first != null)
            {
                foreach (var urdfJoint in p_context.UrdfJointsToImport.Values)
                {
                    if (urdfJoint.m_child != null)
                    {
                        // Assigning transform.parent keeps the world pose, so the poses computed
                        // through the nested hierarchy survive. At the end every jointed link sits
                        // as a direct sibling under the first joint parent's own parent.
                        urdfJoint.m_child.transform.parent = first.parent;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// supprime les transformes parents vides de l'urdf
        /// </summary>
        /// <param name="p_context">
        /// Le URDFContext qui va recevoir les données déserialisés 
        /// </param> 
        private void RemoveRoot(UrdfContext p_context)
        {
            UrdfLink[] virtualsToDelete = p_context.UrdfLinksToImport.Values.ToArray();
            // Only virtual links that are no joint's child are deleted. A virtual link used as a
            // joint child is kept.
            foreach (var urdfJoint in virtualsToDelete.Where(p_link => p_link.m_isVirtual &&
            p_context.UrdfJointsToImport.Values.All(p_joint => p_joint.m_child != p_link.m_transform)).ToArray())
            {
                var go = urdfJoint.m_transform.parent;
                if (go != null)
                {
                    foreach (var virtualToReparent in virtualsToDelete)
                    {
                        if (virtualToReparent != urdfJoint && virtualToReparent.m_transform != null &&
                            virtualToReparent.m_robotName == urdfJoint.m_robotName)
                        {
                            // Before a link is destroyed, every other remaining link of the same
                            // robot is moved under its parent. DestroyImmediate also destroys
                            // children, so the links that must survive have to be moved out first.
                            virtualToReparent.m_transform.parent = go.transform;
                        }
                    }
                }
                Object.DestroyImmediate(urdfJoint.m_transform.gameObject);
            }

        }

        /// <summary>
        /// pour parser les valeurs vector / quat
        /// </summary>
        private readonly char[] Sep = { '\t', ' ' };
        
    }
}
