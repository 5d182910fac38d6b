/*
 * Builds and draws an editor view of the scene's kinematic graph. Bodies appear as buttons in a
 * tree under a root node, super behaviours appear as coloured frames around their bodies, and
 * joints and extra links are drawn as bezier curves with clickable icons cut from one texture
 * atlas. OnEnable loads IGraphComponent plugins by reflection before the first Refresh, because
 * Refresh calls them. Refresh rebuilds everything in order: it resolves the graph through
 * XdeAutoReduction, creates body and super-behaviour nodes, lets the plugins add theirs, wires
 * parents and children, collects extra links, fills the flat nodes array and computes positions.
 * OnGUI then draws in three passes over nodes and edges, and collapsing a frame only recomputes
 * positions.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;
using System.IO;
using RalmeTor.Core;
using xde_types.core;
using System;
using System.Linq;
using System.Text;
using System.Reflection;

namespace XdeEditor.Core{
    public class XdeGraphWindow : EditorWindow
    {
        /// <summary>
        /// Flat list of every node, rebuilt by Refresh. Index 0 is the root, followed by the body
        /// nodes, the super-behaviour nodes and then the plugin nodes. Body node k sits at the same
        /// index k it has in the auto-reduction node list, so Edge.child and Edge.parent index
        /// straight into this array.
        /// </summary>
        public Node[] nodes;
        /// <summary>
        /// One entry per auto-reduction edge, rebuilt by each Refresh. OnGUI draws icons only for
        /// the entries that are not reduced.
        /// </summary>
        Edge[] edges;

        /// <summary>
        /// Kept parallel to ipdcAssociatedBodies: entry i of both lists describes the same
        /// coupling, and DrawJointPairTexture depends on that alignment.
        /// </summary>
        private List<MonoBehaviour> ipdcs;
        /// <summary>
        /// Pairs of the two target body nodes of each coupling. A side is null when that target is
        /// not set.
        /// </summary>
        private List<KeyValuePair<Node, Node>> ipdcAssociatedBodies;
        /// <summary>
        /// Pairs of (parent node, child node) for edges that are not reduced. The parent is null
        /// when the edge starts at auto-reduction node 0.
        /// </summary>
        private List<KeyValuePair<Node, Node>> maximizedAssociatedBodies;
        /// <summary>
        /// Scroll view content size, set by ComputeAllPositions from the bounding box of all node
        /// positions.
        /// </summary>
        Rect rect;
        Vector2 scrollPosition;

        /// <summary>
        /// Height reserved above the scroll view for the toolbar. Three pixels more than this is
        /// also the size of the collapse button.
        /// </summary>
        const float TOOLBAR_HEIGHT = 21;
        /// <summary>
        /// Vertical distance between tree levels. It is also the default name width, and AlignIcon
        /// snaps icon rows to it.
        /// </summary>
        const int H_SPAN = 150;
        /// <summary>
        /// Nominal node button width. Adding half of it to a position gives the horizontal centre
        /// of that node's button.
        /// </summary>
        const int BUTTON_WIDTH = 140;
        /// <summary>
        /// Icon atlas loaded in OnEnable and used by every icon draw call.
        /// </summary>
        Texture2D icon;
        

        /// <summary>
        /// Plugin instances created by ResearchModules. Refresh asks each one to search, count and
        /// copy its nodes.
        /// </summary>
        [SerializeField]
        private List<IGraphComponent> graphsComponents = new List<IGraphComponent>();

        /// <summary>
        /// Each value is also a cell index in the icon atlas: GetPNGCoordinates takes column v % 15
        /// and band v / 15. Reordering or inserting values therefore changes which picture is
        /// drawn. UNKNOWN (-1) means no icon is drawn for a body's base joint.
        /// </summary>
        private enum NodeType
        {
            UNKNOWN = -1,
            FREE_JOINT,
            GROUND,
            PRISMATIC_JOINT,
            HINGE_JOINT,
            FIXED_JOINT,
            MAPPED_JOINT_PRISMATIC,
	        MAPPED_JOINT_HINGE,
	        CUT_JOINT,
	        WELDABLE_JOINT,
            BALL_JONT,
            HELICAL_JOINT,
            INTERNAL_PD_COUPLING,
            CYLINDRICAL_JOINT,
            PLANAR_JOINT,
            CARDAN_JOINT,
            POINT_ON_LINE,
            POINT_ON_PLANE,
            LINE_ON_PLANE,
            RECTANGULAR,
            CUBIC,
            SNAKE
        };

        /// <summary>
        /// The single root survives every Refresh; only its children list is cleared. Layout places
        /// it first, centred over the whole tree.
        /// </summary>
        private Node rootNode=new Node();
        public Node RootNode
        {
            get { return rootNode; }
        }

        /// <summary>
        /// Layout node. Its width is the horizontal space its whole visible subtree needs, and its
        /// position is where its button is drawn.
        /// </summary>
        public class Node
        {
          
            public float    width;
            public Node     parent;
            public bool     error;
            /// <summary>
            /// Static counter shared by every node. Refresh resets it, and each UpdateColorIndex
            /// call takes the next value from it.
            /// </summary>
            private static int numColoredNode;
            private int colorIndex;

            public enum DisplayMode
            {
                NORMAL,
                COLLAPSED,
                HIDDEN
            }

            /// <summary>
            /// Post-order recursion: each child's width is computed first, and this node then takes
            /// the larger of its own name width and the sum of its children. For example, a parent
            /// with two leaf children of width 150 gets width 300.
            /// </summary>
            public virtual void ComputeWidth()
            {
                float cumulWidth = 0;
                foreach(Node child in children)
                {
                    child.ComputeWidth();
                    cumulWidth += child.width;
                }
                width = Mathf.Max(NameWidth, cumulWidth);
            }

            /// <summary>
            /// Plain nodes are always visible; body and super-behaviour nodes override this.
            /// </summary>
            public virtual DisplayMode State
            {
                get { return DisplayMode.NORMAL; }
            }

            /// <summary>
            /// Default space for a node label, the same as one level step.
            /// </summary>
            public virtual int NameWidth
            {
                get { return H_SPAN; }
            }

            public static void ResetNumColoredNode()
            {
                numColoredNode = 0;
            }

            /// <summary>
            /// Gives nodes increasing indices in call order. Refresh numbers root-level bodies
            /// first, then the super-behaviour nodes.
            /// </summary>
            public void UpdateColorIndex() 
            {
                colorIndex = numColoredNode;
                numColoredNode++;
            }

            /// <summary>
            /// Blends linearly from blue at index 0 to green at the last index. With 3 coloured
            /// nodes, index 1 gives (1*green + 1*blue)/2 = (0, 0.5, 0.5, 1). With 0 or 1 coloured
            /// nodes the result stays blue, which also avoids dividing by zero.
            /// </summary>
            public Color ComputeColor()
            {
                Color color = Color.blue;
                if (numColoredNode > 1)
                {
                    color = ((float)colorIndex * Color.green + (float)(numColoredNode - colorIndex - 1) * Color.blue) / (numColoredNode - 1);
                }
                return color;
            }

            /// <summary>
            /// Layout sets x to the subtree centre plus 75. Buttons are drawn so their centre is at
            /// x + 70, and y is the top of the button.
            /// </summary>
            public Vector2 position = new Vector2(0,0);
            public List<Node> children = new List<Node>();
        }

        /// <summary>
        /// Copy of one auto-reduction edge, holding node indices into nodes and the joint that
        /// links them.
        /// </summary>
        public class Edge
        {
            public int child;
            public int parent;
            public XdeJoint joint;
            public bool reduced;

            public Edge()
            {}

            /// <summary>
            /// An edge counts as reduced, and so becomes a tree link, when it is always reduced or
            /// its suggested mode is REDUCED.
            /// </summary>
            public Edge(XdeAutoReduction.Edge edge)
            {
                child = edge.childNode.index;
                parent = edge.parentNode.index;
                joint = edge.joint;
                reduced = edge.alwaysReduced || edge.suggestedMode == ReductionMode.REDUCED;
            }
        }

        /// <summary>
        /// Node for one body. Its base joint, when set, comes from the reduced edge that leads to
        /// it and makes it a tree child of that joint's parent body.
        /// </summary>
        public class BodyNode : Node
        {
            public XdeBody body;
            public XdeJoint baseJoint;
            public SuperBehaviorNode associatedSuperBehavior;

            /// <summary>
            /// A hidden body takes no width, so a collapsed frame leaves no gap for the bodies it
            /// contains.
            /// </summary>
            public override void ComputeWidth()
            {
                if (State == DisplayMode.HIDDEN)
                {
                    width = 0;
                    return;
                }
                base.ComputeWidth();
            }

            /// <summary>
            /// A body is hidden exactly when the super behaviour it is tagged with is collapsed;
            /// with no tag it is always shown.
            /// </summary>
            public override DisplayMode State
            {
                get { return associatedSuperBehavior == null || 
                        associatedSuperBehavior.State != DisplayMode.COLLAPSED ? DisplayMode.NORMAL : DisplayMode.HIDDEN; }
            }

            /// <summary>
            /// Pads the name width by 10, or uses 150 when no body is set.
            /// </summary>
            public override int NameWidth
            {
                get { return 10 + (body != null ? XdeGraphWindow.NameWidth(body.name) : BUTTON_WIDTH); }
            }

            //Those lists contain pairs of element that need to be linked by a bezier curve.
            public KeyValuePair<Node,Node> mapAssociatedBodies = new KeyValuePair<Node, Node>(null, null);
            /// <summary>
            /// Set for snake joints: pairs the node of the first controlling joint's parent body
            /// (null when that parent is disabled) with the node of that joint's own body.
            /// </summary>
            public KeyValuePair<Node,Node> snake1AssociatedBodies = new KeyValuePair<Node, Node>(null, null);
            /// <summary>
            /// Same as the first link, for the second controlling joint.
            /// </summary>
            public KeyValuePair<Node,Node> snake2AssociatedBodies = new KeyValuePair<Node, Node>(null, null);
            /// <summary>
            /// For circular beam bodies: each entry is an attach point's node id, or -1 when the id
            /// is outside 0..NbNodes-1, paired with the attached body's node.
            /// </summary>
            public List<KeyValuePair<int, Node>> beamAttachPoints = new List<KeyValuePair<int, Node>>();
        }

        /// <summary>
        /// Root-level node for one super behaviour. The bodies tagged with it are framed together,
        /// and collapsing it hides them.
        /// </summary>
        public class SuperBehaviorNode : Node
        {
            public XdeBehaviour superBehaviour;
            /// <summary>
            /// Defaults to NORMAL, the enum's zero value. A Refresh creates fresh nodes, so any
            /// collapsed state is lost when the graph is rebuilt.
            /// </summary>
            public DisplayMode state;

            public override DisplayMode State
            {
                get { return state; }
            }

            /// <summary>
            /// Called only from the frame's "_" button, which then recomputes positions.
            /// </summary>
            public void Collapse()
            {
                state = DisplayMode.COLLAPSED;
            }

            public void Expand()
            {
                state = DisplayMode.NORMAL;
            }

            /// <summary>
            /// A collapsed frame ignores its children and is only wide enough for its name plus 40
            /// pixels for the expand button.
            /// </summary>
            public override void ComputeWidth()
            {
                if (State == DisplayMode.COLLAPSED)
                {
                    width = NameWidth + 40;
                    return;
                }
                base.ComputeWidth();
            }

            /// <summary>
            /// Leaves 50 extra pixels beside the name, or uses 140 more when no behaviour is set.
            /// </summary>
            public override int NameWidth
            {
                get { return 50 + (superBehaviour != null ? XdeGraphWindow.NameWidth(superBehaviour.name) : BUTTON_WIDTH); }
            }
        }

        /// <summary>
        /// Roughly 8 pixels per character, with short names padded. For example, "Arm": 12/(3+1) =
        /// 3, so (3+3)*8 = 48. A 20-character name gets 12/21, which truncates to 0, giving 160. An
        /// empty name gives 12*8 = 96. A null name throws, so callers check the owning object
        /// first.
        /// </summary>
        public static int NameWidth(string name)
        {
            int length = name.Length;
            return (length + (int)(12.0f / (length + 1))) * 8;
        }

        /// <summary>
        /// Opens the window with the title "Xde Graph", or reuses and focuses the one already open.
        /// </summary>
        public static void ShowGraphWindow() 
        {
            EditorWindow.GetWindow<XdeGraphWindow>("Xde Graph", true);
        }

        /// <summary>
        /// Collects plugins from two places. The first is every file matching the plugin pattern in
        /// the Editor folder under the assemblies path, taking at most one plugin type per file.
        /// The second is the compiled project assembly, taking every plugin type in it.
        /// </summary>
        private void ResearchModules()
        {
            char separator = Path.DirectorySeparatorChar;

            //Get all Editor plugins from xde libraries
            string[] pluginfiles = Directory.GetFiles(RalmeTor.Core.Utils.Assemblies.Path + separator + "Editor", "xsm_*unity_editor.dll");
            // Directory.GetFiles throws when the folder does not exist, and nothing here catches
            // it. Errors raised while loading each file are caught inside ResearchIGraphComponent.
            foreach (string filename in pluginfiles)
            {
                ResearchIGraphComponent(filename);
            }

            //Get all plugins from current project
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            char dirsep = System.IO.Path.DirectorySeparatorChar;
            // In a built player the project's scripts sit in Data/Managed/Assembly-CSharp.dll. In
            // the editor the path is built from the current directory, which Unity sets to the
            // project root, and points at the editor script assembly.
            if (!Application.isEditor) // Here for release build
            {
                sb.Append(Application.dataPath);
                sb.Append(dirsep).Append("Managed");
                sb.Append(dirsep).Append("Assembly-CSharp.dll");
            }
            else
            { // Here for dev build
                sb.Append(System.IO.Directory.GetCurrentDirectory());
                sb.Append(dirsep).Append("Library");
                sb.Append(dirsep).Append("ScriptAssemblies");
                sb.Append(dirsep).Append("Assembly-CSharp-Editor.dll");
            }
            string mainPluginFile = sb.ToString();
            // The plural variant is used here because one project assembly can hold several plugin
            // types.
            ResearchIGraphComponents(mainPluginFile);
        }

        /// <summary>
        /// SingleOrDefault throws when more than one type in the file implements IGraphComponent.
        /// That case, a failure of GetTypes or a failed instantiation all end in the catch, which
        /// adds nothing from this file and only logs an error.
        /// </summary>
        private void ResearchIGraphComponent(string filename)
        {
            Type t;
            try
            {
                t = System.Reflection.Assembly.LoadFile(filename).GetTypes().SingleOrDefault(x => x.GetInterfaces().Contains(typeof(IGraphComponent)));
                if (t != null)
                {
                    IGraphComponent ig;
                    ig = (IGraphComponent)Activator.CreateInstance(t);
                    graphsComponents.Add(ig);
                }
            }
            catch
            {
                UnityEngine.Debug.LogError("ResearchIGraphComponent: Failed loading plugin in " + filename);
            }
        }
        /// <summary>
        /// A missing file is skipped silently. Each implementing type is instantiated with its
        /// parameterless constructor; if one fails, the instances already added stay and the rest
        /// of that file is skipped.
        /// </summary>
        private void ResearchIGraphComponents(string filename)
        {
            if (!File.Exists(filename))
            {
                return;
            }
            Type[] types;
            try
            {
                types =
                    (from type in System.Reflection.Assembly.LoadFile(filename).GetTypes()
                     where type.GetInterfaces().Contains(typeof(IGraphComponent))
                     select type).ToArray();

                foreach (Type t in types)
                {
                    IGraphComponent ig;
                    ig = (IGraphComponent)Activator.CreateInstance(t);
                    graphsComponents.Add(ig);
                }
            }
            catch
            {
                UnityEngine.Debug.LogError("ResearchIGraphComponents: Failed loading plugins in " + filename);
            }
        }

        /// <summary>
        /// Plugins must be loaded before Refresh, which calls them. The icon is loaded before the
        /// first OnGUI uses it.
        /// </summary>
        void OnEnable()
        {
            ResearchModules();
            Refresh();
            icon = Resources.Load("kinematic_icons") as Texture2D;
        }

        /// <summary>
        /// Any scene hierarchy change rebuilds the whole graph, which also resets every collapsed
        /// frame to expanded.
        /// </summary>
        void OnHierarchyChange()
        {
            Refresh();
        }


        /// <summary>
        /// Maps each body that has a node to that node. It is rebuilt by Refresh and exposed
        /// through DictBody2Node to the plugins, which receive this window in their calls.
        /// </summary>
        private Dictionary<XdeBody, BodyNode> dictBody2Node = new Dictionary<XdeBody, BodyNode>();

        public Dictionary<XdeBody, BodyNode> DictBody2Node
        {
            get { return dictBody2Node; }
        }

        XdeAutoReduction mAutoReduction = new XdeAutoReduction();

        /// <summary>
        /// Must run completely before the next OnGUI, since drawing reads nodes, edges, the pair
        /// lists and rect that it replaces.
        /// </summary>
        public void Refresh()
        {
            //Reset root node, keeping Xde System & nodes
            rootNode.children.Clear();

            //Update colors
            Node.ResetNumColoredNode();

            //resolve graph
            mAutoReduction.ResolveKinematicGraphReduction(false);

            // Entry 0 of the auto-reduction node list is never turned into a body node; it takes
            // the root's slot at index 0 of nodes. The list must hold at least one entry, or the
            // array size becomes -1 and the allocation throws.
            List<XdeAutoReduction.BodyNode> kingrNodes = mAutoReduction.Nodes;
            List<XdeAutoReduction.Edge> kingrEdges = mAutoReduction.Edges;

            BodyNode[] tmpNodes = new BodyNode[kingrNodes.Count - 1];
            ipdcs = new List<MonoBehaviour>();
            ipdcAssociatedBodies = new List<KeyValuePair<Node, Node>>();
            maximizedAssociatedBodies = new List<KeyValuePair<Node, Node>>();
            dictBody2Node = new Dictionary<XdeBody, BodyNode>();
            Dictionary<XdeSuperBehaviour, SuperBehaviorNode> dictBehaviour2Node = new Dictionary<XdeSuperBehaviour, SuperBehaviorNode>();

            //creates a specific node for each kr body.
            for(int i=0; i < tmpNodes.Length ; i++)
            {
                // Shifted by one, so tmpNodes[i] is auto-reduction node i+1 and ends up at
                // nodes[i+1].
                XdeAutoReduction.BodyNode o = kingrNodes[i+1];
                tmpNodes[i] = new BodyNode(); 
                tmpNodes[i].body = o.body;
                // A node without a body gets no dictionary entry and is drawn without a button.
                if (o.body != null)
                {
                    dictBody2Node[o.body] = tmpNodes[i];
                }
            }

            // The child index is shifted down by one into tmpNodes, so an edge whose child is node
            // 0 would be out of range. A parent index of 0 maps to null, which means the root.
            edges = new Edge[kingrEdges.Count];
            for(int i=0 ; i < edges.Length ; i++)
            {
                Edge e = new Edge(kingrEdges[i]);
                edges[i] = e;
                BodyNode childNode=tmpNodes[e.child-1];
                BodyNode parentNode = e.parent >= 1 ? tmpNodes[e.parent-1] : null;
                // A reduced edge becomes the child's tree link, and its joint becomes the child's
                // base joint; when several reduced edges share a child, the last one wins. An edge
                // that is not reduced is kept only as an extra curve between its two nodes.
                if(e.reduced)
                {
                    childNode.baseJoint=e.joint;
                }
                else
                {
                    maximizedAssociatedBodies.Add(new KeyValuePair<Node, Node>(parentNode, childNode));
                }
            }

            // Bodies that no reduced edge reaches are root-level. They get the first colour
            // indices, and their parent is set to the root here, but they are added to its
            // children list only by the wiring loop below.
            foreach (BodyNode o in tmpNodes)
            {
                if (o.baseJoint == null)
                {
                    o.UpdateColorIndex();
                    o.parent = rootNode;
                }
            }                 

            //SuperBehaviours are plugged after all bodies are tested
            XdeSuperBehaviour[] superBehaviours = UnityEngine.Object.FindObjectsByType<XdeSuperBehaviour>(FindObjectsSortMode.InstanceID);        
            //Filter out the SuperBehaviours that must not appear in the graph.
            List<XdeSuperBehaviour> validatedBehaviours = new List<XdeSuperBehaviour>();
            // Keeps only behaviours that are enabled in the hierarchy, are not rigid bodies or
            // swept volumes, and whose full type name, including its namespace, is not one of the
            // four excluded names.
            foreach (XdeSuperBehaviour sb in superBehaviours)
            {
                if (XdeBehaviour.EnabledInHierarchy(sb))
                {
                    if (!(sb is XdeRigidBody) && !(sb is XdeSweptVolume))
                    {
                        string typestr = sb.GetType().ToString();
                        if (typestr != "RalmeTor.Human.XdeMorphologicalParameters" &&
                            typestr != "RalmeTor.Robots.XdeRobot" &&
                            typestr != "RalmeTor.Robotics.XdeRobotKinematics" &&
                            typestr != "RalmeTor.Planner.XdeRobotPlanner")
                        {
                            validatedBehaviours.Add(sb);
                        }
                        
                    }
                }
            }

            // FindObjectsByType sorted by InstanceID makes the frame order, and with it the colour
            // order, stable between refreshes.
            XdeSuperBehaviour[] kBehaviours = validatedBehaviours.ToArray();
            SuperBehaviorNode[] nodes2 = new SuperBehaviorNode[kBehaviours.Length];
            //Create one node for each type of robot behaviour.
            for(int i = 0; i < kBehaviours.Length; i++)
            {
                // Each behaviour gets a root-level frame. Every body node found among its XdeBody
                // children is tagged with it; a body under several behaviours keeps the last tag
                // assigned.
                nodes2[i] = new SuperBehaviorNode();
                nodes2[i].UpdateColorIndex();
                nodes2[i].superBehaviour = kBehaviours[i];
                rootNode.children.Add(nodes2[i]);
                dictBehaviour2Node.Add(kBehaviours[i], nodes2[i]);
                XdeBody[] rigidBodies = kBehaviours[i].GetComponentsInChildren<XdeBody>();
                for (int j = 0; j < rigidBodies.Length; j++)
                {
                    if (rigidBodies[j] != null && dictBody2Node.ContainsKey(rigidBodies[j]))
                    {
                        dictBody2Node[rigidBodies[j]].associatedSuperBehavior = nodes2[i];
                    }
                }
                
                // Bodies attached to a circular beam are tagged with the beam's frame as well, so
                // they hide when that frame collapses.
                if (kBehaviours[i] is XdeCircularBeam)
                {
                    foreach (XdeCircularBeamAttach cbat in (kBehaviours[i] as XdeCircularBeam).attachPoints)
                    {
                        if (cbat != null && cbat.body != null && dictBody2Node.ContainsKey(cbat.body))
                        {
                            // Beam attach bodies join the beam's frame even when they are not
                            // children of it. Bodies without a node are skipped.
                            dictBody2Node[cbat.body].associatedSuperBehavior = nodes2[i];
                        }
                    }
                }
            }


            // Plugins run after the body and behaviour nodes and the body dictionary exist, and
            // before the parent and children lists are wired below.
            foreach (IGraphComponent ig in graphsComponents)
            {
                ig.SearchNodes(this);
            }

            //Set Nodes Parent-Children.
            foreach (BodyNode o in tmpNodes)
            {
                // Three cases. A body without a base joint and without a parent is left out of the
                // tree; after the root assignment above this happens only if the parent was reset
                // afterwards. A body without a base joint is added under its parent. A body with a
                // base joint is hung under the node of that joint's parent body.
                if (o.baseJoint == null && o.parent == null)
                {
                    continue;
                }
                else if (o.baseJoint == null)
                {
                    o.parent.children.Add(o);
                }
                else
                {
                    // When the parent body is enabled but has no node, this body is attached
                    // nowhere and keeps its default position.
                    XdeBody parentBody = o.baseJoint.parentBody;
                    if(XdeBehaviour.EnabledInHierarchy(parentBody))
                    {
                        if(dictBody2Node.ContainsKey(parentBody))
                        {
                            dictBody2Node[parentBody].children.Add(o);
                            o.parent = dictBody2Node[parentBody];
                        }                        
                    }
                    else
                    {
                        // A disabled parent body marks the node as an error, which switches its
                        // icon to the error band. A joint with no parent body puts the node under
                        // its frame when it has one, and otherwise under the root.
                        if(parentBody!=null)
                        {
                            UnityEngine.Debug.LogError("Parent of "+o.body.name+" is disabled",o.body);
                            o.error = true;
                        }
                        else if(o.associatedSuperBehavior!=null)
                        {
                            o.associatedSuperBehavior.children.Add(o);
                        }
                        else
                        {
                            rootNode.children.Add(o);
                        }
                    }
                }
            }

            //Search for extra links between nodes
            foreach(BodyNode o in tmpNodes)
            {
                // The mapped link pairs the node of the controlling joint's parent body, or the
                // root when that is unset, with the node of the controlling joint's own body. The
                // dictionary lookups throw if either body has no node.
                XdeMappedJoint mappedJoint=o.baseJoint as XdeMappedJoint;
                if(mappedJoint!=null)
                {
                    var joint=mappedJoint.controllingJoint;
                    if(joint!=null)
                    {
                        var body=joint.GetComponent<XdeRigidBody>();
                        // Hinge, prismatic and helical controlling joints are handled the same
                        // way. Any other joint type marks the node as an error.
                        if(joint as XdeHingeJoint != null)
                        {
                            XdeHingeJoint hingeJoint=joint as XdeHingeJoint;
                            o.mapAssociatedBodies=new KeyValuePair<Node, Node>(hingeJoint.parentBody != null ? dictBody2Node[hingeJoint.parentBody] : rootNode, dictBody2Node[body]);
                        }
                        else if(joint as XdePrismaticJoint != null)
                        {
                            XdePrismaticJoint prismaticJoint=joint as XdePrismaticJoint;
                            o.mapAssociatedBodies=new KeyValuePair<Node, Node>(prismaticJoint.parentBody != null ? dictBody2Node[prismaticJoint.parentBody] : rootNode, dictBody2Node[body]);
                        } 
                        else if(joint as XdeHelicalJoint != null)
                        {
                            XdeHelicalJoint prismaticJoint=joint as XdeHelicalJoint;
                            o.mapAssociatedBodies=new KeyValuePair<Node, Node>(prismaticJoint.parentBody != null ? dictBody2Node[prismaticJoint.parentBody] : rootNode, dictBody2Node[body]);
                        }
                        else
                        {
                            o.error = true;
                            UnityEngine.Debug.LogError("Controlling joint of "+o.body.name+" does not have the correct type",o.body);
                        }
                    }
                    else
                    {
                        o.error = true;
                        UnityEngine.Debug.LogError("Controlling joint of "+o.body.name+" is disabled or empty",o.body);
                    }
                }
                // A snake joint needs both controlling joints enabled; each missing one marks an
                // error and logs a message. The first and second links are stored separately so
                // they can be drawn in different colours.
                XdeSnakeJoint snakeJoint=o.baseJoint as XdeSnakeJoint;
                if(snakeJoint!=null)
                {
                    var joint=snakeJoint.firstControllingJoint;
                    if (XdeBehaviour.EnabledInHierarchy(joint))
                    {
                        var body = joint.GetComponent<XdeRigidBody>();
                        if (joint != null)
                        {
                            XdeHingeJoint hingeJoint = joint;
                            // A disabled parent leaves the key null, and the drawing code then
                            // skips this link.
                            o.snake1AssociatedBodies = new KeyValuePair<Node, Node>(XdeBehaviour.EnabledInHierarchy(hingeJoint.parentBody) ? dictBody2Node[hingeJoint.parentBody]:null, dictBody2Node[body]);
                        }
                        else
                        {
                            o.error = true;
                            UnityEngine.Debug.LogError("Controlling joint 1 of " + o.body.name + " does not have the correct type", o.body);
                        }
                    }
                    else
                    {
                        o.error = true;
                        UnityEngine.Debug.LogError("Controlling joint 1 of " + o.body.name + " is disabled or empty", o.body);
                    }
                    var joint2 = snakeJoint.secondControllingJoint;
                    if (XdeBehaviour.EnabledInHierarchy(joint2))
                    {
                        var body2 = joint2.GetComponent<XdeRigidBody>();
                        if (joint2 != null)
                        {
                            XdeHingeJoint hingeJoint = joint2;
                            o.snake2AssociatedBodies = new KeyValuePair<Node, Node>(XdeBehaviour.EnabledInHierarchy(hingeJoint.parentBody) ? dictBody2Node[hingeJoint.parentBody] : null, dictBody2Node[body2]);
                        }
                        else
                        {
                            o.error = true;
                            UnityEngine.Debug.LogError("Controlling joint 2 of " + o.body.name + " does not have the correct type", o.body);
                        }
                    }
                    else
                    {
                        o.error = true;
                        UnityEngine.Debug.LogError("Controlling joint 2 of " + o.body.name + " is disabled or empty", o.body);
                    }
                }
                // Only attach points whose body is enabled are recorded. Node ids outside
                // 0..NbNodes-1 are stored as -1 so that drawing shows them in the error colour.
                XdeCircularBeam circularBeam = o.body as XdeCircularBeam;
                if(circularBeam != null)
                {
                    foreach(XdeCircularBeamAttach cbap in circularBeam.attachPoints)
                    {
                        if (cbap != null && XdeBehaviour.EnabledInHierarchy(cbap.body))
                        {
                            o.beamAttachPoints.Add(new KeyValuePair<int, Node>(cbap.nodeId >= 0 && cbap.nodeId < circularBeam.NbNodes ? cbap.nodeId : -1, dictBody2Node[cbap.body]));
                        }
                    }
                }                
            }
            // Every coupling in the scene is listed, whether enabled or not. A null target gives a
            // null side, which is drawn as a one-sided curve with the error icon.
            XdeInternalPDcoupling[] ipdcCouplings = UnityEngine.Object.FindObjectsByType<XdeInternalPDcoupling>(FindObjectsSortMode.InstanceID);
            foreach (XdeInternalPDcoupling ipdc in ipdcCouplings)
            {
                ipdcs.Add(ipdc);
                ipdcAssociatedBodies.Add(new KeyValuePair<Node, Node>(ipdc.targetRigidBody1 != null ? dictBody2Node[ipdc.targetRigidBody1] : null, ipdc.targetRigidBody2 != null ? dictBody2Node[ipdc.targetRigidBody2] : null));
            }

            
            // One slot for the root, plus the bodies, the frames and each plugin's count. For
            // example, 5 auto-reduction nodes (4 bodies), 2 frames and a plugin reporting 3 give
            // 1+4+2+3 = 10. Each plugin's CopyNodes must fill exactly its count and advance
            // currentIndex; a slot left null makes ComputeAllPositions throw.
            int numNodes = 1 + tmpNodes.Length + nodes2.Length;
            foreach (IGraphComponent ig in graphsComponents)
            {
                numNodes += ig.NodeCount;
            }

            int currentIndex = 0;

            nodes = new Node[numNodes];
            nodes[0] = rootNode;
            currentIndex++;
            tmpNodes.CopyTo(nodes, currentIndex);
            currentIndex += tmpNodes.Length;
            nodes2.CopyTo(nodes, currentIndex);
            currentIndex += nodes2.Length;
            foreach (IGraphComponent ig in graphsComponents)
            {
                ig.CopyNodes(this, ref currentIndex);
            }
            // Positions are computed last, once every node is in nodes and every tree link is
            // wired.
            ComputeAllPositions();
        }

        /// <summary>
        /// Lays out the tree, then shifts every position so the bounding box, with margins, starts
        /// at 0. Example: a root with two leaf children of width 150 has width 300. Layout puts the
        /// root at (225,0) and the children at (150,150) and (300,150). The minimum x is 150 - 50 =
        /// 100, so everything shifts left by 100. The root lands at 125, the children at 50 and
        /// 200, and rect becomes 350 by 275.
        /// </summary>
        private void ComputeAllPositions()
        {
            rootNode.ComputeWidth();
            // Starting the root centre at half its width makes the leftmost slice begin at x = 0.
            Layout(rootNode, new Vector2(rootNode.width / 2, 0));
            Vector2 minPos = rootNode.position;
            Vector2 maxPos = rootNode.position;
            foreach (Node o in nodes)
            {
                Vector2 p = o.position;
                if (p.x < minPos.x) minPos.x = p.x;
                if (p.y < minPos.y) minPos.y = p.y;
                if (p.x > maxPos.x) maxPos.x = p.x;
                if (p.y > maxPos.y) maxPos.y = p.y;
            }
            // The 50-pixel margins left, right and below, plus the extra 100 and 75 in rect, leave
            // room for the buttons and icons drawn to the right of and below each position.
            minPos.x -= 50;
            maxPos.x += 50;
            maxPos.y += 50;

            foreach (Node o in nodes)
            {
                o.position -= minPos;
            }
            maxPos -= minPos;
            minPos -= minPos;
            rect = new Rect(0, 0, maxPos.x + 100, maxPos.y + 75);
        }

        /// <summary>
        /// Returns the deepest y among this node and its visible descendants. The walk stops at
        /// hidden or collapsed children, so a collapsed frame only reaches its own header.
        /// </summary>
        private float GetDepth(Node node)
        {
            float maxY = node.position.y;
            foreach(Node child in node.children)
            {
                if(child.State == Node.DisplayMode.NORMAL)
                {
                    maxY = Mathf.Max(maxY, GetDepth(child));
                }
            }
          
            return maxY;
        }

        /// <summary>
        /// pos.x is the centre of the slice given to this subtree. Children are placed left to
        /// right, each centred in a slice as wide as its own width, one level (150 pixels) lower.
        /// Hidden children have width 0, so they take no room in the row.
        /// </summary>
        private void Layout(Node node, Vector2 pos)
        {
            node.position = new Vector2(pos.x+75, pos.y);
            float Tx = pos.x - node.width / 2;
            float Ty = pos.y + H_SPAN;
            for(int i=0; i<node.children.Count; i++)
            {
                Node child = node.children[i];
                Tx += child.width / 2;
                Layout(child, new Vector2(Tx, Ty));
                Tx += child.width / 2;
            }
        }

        /// <summary>
        /// About 0.707. Buttons use it to shrink the clickable area to about 71% of the 32-pixel
        /// icon: 32*0.707 is about 22.6, and the offset 32*(1-0.707)/2, about 4.7, keeps that area
        /// centred.
        /// </summary>
        float sqrt2=Mathf.Sqrt(2.0f)/2.0f;

        //Draw bezier lines between a node and its parent, and if relevant, its link to the associated super behaviour
        private void DrawBezierLines(BodyNode node)
        {
            if(node.State == Node.DisplayMode.HIDDEN)
            {
                return;
            }

            Color linkColor=Color.white;
            // OnGUI draws all curves before any icons, so the error flag set here already selects
            // the error icon for this node in the same frame.
            if(node.parent == node)//This case only happens for cut joints (self-link)
            {
                linkColor = errorColor; 
                node.error = true;
            }

            //parent-node link
            Vector2 from = (node.parent != null ? node.parent : rootNode).position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
            // A body with no parent but with a frame is routed through the frame header: one curve
            // from the root to the frame and one from the frame to the body.
            if (node.parent != null || node.associatedSuperBehavior == null)
            {
                Vector2 to = node.position + Vector2.right * (BUTTON_WIDTH / 2);
                Handles.DrawBezier(from, to, from + 60 * Vector2.up, to - 60 * Vector2.up, linkColor, null, 3);
            }
            else
            {
                //parent-node link
                Vector2 from2 = node.associatedSuperBehavior.position + Vector2.right * (BUTTON_WIDTH / 2);
                Vector2 to = node.position + Vector2.right * (BUTTON_WIDTH / 2);
                Handles.DrawBezier(from, from2, from + 60 * Vector2.up, from2 - 60 * Vector2.up, linkColor, null, 3);
                Handles.DrawBezier(from2, to, from2 + 60 * Vector2.up, to - 60 * Vector2.up, linkColor, null, 3);
            }

            //parent-node Mapped Joint link
            if (node.mapAssociatedBodies.Key != null && node.mapAssociatedBodies.Key.State != Node.DisplayMode.HIDDEN && node.mapAssociatedBodies.Value.State != Node.DisplayMode.HIDDEN)
            {                
                Vector2 map1 = node.mapAssociatedBodies.Key.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                Vector2 map2 = node.mapAssociatedBodies.Value.position + Vector2.right * (BUTTON_WIDTH / 2);
                Vector2 from3 = new Vector2((map1.x + map2.x)/2 + 16, (map1.y + map2.y) / 2);
                Vector2 parentFrom3 = (node.parent != null ? node.parent : rootNode).position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                Vector2 to3 = node.position + Vector2.right * (BUTTON_WIDTH / 2);
                Vector2 parentTo3 = new Vector2((parentFrom3.x + to3.x) / 2 - 16, (parentFrom3.y + to3.y) / 2);
                Handles.DrawBezier(from3, parentTo3, from3 + 60 * Vector2.right, parentTo3 - 60 * Vector2.right, Color.grey, null, 3);
            }

            // Cosine and sine of 60 degrees. They move the two snake curve endpoints about 13.9
            // pixels left and 8 pixels up or down from the link midpoint, so the two curves do not
            // meet at one point.
            float cosine=0.5f;
            float sine=Mathf.Sqrt(3)/2;

            //Child-snake Link 1
            if(node.snake1AssociatedBodies.Key != null && node.snake1AssociatedBodies.Value != null && node.snake1AssociatedBodies.Key.State != Node.DisplayMode.HIDDEN && node.snake1AssociatedBodies.Value.State != Node.DisplayMode.HIDDEN)
            {
                Vector2 map1 = node.snake1AssociatedBodies.Key.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                Vector2 map2 = node.snake1AssociatedBodies.Value.position + Vector2.right * (BUTTON_WIDTH / 2);
                Vector2 midVector1 = new Vector2((map1.x + map2.x) / 2 + 16, (map1.y + map2.y) / 2);
                Vector2 parentFrom4 = (node.parent != null ? node.parent : rootNode).position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                Vector2 to3 = node.position + Vector2.right * (BUTTON_WIDTH / 2);
                Vector2 parentTo4 = new Vector2((parentFrom4.x + to3.x) / 2 - 16 * sine, (parentFrom4.y + to3.y) / 2 - 16 * cosine);
                Handles.DrawBezier(midVector1, parentTo4, midVector1 + 60 * Vector2.right, parentTo4 - 60 * Vector2.right, Color.green, null, 3);
            }
            //Child-snake Link 2
            if (node.snake2AssociatedBodies.Key != null && node.snake2AssociatedBodies.Value != null && node.snake2AssociatedBodies.Key.State != Node.DisplayMode.HIDDEN && node.snake2AssociatedBodies.Value.State != Node.DisplayMode.HIDDEN)
            {
                Vector2 map1 = node.snake2AssociatedBodies.Key.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                Vector2 map2 = node.snake2AssociatedBodies.Value.position + Vector2.right * (BUTTON_WIDTH / 2);
                Vector2 midVector1 = new Vector2((map1.x + map2.x) / 2 + 16, (map1.y + map2.y) / 2);
                Vector2 parentFrom4 = (node.parent != null ? node.parent : rootNode).position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                Vector2 to3 = node.position + Vector2.right * (BUTTON_WIDTH / 2);
                Vector2 parentTo4 = new Vector2((parentFrom4.x + to3.x) / 2 - 16 * sine, (parentFrom4.y + to3.y) / 2 + 16 * cosine);
                Handles.DrawBezier(midVector1, parentTo4, midVector1 + 60 * Vector2.right, parentTo4 - 60 * Vector2.right, Color.cyan, null, 3);
            }
            //Beam attach points
            if (node.beamAttachPoints.Count > 0)
            {
                Vector2 beamFrom = node.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;                
                XdeCircularBeam cBeam = node.body as XdeCircularBeam;
                Color bodyColor = node.ComputeColor();
                GUIStyle labelStyle = new GUIStyle();
                labelStyle.normal.textColor = bodyColor;

                foreach (KeyValuePair<int, Node> n in node.beamAttachPoints)
                {
                    Vector2 beamTo = n.Value.position + Vector2.right * (BUTTON_WIDTH / 2);                    
                    int nodeId = n.Key;
                    Color attachColor = (nodeId >= 0 && nodeId <= cBeam.NbNodes - 1) ? bodyColor : errorColor;
                    labelStyle.normal.textColor = attachColor;                    
                    Handles.DrawBezier(beamFrom, beamTo, beamFrom, beamTo - 60*Vector2.right, attachColor, null, 3);
                    Handles.Label(new Vector2(beamTo.x + 2, beamTo.y - H_SPAN / 11), nodeId.ToString(), labelStyle);
                }
                Vector2 labelOffset = new Vector2(beamFrom.x - 10, beamFrom.y);
                labelStyle.normal.textColor = bodyColor;
                Handles.Label(labelOffset, "0.." + (cBeam.NbNodes - 1).ToString(), labelStyle);
            }
            // These lists do not depend on node: coupling pairs are drawn in white and non-reduced
            // edge pairs in light blue.
            DrawBezierLines(ipdcAssociatedBodies, Color.white);
            DrawBezierLines(maximizedAssociatedBodies, new Color(0.5f, 0.5f, 1.0f));
        }

        //Draw bezier lines between the two nodes of each pair in the given list
        private void DrawBezierLines(List<KeyValuePair<Node,Node>> pairList, Color rightColor)
        {
            foreach (KeyValuePair<Node, Node> pair in pairList)
            {
                if(pair.Key != null && pair.Value != null)
                {
                    Vector2 parentFrom = pair.Key.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                    Vector2 parentTo = pair.Value.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                    if (parentFrom.x > parentTo.x)
                    {
                        Vector2 t = parentTo;
                        parentTo = parentFrom;
                        parentFrom = t;
                    }
                    Vector2 midVector = (parentFrom + parentTo)/2 + 60 * Vector2.up;
                    AlignIcon(ref midVector);
                    Handles.DrawBezier(parentFrom, midVector, parentFrom + 60 * Vector2.up, midVector + 40 * Vector2.left, rightColor, null, 3);
                    Handles.DrawBezier(midVector, parentTo, midVector + 40 * Vector2.right, parentTo + 60 * Vector2.up, rightColor, null, 3);
                }
                else if(pair.Key != null || pair.Value != null)
                {
                    Vector2 parentFrom = (pair.Key??pair.Value).position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                    Vector2 midVector = parentFrom + 60*Vector2.up;
                    AlignIcon(ref midVector);                    
                    Handles.DrawBezier(parentFrom, midVector, parentFrom + 60 * Vector2.up, midVector + 40 * Vector2.left, Color.white, null, 3);
                }
            }
        }

        /// <summary>
        /// The atlas grid is 15 columns wide, and GetPNGCoordinates splits its height into 2 *
        /// LINE_COUNT = 4 bands.
        /// </summary>
        const int BUTTON_COUNT = 15;//The number of icons per line in icons image
        const int LINE_COUNT = 2;//The number of icon lines

        //Given an icon index, get the corresponding percentage coordinated in icons image
        void GetPNGCoordinates(NodeType textureIndex, bool isError, out float x, out float y, out float w, out float h)
        {
            int left = ((int)textureIndex) % BUTTON_COUNT;
            float up = isError ? (Mathf.FloorToInt(1 - (int)textureIndex / BUTTON_COUNT)) : (-Mathf.FloorToInt((int)textureIndex / BUTTON_COUNT) - 1);
            x = left / (float)BUTTON_COUNT;
            y = up / (2f * LINE_COUNT);
            w = 1.0f / BUTTON_COUNT;
            h = 1.0f / (2 * LINE_COUNT);
        }

        /// <summary>
        /// Draws a button slightly smaller than the icon, then the icon over it, at the midpoint of
        /// the node's tree link. When a body has no parent but has a frame, the link runs to the
        /// frame header instead. Clicking the button pings, selects and frames the base joint, and
        /// the tooltip comes from GetLabel. The coupling icons are drawn through
        /// DrawJointPairTexture first.
        /// </summary>
        private void DrawJointTexture(BodyNode node, Texture2D icon)
        {
            if (node.State == Node.DisplayMode.HIDDEN)
            {
                return;
            }
            DrawJointPairTexture(ipdcs, ipdcAssociatedBodies, icon, NodeType.INTERNAL_PD_COUPLING);
            
            //parent-node pair Icon
            NodeType texture = GetTexture(node.baseJoint);
            // UNKNOWN covers a missing base joint and any joint type GetTexture does not list;
            // such links get no icon.
            if (texture != NodeType.UNKNOWN)
            {
                Vector2 from = (node.parent != null ? node.parent : rootNode).position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                Vector2 to = node.position + Vector2.right * (BUTTON_WIDTH / 2);
                if(node.parent == null && node.associatedSuperBehavior != null)
                {
                    to = node.associatedSuperBehavior.position + Vector2.right * (BUTTON_WIDTH / 2);
                }
                Vector2 t = (from + to) / 2;
                float x, y, w, h;
                GetPNGCoordinates(texture, node.error, out x, out y, out w, out h);
                float ratio = sqrt2;
                float dSize = 32 * (1 - sqrt2) / 2;
                if (node.baseJoint != null && GUI.Button(new Rect(t.x - 16 + dSize, t.y - 16 + dSize, 32 * ratio, 32 * ratio), new GUIContent("", GetLabel(texture))))
                {
                    EditorGUIUtility.PingObject(node.baseJoint);
                    Selection.activeObject = node.baseJoint;
                    if (SceneView.lastActiveSceneView != null)
                        SceneView.lastActiveSceneView.FrameSelected();
                }
                GUI.DrawTextureWithTexCoords(new Rect(t.x - 16, t.y - 16, 32, 32), icon, new Rect(x, y, w, h));
            }
        }

        /// <summary>
        /// Icon for one edge that is not reduced. It sits halfway between the two nodes, 90 pixels
        /// down, snapped by AlignIcon. A parent index of 0 makes the child its own anchor, so the
        /// icon sits below the child. Body nodes keep their auto-reduction index in nodes, so the
        /// edge's indices address them directly.
        /// </summary>
        private void DrawEdgeTexture(Edge edge, Texture2D icon)
        {
            Node node = nodes[edge.child];
            Node parentNode = (edge.parent > 0 ? nodes[edge.parent] : node);
            NodeType texture = GetTexture(edge.joint);
            Vector2 parentFrom = parentNode.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 90;
            Vector2 parentTo = node.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 90;
            Vector2 parentMidVector = (parentFrom + parentTo) / 2;
            AlignIcon(ref parentMidVector);
            float x, y, w, h;
            GetPNGCoordinates(texture, false, out x, out y, out w, out h);
            float ratio = sqrt2;
            float dSize = 32 * (1 - sqrt2) / 2;
            if (edge.joint != null && GUI.Button(new Rect(parentMidVector.x - 16 + dSize, parentMidVector.y - 16 + dSize, 32 * ratio, 32 * ratio), new GUIContent("", GetLabel(texture))))
            {
                EditorGUIUtility.PingObject(edge.joint);
                Selection.activeObject = edge.joint;
                if (SceneView.lastActiveSceneView != null)
                    SceneView.lastActiveSceneView.FrameSelected();
            }
            GUI.DrawTextureWithTexCoords(new Rect(parentMidVector.x - 16, parentMidVector.y - 16, 32, 32), icon, new Rect(x, y, w, h));

        }

        /// <summary>
        /// The nodes parameter is the coupling list, aligned index by index with pairList, and is
        /// not the field of the same name. The icon uses the error band when either side is
        /// missing. Its position matches the point where DrawBezierLines joins the pair, since the
        /// midpoint does not depend on order.
        /// </summary>
        private void DrawJointPairTexture(List<MonoBehaviour> nodes, List<KeyValuePair<Node, Node>> pairList, Texture2D icon, NodeType textureIndex)
        {
            for (int index = 0; index < pairList.Count; index++)
            {
                MonoBehaviour j = nodes[index];
                KeyValuePair<Node, Node> pair = pairList[index];
                bool isError = pair.Key == null || pair.Value == null;
                float x, y, w, h;
                GetPNGCoordinates(textureIndex, isError, out x, out y, out w, out h);
                if (pair.Key != null && pair.Value != null)
                {
                    Vector2 parentFrom = pair.Key.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                    Vector2 parentTo = pair.Value.position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                    Vector2 midVector = (parentFrom + parentTo) / 2 + 60 * Vector2.up;
                    AlignIcon(ref midVector);
                    float ratio = sqrt2;
                    float dSize = 32 * (1 - sqrt2) / 2;
                    if (j != null && GUI.Button(new Rect(midVector.x - 16 + dSize, midVector.y - 16 + dSize, 32 * ratio, 32 * ratio), new GUIContent("", GetLabel(textureIndex))))
                    {
                        EditorGUIUtility.PingObject(j);
                        Selection.activeObject = j;
                        if (SceneView.lastActiveSceneView != null)
                            SceneView.lastActiveSceneView.FrameSelected();
                    }
                    GUI.DrawTextureWithTexCoords(new Rect(midVector.x - 16, midVector.y - 16, 32, 32), icon, new Rect(x, y, w, h));
                }
                else if (pair.Key != null || pair.Value != null)
                {
                    Vector2 parentFrom = (pair.Key??pair.Value).position + Vector2.right * (BUTTON_WIDTH / 2) + Vector2.up * 30;
                    Vector2 midVector = parentFrom + 60 * Vector2.up;
                    AlignIcon(ref midVector);
                    float ratio = sqrt2;
                    float dSize = 32 * (1 - sqrt2) / 2;
                    if (j != null && GUI.Button(new Rect(midVector.x - 16 + dSize, midVector.y - 16 + dSize, 32 * ratio, 32 * ratio), new GUIContent("", GetLabel(textureIndex))))
                    {
                        EditorGUIUtility.PingObject(j);
                        Selection.activeObject = j;
                        if (SceneView.lastActiveSceneView != null)
                            SceneView.lastActiveSceneView.FrameSelected();
                    }
                    GUI.DrawTextureWithTexCoords(new Rect(midVector.x - 16, midVector.y - 16, 32, 32), icon, new Rect(x, y, w, h));
                }
            }
        }

        /// <summary>
        /// Draws a button sized to the body name and centred on position.x + 70; clicking it pings,
        /// selects and frames the body. A node without a body draws nothing.
        /// </summary>
        private void DrawNode(BodyNode node)
        {
            if (node.State == Node.DisplayMode.HIDDEN)
            {
                return;
            }
            int width = node.body != null ? NameWidth(node.body.name) : 13;
            if (node.body!=null && GUI.Button(new Rect(node.position.x - (width - BUTTON_WIDTH) / 2, node.position.y, width, 30), node.body.name))
            {
                EditorGUIUtility.PingObject(node.body);
                Selection.activeObject = node.body;
                if (SceneView.lastActiveSceneView != null)
                    SceneView.lastActiveSceneView.FrameSelected();
            }
        }

        /// <summary>
        /// Handles.color is set to the frame's colour for the outline and set back to white at the
        /// end, so later Handles drawing is not tinted.
        /// </summary>
        private void DrawNode(SuperBehaviorNode node)
        {
            Handles.color = node.ComputeColor();
            
            //Draw Frame
            if (node.State != Node.DisplayMode.HIDDEN)
            {
                float depth = GetDepth(node);
                // The frame spans the node's width around its centre. When collapsed, its left
                // edge moves right by the expand button size.
                float x1 = node.position.x - node.width / 2 + (BUTTON_WIDTH / 2) + (node.State == Node.DisplayMode.COLLAPSED ? TOOLBAR_HEIGHT + 3 : 0);
                float x2 = node.position.x + node.width / 2 + (BUTTON_WIDTH / 2);
                float y1 = node.position.y - 2;
                // The bottom is the deepest visible descendant's top plus the 30-pixel button
                // height and a 2-pixel margin.
                float y2 = depth + 30 + 2;
                Vector2 A = new Vector2(x1, y1);
                Vector2 B = new Vector2(x2, y1);
                Vector2 C = new Vector2(x1, y2);
                Vector2 D = new Vector2(x2, y2);
                Handles.DrawLine(A, B);
                Handles.DrawLine(B, D);
                Handles.DrawLine(D, C);
                Handles.DrawLine(C, A);
            }
            
            if (node.superBehaviour != null)
            {
                
                    int width = NameWidth(node.superBehaviour.name);
                    if (GUI.Button(new Rect(node.position.x - (width - BUTTON_WIDTH) / 2, node.position.y, width, 30), node.superBehaviour.name))
                    {
                        EditorGUIUtility.PingObject(node.superBehaviour);
                        Selection.activeObject = node.superBehaviour;
                        if (SceneView.lastActiveSceneView != null)
                            SceneView.lastActiveSceneView.FrameSelected();

                    }
                    // The "_" and "O" buttons sit just right of the name button and switch the
                    // state. Positions are recomputed at once without a Refresh, so the state
                    // lasts until the next rebuild.
                    if (node.State == Node.DisplayMode.NORMAL && GUI.Button(new Rect(node.position.x + width - (width - BUTTON_WIDTH) / 2, node.position.y, TOOLBAR_HEIGHT + 3, TOOLBAR_HEIGHT + 3), "_"))
                    {
                        node.Collapse();
                        ComputeAllPositions();
                    }
                    if (node.State == Node.DisplayMode.COLLAPSED && GUI.Button(new Rect(node.position.x + width - (width - BUTTON_WIDTH) / 2, node.position.y, TOOLBAR_HEIGHT + 3, TOOLBAR_HEIGHT + 3), "O"))
                {
                        node.Expand();
                        ComputeAllPositions();
                    }
                
            }
            Handles.color = Color.white;
        }

        /// <summary>
        /// Runs before BeginScrollView so a drag changes the scroll position in the same frame.
        /// lastMousePosition is updated on every mouse event, so a drag's first delta is measured
        /// from the press.
        /// </summary>
        private void PanView()
        {
            if (Event.current.isMouse)
            {
                if (Event.current.type == EventType.MouseDrag)
                {
                    // Pan the view using mouse drags with middle button or with Alt+LeftDrag
                    if ((Event.current.button == 0 && Event.current.modifiers == EventModifiers.Alt) ||
                        (Event.current.button == 2))
                    {
                        var delta = Event.current.mousePosition - lastMousePosition;
                        scrollPosition -= delta;
                        // Use() consumes the drag so controls in the scroll view do not also react
                        // to it.
                        Event.current.Use();
                    }
                }
                lastMousePosition = Event.current.mousePosition;
            }
        }

        Vector2 lastMousePosition = Vector2.zero;
        Color errorColor = Color.red;

        /// <summary>
        /// Drawing order sets what paints on top: all curves first, then joint icons and node
        /// buttons, then icons for edges that are not reduced.
        /// </summary>
        void OnGUI()
        {
            EditorGUILayout.BeginHorizontal("Toolbar", GUILayout.ExpandWidth(true));
 
            if (GUILayout.Button("Refresh", "ToolbarButton", GUILayout.Width(65)))
            {            
                Refresh();
            }
 
            GUILayout.FlexibleSpace();
            EditorGUILayout.EndHorizontal ();

            PanView();
            // The scroll view fills the window below the toolbar, and its content size comes from
            // rect.
            scrollPosition = GUI.BeginScrollView(new Rect(0, TOOLBAR_HEIGHT, position.width, position.height - TOOLBAR_HEIGHT), scrollPosition, rect);

            foreach (Node node in nodes)
            {
                var n = node as BodyNode;
                if (n != null)
                {
                    DrawBezierLines(n);                   
                }
            }
            foreach (Node node in nodes)
            {
                var n = node as BodyNode;
                if (n != null)
                {
                    DrawJointTexture(n, icon);
                    DrawNode(n);
                }
                var n2 = node as SuperBehaviorNode;
                if (n2 != null)
                {
                    DrawNode(n2);
                }
            }
            foreach(Edge edge in edges)
            {
                if (!edge.reduced)
                {
                    DrawEdgeTexture(edge, icon);
                }
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// Moves an icon 32 pixels right and snaps its y into the row band below the level it falls
        /// in. Example: y = 100 gives ceil(100/150) = 1, so 150 + 75 + 15 = 240. A y of exactly 150
        /// also gives 240.
        /// </summary>
        private void AlignIcon(ref Vector2 m)
        {
            m.x = m.x + 32;
            
            m.y = Mathf.Ceil(m.y / H_SPAN) * H_SPAN + H_SPAN / 2 + 15;
        }

        /// <summary>
        /// Tooltip text for an icon. Values without a case here, UNKNOWN and CUT_JOINT, fall back
        /// to the enum name.
        /// </summary>
        private string GetLabel(NodeType node)
        {
            switch (node)
            {
                case NodeType.FREE_JOINT: return "Free joint";
                case NodeType.GROUND: return "Ground";
                case NodeType.PRISMATIC_JOINT: return "Prismatic joint";
                case NodeType.HINGE_JOINT: return "Hinge joint";
                case NodeType.FIXED_JOINT: return "Fixed joint";
                case NodeType.MAPPED_JOINT_PRISMATIC: return "Prismatic mapped joint";
                case NodeType.MAPPED_JOINT_HINGE: return "Hinge mapped joint";
                case NodeType.WELDABLE_JOINT: return "Weldable joint";
                case NodeType.BALL_JONT: return "Ball joint";
                case NodeType.HELICAL_JOINT: return "Helical joint";
                case NodeType.INTERNAL_PD_COUPLING: return "Internal PD coupling";
                case NodeType.CYLINDRICAL_JOINT: return "Cylindrical joint";
                case NodeType.PLANAR_JOINT: return "Planar joint";
                case NodeType.CARDAN_JOINT: return "Cardan joint";
                case NodeType.POINT_ON_LINE: return "Point on line joint";
                case NodeType.POINT_ON_PLANE: return "Point on plane joint";
                case NodeType.LINE_ON_PLANE: return "Line on Plane joint";
                case NodeType.RECTANGULAR: return "Rectangular joint";
                case NodeType.CUBIC: return "Cubic joint";
                case NodeType.SNAKE: return "Snake joint";
                default: return node.ToString();
            }
        }

        /// <summary>
        /// The first matching type wins, so a joint that passes more than one check gets the
        /// earlier icon. A null joint returns UNKNOWN. GROUND, CUT_JOINT and INTERNAL_PD_COUPLING
        /// are never returned here.
        /// </summary>
        private NodeType GetTexture(XdeJoint baseJoint)
        {
            NodeType type = NodeType.UNKNOWN;
            if (baseJoint as XdeFreeJoint != null)
            {
                type = NodeType.FREE_JOINT;
            }
            else if (baseJoint as XdeFixedJoint != null)
            {
                type = NodeType.FIXED_JOINT;
            }
            else if (baseJoint as XdeHingeJoint != null)
            {
                type = NodeType.HINGE_JOINT;
            }
            else if (baseJoint as XdePrismaticJoint != null)
            {
                type = NodeType.PRISMATIC_JOINT;
            }
            else if (baseJoint as XdeMappedJoint != null)
            {
                XdeMappedJoint mapped = baseJoint as XdeMappedJoint;
                // A translational mapped joint uses the prismatic mapped icon and a rotational one
                // the hinge mapped icon; any other mapped type falls back to the free joint icon.
                if (mapped.mappedType == mapped_joint_type.mj_translational)
                {
                    type = NodeType.MAPPED_JOINT_PRISMATIC;
                }
                else if (mapped.mappedType == mapped_joint_type.mj_rotational)
                {
                    type = NodeType.MAPPED_JOINT_HINGE;
                }
                else
                {
                    type = NodeType.FREE_JOINT;
                }
            }
            else if (baseJoint as XdeWeldableJoint != null)
            {
                type = NodeType.WELDABLE_JOINT;
            }
            else if (baseJoint as XdeBallJoint != null)
            {
                type = NodeType.BALL_JONT;
            }
            else if (baseJoint as XdeHelicalJoint != null)
            {
                type = NodeType.HELICAL_JOINT;
            }
            else if (baseJoint as XdeCylindricalJoint != null)
            {
                type = NodeType.CYLINDRICAL_JOINT;
            }
            else if (baseJoint as XdePlanarJoint != null)
            {
                type = NodeType.PLANAR_JOINT;
            }
            else if (baseJoint as XdeCardanJoint != null)
            {
                type = NodeType.CARDAN_JOINT;
            }
            else if (baseJoint as XdePointOnLineJoint != null)
            {
                type = NodeType.POINT_ON_LINE;
            }
            else if (baseJoint as XdePointOnPlaneJoint != null)
            {
                type = NodeType.POINT_ON_PLANE;
            }
            else if (baseJoint as XdeLineOnPlaneJoint != null)
            {
                type = NodeType.LINE_ON_PLANE;
            }
            else if (baseJoint as XdeRectangularJoint != null)
            {
                type = NodeType.RECTANGULAR;
            }
            else if (baseJoint as XdeCubicJoint != null)
            {
                type = NodeType.CUBIC;
            }
            else if (baseJoint as XdeSnakeJoint != null)
            {
                type = NodeType.SNAKE;
            }

            return type;
        }
    }
}
