/*
 * Provides a Scene view tool for editing a point cloud through a box that the user can rotate,
 * move and resize, with a floating toolbar that removes the points inside the box, copies them to
 * a new database, reorganizes the database or closes the tool. Activate hooks the Scene view and
 * selection events, and UpdateCurrent picks the point cloud and its box. On each Scene view pass,
 * handles write back into the current box before the toolbar is drawn. All state is static and
 * shared, with one box kept per point cloud instance ID until Deactivate clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using xde.unity;
using Color = UnityEngine.Color;
using Plane = UnityEngine.Plane;

namespace InteractEditor.PointCloud {
    public static class PointCloudTools {
        /// <summary>
        /// Box edited in the Scene view; OnScene draws nothing while it is null.
        /// </summary>
        private static BoxEdition                           s_current    = null;
        /// <summary>
        /// Boxes keyed by point cloud instance ID, so returning to a point cloud reuses its earlier
        /// box; emptied only by Clear.
        /// </summary>
        private static Dictionary<int, BoxEdition>          Boxes        = new Dictionary<int, BoxEdition>();
        private static OctopclTreeServer                    s_pointCloud = null;
        public static readonly Color InsideColor       = Color.red;
        public static readonly Color OutsideColor      = Color.white;
        private static readonly Color HandleColor       = new Color(0.96f, 0.62f, 0f);
        /// <summary>
        /// Handle size for the current pass, 15% of HandleUtility.GetHandleSize at the box center,
        /// so the cones keep a similar on-screen size at any zoom; also subtracted when turning
        /// cone distance into a box size.
        /// </summary>
        private static float                                s_size               = 0f;
        
        /// <summary>
        /// Screen area of the toolbar; AlignSceneCameraOnClick ignores clicks inside it so pressing
        /// a button doesn't turn the camera.
        /// </summary>
        private static Rect s_buttonRect;
        /// <summary>
        /// Set by a left-button drag and reset on mouse down, so a mouse up that ends a drag is not
        /// taken as a click.
        /// </summary>
        private static bool s_isDragging;
        /// <summary>
        /// Set by Remove; the close button runs CleanDatabase first when it is set, then resets it.
        /// </summary>
        private static bool s_hasRemoved;

        private static readonly float IconSize     = 26f;
        private static readonly Texture CutIcon     = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/CutIcon.png");
        private static readonly Texture CopyIcon    = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/CopyIcon.png");
        private static readonly Texture RefreshIcon = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/RefreshIcon.png");
        private static readonly Texture CloseIcon   = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/CloseIcon.png");
        /// <summary>
        /// Four 48-pixel buttons plus 5 pixels (197 in all); DrawToolbar never makes the area
        /// narrower than this.
        /// </summary>
        private static readonly float   ToolbarSize = 48f * 4 + 5f;
        private static readonly GUIStyle ToolbarLeft    = new GUIStyle(EditorStyles.miniButtonLeft);
        private static readonly GUIStyle ToolbarMiddle1 = new GUIStyle(EditorStyles.miniButtonMid);
        private static readonly GUIStyle ToolbarMiddle2 = new GUIStyle(EditorStyles.miniButtonMid);
        private static readonly GUIStyle ToolbarRight   = new GUIStyle(EditorStyles.miniButtonRight);
        private static GUIStyle       s_toolbarText  = null;

        /// <summary>
        /// Fixes every button to 48 by 26 pixels with a small right margin, and makes the toolbar
        /// area two icon heights tall (52 pixels): one row for the buttons, one for the size label.
        /// </summary>
        static PointCloudTools() {
            float size = 48f;
            ToolbarLeft.fixedHeight   = IconSize;
            ToolbarLeft.fixedWidth    = size;
            ToolbarMiddle1.fixedHeight = IconSize;
            ToolbarMiddle1.fixedWidth  = size;
            ToolbarMiddle2.fixedHeight = IconSize;
            ToolbarMiddle2.fixedWidth  = size;
            ToolbarRight.fixedHeight   = IconSize;
            ToolbarRight.fixedWidth    = size;
            ToolbarLeft.margin   = new RectOffset(0, 4, 0, 0);
            ToolbarMiddle1.margin = new RectOffset(0, 1, 0, 0);
            ToolbarMiddle2.margin = new RectOffset(0, 1, 0, 0);
            ToolbarRight.margin   = new RectOffset(0, 0, 0, 0);
            s_buttonRect = new Rect(0f, 0f, ToolbarSize, IconSize * 2);
        }

        /// <summary>
        /// Hides Unity's own transform tool so only this tool's handles show. UpdateCurrent then
        /// does its own point cloud lookup, replacing the one set here, and deactivates at once if
        /// the scene has none.
        /// </summary>
        public static void Activate() {
            SceneView.duringSceneGui += OnScene;
            Tools.current = Tool.None;
            Selection.selectionChanged += OnSelectionChanged;

            if (Selection.activeGameObject != null) {
                s_pointCloud = Selection.activeGameObject.GetComponent<OctopclTreeServer>();
            }

            UpdateCurrent();
        }

        /// <summary>
        /// Reverses Activate, restores the Move tool and drops every box, so a later Activate
        /// starts with new ones.
        /// </summary>
        public static void Deactivate() {
            SceneView.duringSceneGui -= OnScene;
            Tools.current = Tool.Move;
            Selection.selectionChanged -= OnSelectionChanged;
            Clear();
        }

        /// <summary>
        /// When the selection is cleared, the point cloud is selected again so the tool keeps a
        /// target; any other change reruns UpdateCurrent, which may switch to another point cloud's
        /// box.
        /// </summary>
        private static void OnSelectionChanged() {
            if (Selection.activeGameObject == null && s_pointCloud != null && s_pointCloud.gameObject != null) {
                Selection.objects = new UnityEngine.Object[] { s_pointCloud };
                Selection.activeGameObject = s_pointCloud.gameObject;
            }
            else {
                UpdateCurrent();
            }
        }

        /// <summary>
        /// Runs for each Scene view GUI event. The handle size and styles must be set before the
        /// steps that use them, and the toolbar comes last so it is drawn over the handles.
        /// </summary>
        private static void OnScene(SceneView p_sceneview) {
            if (s_current == null) {
                return;
            }
            s_size = HandleUtility.GetHandleSize(s_current.Position) * 0.15f;
            InitStyles();
            AlignSceneCameraOnClick();
            DrawTransformHandles();
            DrawScaleHandles(HandleColor);
            DrawCube(s_current.Position, s_current.Scale, HandleColor, 3f);
            DrawToolbar();
        }

        /// <summary>
        /// Each box releases its own data before the dictionary is emptied.
        /// </summary>
        private static void Clear() {
            foreach (var t in Boxes.Values) {
                t.Clear();
            }
            Boxes.Clear();
            s_current    = null;
            s_pointCloud = null;
        }

        /// <summary>
        /// Prefers the selected object's component. Otherwise it starts from the first one found in
        /// the scene, and any later one whose name lacks "crop" replaces it, so the last such name
        /// wins. For example, with A, A_crop_x and B returned in that order, B is used; with only
        /// crop copies, the first is kept; with none, null is returned.
        /// </summary>
        private static OctopclTreeServer FindOctopcl() {
            OctopclTreeServer octopcl = null;
            if (Selection.activeGameObject != null) {
                octopcl = Selection.activeGameObject.GetComponent<OctopclTreeServer>();
            }
            if (octopcl == null) {
                OctopclTreeServer[] octopcls = UnityEngine.Object.FindObjectsByType<OctopclTreeServer>(FindObjectsSortMode.None);
                if (octopcls.Length > 0) {
                    octopcl = octopcls[0];
                }
                foreach (OctopclTreeServer or in octopcls) {
                    if (!or.name.Contains("crop")) {
                        octopcl = or;
                    }
                }
            }
            return octopcl;
        }

        /// <summary>
        /// With no point cloud found, shows a dialog and deactivates. Otherwise reuses the box
        /// stored under the cloud's instance ID or creates and stores a new one, centers the last
        /// active Scene view on it while keeping rotation and zoom, and refreshes the box.
        /// </summary>
        private static void UpdateCurrent() {
            s_pointCloud = FindOctopcl();
            if (s_pointCloud == null) {
                EditorUtility.DisplayDialog("[Point Cloud Toolbox]", "No point cloud found in the scene.", "ok");
                Deactivate();
                return;
            }

            if (Boxes.ContainsKey(s_pointCloud.GetInstanceID())) {
                s_current = Boxes[s_pointCloud.GetInstanceID()];
            }
            else {
                s_current = CreateBox();
                Boxes.Add(s_pointCloud.GetInstanceID(), s_current);
            }
            SceneView.lastActiveSceneView.LookAt(s_current.Position, SceneView.lastActiveSceneView.rotation, SceneView.lastActiveSceneView.size);
            s_current.UpdateBox();
        }

        private static BoxEdition CreateBox() {
            return new BoxEdition(s_pointCloud);
        }

        /// <summary>
        /// Built lazily on the first Scene pass because GUI.skin can only be read during GUI calls,
        /// not in the static constructor.
        /// </summary>
        private static void InitStyles() {
            if (s_toolbarText == null) {
                s_toolbarText = new GUIStyle(GUI.skin.box) {
                    alignment    = TextAnchor.MiddleCenter,
                    margin       = new RectOffset(0, 0, 0, 0),
                    fixedHeight  = IconSize,
                };
            }
        }

        /// <summary>
        /// A left click without Alt, outside the toolbar, casts the mouse ray at the box and turns
        /// the camera to face the hit face. Any drag between mouse down and mouse up cancels this,
        /// so orbiting the view or moving handles leaves the camera alone.
        /// </summary>
        private static void AlignSceneCameraOnClick() {
            if (s_buttonRect.Contains(Event.current.mousePosition)) {
                return;
            }
            if (Event.current.button == 0 && !Event.current.alt) {
                switch (Event.current.type) {
                    case EventType.MouseDrag:
                        s_isDragging = true;
                        break;
                    case EventType.MouseDown:
                        s_isDragging = false;
                        break;
                    case EventType.MouseUp:
                    // Used is handled like MouseUp because a handle may already have consumed the
                    // release.
                    case EventType.Used:
                        if (s_isDragging) {
                            break;
                        }
                        Ray ray = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition);
                        if (s_current.Raycast(ray, out Vector3 position, out Vector3 normal)) {
                            // LookRotation(-normal) looks into the hit face from outside; the call
                            // keeps the current zoom, switches to an orthographic view and
                            // animates the move.
                            SceneView.lastActiveSceneView.LookAt(position, Quaternion.LookRotation(-normal), SceneView.lastActiveSceneView.size, true, false);
                        }
                        break;
                }
            }
        }

        private static void DrawPlane(Vector3 p_forward, Vector3 p_right, Vector3 p_up, float p_position, float p_width, float p_height) {
            Vector3 positionVector = p_forward * p_position;
            Vector3 heightVector   = p_up * p_height;
            Vector3 widthVector    = p_right * p_width;
            Vector3 position       = s_current.Position + positionVector;
            Vector3 upRight       = position + heightVector + widthVector;
            Vector3 downLeft      = position - heightVector - widthVector;
            Vector3 upLeft        = position - heightVector + widthVector;
            Vector3 downRight     = position - heightVector + widthVector;
            Debug.DrawLine(upRight,   upLeft,   Color.blue);
            Debug.DrawLine(upLeft,    downLeft, Color.blue);
            Debug.DrawLine(downLeft,  downRight,   Color.blue);
            Debug.DrawLine(downRight, upRight,  Color.blue);
            Debug.DrawLine(downLeft,  upRight,  Color.blue);
            Debug.DrawRay(position, p_forward * 100f, Color.red);
        }

        /// <summary>
        /// Rotation is stored before the position handle is drawn, so the move arrows follow the
        /// new rotation in the same pass. Each handle has its own change check, so only the value
        /// that was edited is written back.
        /// </summary>
        private static void DrawTransformHandles() {
            EditorGUI.BeginChangeCheck();
            Quaternion rotation = Handles.RotationHandle(s_current.Rotation, s_current.Position);
            if (EditorGUI.EndChangeCheck()) {
                s_current.Rotation = rotation;
            }
            EditorGUI.BeginChangeCheck();
            Vector3 position = Handles.PositionHandle(s_current.Position, s_current.Rotation);
            if (EditorGUI.EndChangeCheck()) {
                s_current.Position = position;
            }
        }

        /// <summary>
        /// Places the two cones at plus and minus p_length along p_axe from the center, not on the
        /// box faces; center and size are then derived as in ScaleHandle2.
        /// </summary>
        private static void ScaleHandle(Vector3 p_axe, float p_length, Func<float, Vector3> p_changeScale) {
            EditorGUI.BeginChangeCheck();
            Vector3 handle = p_axe * p_length;
            Vector3 max    = Handles.Slider(s_current.Position + handle, p_axe, s_size, Handles.ConeHandleCap, 0.5f);
            Vector3 min    = Handles.Slider(s_current.Position - handle, -p_axe, s_size, Handles.ConeHandleCap, 0.5f);
            
            if (EditorGUI.EndChangeCheck()) {
                s_current.Position = (max + min) / 2f;
                s_current.Scale = p_changeScale(Vector3.Distance(max, min) - s_size);
            }
        }

        /// <summary>
        /// Center of the plane's face, offset along the plane normal by half a handle size.
        /// </summary>
        private static Vector3 ScaleHandlePosition(Plane p_plane) {
            return p_plane.ClosestPointOnPlane(s_current.Position) + p_plane.normal * s_size * 0.5f;
        }

        /// <summary>
        /// Puts one cone on each of two opposite faces, and dragging one moves only that face. The
        /// new center is the midpoint of the cones, and the size is their distance minus s_size,
        /// which removes both half-size offsets. For example, with outward normals, faces at x=0
        /// and x=2 and s_size 0.2, the cones sit at -0.1 and 2.1; dragging the upper cone to 3.1
        /// gives center 1.5 and width 3.2 - 0.2 = 3.
        /// </summary>
        private static void ScaleHandle2(Plane p_maxPlane, Plane p_minPlane, Func<float, Vector3> p_changeScale) {
            EditorGUI.BeginChangeCheck();
            Vector3 max = Handles.Slider(ScaleHandlePosition(p_maxPlane), p_maxPlane.normal, s_size, Handles.ConeHandleCap, 0.5f);
            Vector3 min = Handles.Slider(ScaleHandlePosition(p_minPlane), p_minPlane.normal, s_size, Handles.ConeHandleCap, 0.5f);
            if (EditorGUI.EndChangeCheck()) {
                s_current.Position = (max + min) / 2f;
                s_current.Scale = p_changeScale(Vector3.Distance(max, min) - s_size);
            }
        }

        /// <summary>
        /// Each lambda copies the current scale and replaces only the axis being dragged, so the
        /// other two sizes stay unchanged.
        /// </summary>
        private static void DrawScaleHandles(Color p_color) {
            Handles.color = p_color;
            ScaleHandle2(s_current.RightPlane, s_current.LeftPlane,     p_value => {
                Vector3 scale = s_current.Scale;
                scale.x = p_value;
                return scale;
            });
            ScaleHandle2(s_current.UpPlane, s_current.DownPlane,        p_value => {
                Vector3 scale = s_current.Scale;
                scale.y = p_value;
                return scale;
            });
            ScaleHandle2(s_current.ForwardPlane, s_current.BackwardPlane, p_value => {
                Vector3 scale = s_current.Scale;
                scale.z = p_value;
                return scale;
            });
        }

        /// <summary>
        /// Wire cube aligned to the world axes; the box rotation is not applied.
        /// </summary>
        private static void DrawCube(Vector3 p_center, Vector3 p_scale, Color p_color) {
            Handles.color = p_color;
            Handles.DrawWireCube(p_center, p_scale);
        }

        /// <summary>
        /// Draws the box as one thick anti-aliased line. The 16 points are ordered so a single
        /// polyline covers all 12 edges, walking some of them twice. Corners are built around the
        /// origin, then rotated by the current box's rotation (not a parameter) and moved to
        /// p_center.
        /// </summary>
        private static void DrawCube(Vector3 p_center, Vector3 p_scale, Color p_color, float p_thickness) {
            var hx = p_scale.x / 2;
            var hy = p_scale.y / 2;
            var hz = p_scale.z / 2;
            Vector3[] points = new[] {
                new Vector3(-hx, -hy, -hz),
                new Vector3(-hx, -hy,  hz),
                new Vector3(-hx,  hy,  hz),
                new Vector3(-hx,  hy, -hz),
                new Vector3(-hx, -hy, -hz),
                new Vector3( hx, -hy, -hz),
                new Vector3( hx, -hy,  hz),
                new Vector3( hx,  hy,  hz),
                new Vector3( hx,  hy, -hz),
                new Vector3( hx, -hy, -hz),
                new Vector3( hx,  hy, -hz),
                new Vector3(-hx,  hy, -hz),
                new Vector3(-hx,  hy,  hz),
                new Vector3( hx,  hy,  hz),
                new Vector3( hx, -hy,  hz),
                new Vector3(-hx, -hy,  hz),
            };

            for (int i = 0; i < points.Length; i++) {
                points[i] = p_center + s_current.Rotation * points[i];
            }

            Handles.color = p_color;
            Handles.DrawAAPolyLine(p_thickness, points);
        }

        /// <summary>
        /// Anchors the toolbar above the box's top face, at a point half the box height plus half a
        /// handle size above the center, projected to the screen. WorldToScreenPoint counts y from
        /// the bottom while GUI counts from the top, so y is flipped using the camera pixel height.
        /// </summary>
        private static void DrawToolbar() {
            Handles.BeginGUI();
            Camera camera = SceneView.lastActiveSceneView.camera;

            
            Vector3 position  = s_current.Position + s_current.Up * (s_current.Scale.y + s_size) * 0.5f;
            Vector3 guiCenter = camera.WorldToScreenPoint(position);
            float   space  = 20f;
            float   height = SceneView.lastActiveSceneView.camera.pixelHeight;

            // Calculer la largeur nécessaire pour le texte
            string text         = string.Format("{0:0.##}m x {1:0.##}m x {2:0.##}m", s_current.Scale.x, s_current.Scale.y, s_current.Scale.z);
            Vector2 textSize    = s_toolbarText.CalcSize(new GUIContent(text));
            // The area widens to fit the size label, and the buttons are centered with a left
            // space; for example, a 237-pixel label gives a 237-pixel area and a 20-pixel offset,
            // since (237 - 197) / 2 = 20.
            s_buttonRect.width  = Math.Max(ToolbarSize, textSize.x);
            float toolbarOffset = (float)Math.Round((s_buttonRect.width - ToolbarSize) * 0.5f);

            // Centered horizontally on the anchor and raised above it by its own height plus 20
            // pixels.
            s_buttonRect.position = new Vector2(guiCenter.x - s_buttonRect.width * 0.5f, height - guiCenter.y - s_buttonRect.height - space);
            GUILayout.BeginArea(s_buttonRect);
            GUILayout.BeginHorizontal(GUILayout.Height(ToolbarLeft.fixedHeight));
            GUILayout.Space(toolbarOffset);
            if (GUILayout.Button(CutIcon, ToolbarLeft, GUILayout.ExpandHeight(true))) {
                Remove();
            }
            if (GUILayout.Button(CopyIcon, ToolbarMiddle1, GUILayout.ExpandHeight(true))) {
                Crop();
            }
            if (GUILayout.Button(RefreshIcon, ToolbarMiddle2, GUILayout.ExpandHeight(true))) {
                CleanDatabase();
                Debug.Log("[PointCloud] Successfully cleaned database");
            }
            if (GUILayout.Button(CloseIcon, ToolbarRight, GUILayout.ExpandHeight(true))) {
                if (s_hasRemoved) {
                    CleanDatabase();
                }
                s_hasRemoved = false;
                Deactivate();
                return; // Sortir immédiatement pour éviter l'accès aux objets supprimés
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Box(text, s_toolbarText, GUILayout.ExpandWidth(true));
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
            Handles.EndGUI();
        }

        /// <summary>
        /// Writes the points inside the box to a new database next to the source file, named as its
        /// path without extension plus _crop_ and a timestamp, e.g. scan.db gives
        /// scan_crop_yyyyMMdd_HHmmss.db; FindOctopcl passes over such names when another cloud
        /// exists.
        /// </summary>
        private static void Crop() {
            if (s_current == null) {
                Debug.LogError("[PointCloud] Select a Point Cloud");
                return;
            }
            string path = Path.ChangeExtension(s_pointCloud.filePath, null) + "_crop_" + GetTimestamp(DateTime.Now) + ".db";
            if (s_current.Crop(path)) {
                Debug.Log("[PointCloud] " + s_pointCloud.name + " successfully cropped. New database created in " + path);
            }
        }

        /// <summary>
        /// Records the removal so that closing the toolbar reorganizes the database.
        /// </summary>
        private static void Remove() {
            if (s_current == null) {
                Debug.LogError("[PointCloud] Select a Point Cloud");
                return;
            }
            s_hasRemoved = true;
            s_current.Remove();
        }

        /// <summary>
        /// Shows a fixed 5% progress bar while the box's Vacuum runs, then clears it.
        /// </summary>
        private static void CleanDatabase() {
            if (s_current == null) {
                Debug.LogError("[PointCloud] Select a Point Cloud");
                return;
            }
            EditorUtility.DisplayProgressBar("[Point Cloud Toolbox]", "Reorganizing point cloud database", 0.05f);
            s_current.Vacuum();
            EditorUtility.ClearProgressBar();
        }

        /// <summary>
        /// Local time to the second, with an underscore between date and time.
        /// </summary>
        private static string GetTimestamp(DateTime p_value) {
            return p_value.ToString("yyyyMMdd_HHmmss");
        }
    }
}
