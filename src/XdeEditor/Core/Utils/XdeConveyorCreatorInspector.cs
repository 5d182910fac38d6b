/*
 * Inspector for XdeConveyorCreator that collects the conveyor's graphical and physical roots, its
 * speed, the size and spacing of its cylinders, its path, its contact materials and collision
 * groups, and optional guides. Buttons then build or remove the conveyor through the component.
 * Most settings go through serialized properties, but the quadratic and cubic Bezier keypoints are
 * edited as plain Transform fields. These are copied out of the component's arrays at the start of
 * each draw, shown with ObjectField, and written back as new arrays under an Undo record when the
 * path section changes. The conveyor type chooses the path section: a linear keypoint list, three
 * or four Bezier points, or a circle arc.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Utils;

namespace XdeEditor.Core.Utils
{
    [CustomEditor(typeof(XdeConveyorCreator))]
    public class XdeConveyorCreatorInspector : Editor
    {
        /// <summary>
        /// Serialized property handles resolved once in OnEnable; the Bezier keypoint arrays are
        /// not among them because they are edited through the Transform fields below.
        /// </summary>
        SerializedProperty desiredVelocity;
        SerializedProperty root;
        SerializedProperty xdeRoot;
        SerializedProperty cylinderDiameter;
        SerializedProperty cylinderDistance;
        SerializedProperty cylinderWidth;

        SerializedProperty conveyorType;
        SerializedProperty conveyorMaterial;
        SerializedProperty conveyorGroup;

        SerializedProperty createGuides;
        SerializedProperty guidesMaterial;
        SerializedProperty guidesGroup;

        SerializedProperty linearKeypoints;

        SerializedProperty circleP0;
        SerializedProperty circleAngle;
        SerializedProperty circleRadius;
        SerializedProperty circleClockwise;
        /// <summary>
        /// Per-draw working copies of the Bezier keypoints, overwritten from the component at the
        /// top of every OnInspectorGUI call.
        /// </summary>
        Transform quadraticP1, quadraticP2, quadraticP3;
        Transform cubicP1, cubicP2, cubicP3, cubicP4;

        void OnEnable()
        {
            desiredVelocity = serializedObject.FindProperty("desiredVelocity");
            root = serializedObject.FindProperty("root");
            xdeRoot = serializedObject.FindProperty("xdeRoot");
            cylinderDiameter = serializedObject.FindProperty("cylinderDiameter");
            cylinderDistance = serializedObject.FindProperty("cylinderDistance");
            cylinderWidth = serializedObject.FindProperty("cylinderWidth");
            
            conveyorType = serializedObject.FindProperty("conveyorType");
            conveyorMaterial = serializedObject.FindProperty("conveyorContactMaterial");
            conveyorGroup = serializedObject.FindProperty("conveyorCollisionGroup");

            createGuides = serializedObject.FindProperty("createGuides");
            guidesMaterial = serializedObject.FindProperty("guidesContactMaterial");
            guidesGroup = serializedObject.FindProperty("guidesCollisionGroup");
            
            linearKeypoints = serializedObject.FindProperty("linearKeypoints");

            circleP0 = serializedObject.FindProperty("circleP0");
            circleAngle = serializedObject.FindProperty("circleAngle");
            circleRadius = serializedObject.FindProperty("circleRadius");
            circleClockwise = serializedObject.FindProperty("circleClockwise");
        }

        public override void OnInspectorGUI()
        {
            var conveyor = target as XdeConveyorCreator;
            // Indexes fixed positions, so quadraticKeypoints must hold at least three entries and
            // cubicKeypoints at least four, or an IndexOutOfRangeException is thrown here.
            quadraticP1 = conveyor.quadraticKeypoints[0];
            quadraticP2 = conveyor.quadraticKeypoints[1];
            quadraticP3 = conveyor.quadraticKeypoints[2];
            cubicP1 = conveyor.cubicKeypoints[0];
            cubicP2 = conveyor.cubicKeypoints[1];
            cubicP3 = conveyor.cubicKeypoints[2];
            cubicP4 = conveyor.cubicKeypoints[3];

            // transforms
            GUILayout.Space(4);
            EditorGUILayout.PropertyField(root, new GUIContent("Root", "Graphical root of the conveyor"));
            EditorGUILayout.PropertyField(xdeRoot, new GUIContent("Xde Root", "Physical root of the conveyor"));

            // velocity
            GUILayout.Space(4);
            EditorGUILayout.PropertyField(desiredVelocity, new GUIContent("Conveyor speed", "m/s"));

            // cylinder dimensions
            GUILayout.Space(4);
            EditorGUILayout.PropertyField(cylinderDiameter, new GUIContent("Cylinder diameter", "in m"));
            EditorGUILayout.PropertyField(cylinderDistance, new GUIContent("Cylinder distance", "Distance between two cylinders, in m"));
            EditorGUILayout.PropertyField(cylinderWidth, new GUIContent("Cylinder width", "in m"));

            // conveyor definition
            GUILayout.Space(4);
            EditorGUILayout.PropertyField(conveyorType, new GUIContent("Conveyor type"));
            EditorGUI.BeginChangeCheck();
            // Switches on the component's field rather than the serialized property, so a type
            // picked just above shows its own section only after it has been applied, on a later
            // repaint.
            switch (conveyor.conveyorType)
            {
                case XdeConveyorCreator.ConveyorType.LINEAR:
                    // Passing true as includeChildren draws the list together with its elements,
                    // and the tooltip says the number of keypoints is not limited.
                    EditorGUILayout.PropertyField(linearKeypoints, new GUIContent("Keypoints", "Illimited number"), true);
                    break;
                case XdeConveyorCreator.ConveyorType.QUADRATIC:
                    GUILayout.Label("Define 3 keypoints to compute quadratic bezier line. X-axis is the main direction.");
                    // The trailing true allows scene objects, so each keypoint can be a Transform
                    // from the open scene.
                    quadraticP1 = EditorGUILayout.ObjectField(new GUIContent("Point 1", "Trajectory will reach this point"), quadraticP1, typeof(Transform), true) as Transform;
                    quadraticP2 = EditorGUILayout.ObjectField(new GUIContent("Point 2", "Trajectory will not reach this point"), quadraticP2, typeof(Transform), true) as Transform;
                    quadraticP3 = EditorGUILayout.ObjectField(new GUIContent("Point 3", "Trajectory will reach this point"), quadraticP3, typeof(Transform), true) as Transform;
                    break;
                case XdeConveyorCreator.ConveyorType.CUBIC:
                    GUILayout.Label("Define 4 keypoints to compute cubic bezier line. X-axis is the main direction.");
                    cubicP1 = EditorGUILayout.ObjectField(new GUIContent("Point 1", "Trajectory will reach this point"), cubicP1, typeof(Transform), true) as Transform;
                    cubicP2 = EditorGUILayout.ObjectField(new GUIContent("Point 2", "Trajectory will not reach this point"), cubicP2, typeof(Transform), true) as Transform;
                    cubicP3 = EditorGUILayout.ObjectField(new GUIContent("Point 3", "Trajectory will not reach this point"), cubicP3, typeof(Transform), true) as Transform;
                    cubicP4 = EditorGUILayout.ObjectField(new GUIContent("Point 4", "Trajectory will reach this point"), cubicP4, typeof(Transform), true) as Transform;
                    break;
                case XdeConveyorCreator.ConveyorType.CIRCLE:
                    GUILayout.Label("Define the circle arc properties");
                    EditorGUILayout.PropertyField(circleP0, new GUIContent("Init point", "Trajectory starts from here"));
                    // Only the tooltip mentions the 0 to 180 degree range; this field does not
                    // clamp the value.
                    EditorGUILayout.PropertyField(circleAngle, new GUIContent("Angle", "Circle angle in degrees (0-180)"));
                    EditorGUILayout.PropertyField(circleRadius, new GUIContent("Radius", "Circle radius, in m"));
                    EditorGUILayout.PropertyField(circleClockwise, new GUIContent("Clockwise", "Direction is clockwise or not"));
                    break;
            }
            // The change check wraps the whole switch, so editing the linear list or the circle
            // properties also runs this block and rewrites both Bezier arrays with their unchanged
            // copies.
            if (EditorGUI.EndChangeCheck())
            {
                // Recorded before the assignment so that undo restores the previous arrays; both
                // arrays are rebuilt whatever the type, which keeps their lengths at three and
                // four.
                Undo.RecordObject(conveyor, "Edit conveyor keypoints");
                conveyor.quadraticKeypoints = new Transform[] { quadraticP1, quadraticP2, quadraticP3 };
                conveyor.cubicKeypoints = new Transform[] { cubicP1, cubicP2, cubicP3, cubicP4 };
            }

            // Conveyor cylinders
            GUILayout.Space(4);
            EditorGUILayout.PropertyField(conveyorMaterial, new GUIContent("Conveyor material", "Applied to cylinders"));
            EditorGUILayout.PropertyField(conveyorGroup, new GUIContent("Conveyor group", "Applied to cylinders"));

            // create guides
            GUILayout.Space(4);
            EditorGUILayout.PropertyField(createGuides, new GUIContent("Create guides", "Guides are along the conveyor"));
            // Reads the component's flag, so toggling guides shows or hides their material and
            // group fields on a later repaint.
            if (conveyor.createGuides)
            {
                EditorGUILayout.PropertyField(guidesMaterial, new GUIContent("Guides material", "Applied to guides"));
                EditorGUILayout.PropertyField(guidesGroup, new GUIContent("Guides group", "Applied to guides"));
            }

            // create
            GUILayout.Space(4);
            GUILayout.Space(15);
            if(GUILayout.Button("Create conveyor"))
            {
                // Building and removal are left to the component, which works from its own stored
                // settings since the inspector passes no arguments.
                conveyor.CreateConveyor();
            }

            if (GUILayout.Button("Destroy conveyor"))
            {
                conveyor.DestroyConveyor();
            }

            // apply modifications
            serializedObject.ApplyModifiedProperties();
        }
    }
}
