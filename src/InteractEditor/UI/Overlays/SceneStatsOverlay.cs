/*
 * Gathers scene-wide and selection counts of meshes, triangles, point-cloud points and cable
 * nodes, and shows them in a Scene view overlay with over-budget values in red. The overlay only
 * renders static counters held by SceneStatsUtils and never computes them itself. While an overlay
 * is displayed, SetCalculationActive ties CalculateStats to hierarchy and selection changes.
 * CalculateStats refreshes the counters and then hides and re-shows every stats overlay. Triangle
 * and cable counts are not recomputed in play mode and keep their last edit-mode values.
 */
using UnityEditor;
using UnityEditor.Overlays;
using UnityEngine;
using UnityEngine.UIElements;
using xde.unity;

namespace InteractEditor.UI.Overlays
{
    [Overlay(typeof(SceneView), "INTERACT/SceneStats", "Scene Stats", defaultDisplay = true)]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/interact_icon.png")]
    public class SceneStatsOverlay : Overlay
    {
        public SceneStatsOverlay() : base()
        {
            // Showing or hiding this overlay switches the shared stats calculation on or off.
            displayedChanged -= SceneStatsUtils.SetCalculationActive;
            displayedChanged += SceneStatsUtils.SetCalculationActive;


            // Cables found at creation flag a cable node recount whenever their node count
            // changes. Removing before adding keeps one subscription per cable.
            var cables = Object.FindObjectsByType<Interact.Simulation.CableGenerator>(FindObjectsSortMode.None);
            foreach (var cable in cables)
            {
                cable.Cable.OnNumberOfNodesChanged -= SceneStatsUtils.CanUpdateCableNodesCount;
                cable.Cable.OnNumberOfNodesChanged += SceneStatsUtils.CanUpdateCableNodesCount;

            }
        }

        public override VisualElement CreatePanelContent()
        {
            VisualElement root = new();

            // labels who does not interact with selection
            ColorUtility.TryParseHtmlString("#b9b9b9ff", out var grey);
            // Turns red above 10000 meshes.
            Label meshCount = new($"Total meshes:   {SceneStatsUtils.totalMeshesCount.ToString()}")
            {
                style = { color = SceneStatsUtils.totalMeshesCount > 10000 ? Color.red : grey },
            };

            root.Add(meshCount);

            bool playing = Application.isPlaying;
            // Worked example: 2,500,000 with "{0:#,,.##}M" is divided by 1000 for each comma
            // before the point and prints "2.5M", while 999,999 prints in full. Play mode shows
            // "--" because the count is not refreshed then. The label turns red above 8,000,000.
            var polyCountString = playing ? "--" : $"{string.Format(SceneStatsUtils.totalPolyCount >= 1000000 ? "{0:#,,.##}M" : "{0}", SceneStatsUtils.totalPolyCount)}";
            Label polyCount = new($"Total polygons:   {polyCountString}")
            {
                style = { color = playing ? Color.gray : SceneStatsUtils.totalPolyCount > 8000000 ? Color.red : grey },
            };

            root.Add(polyCount);

            // The point and cable lines appear only when their totals are non-zero.
            if (SceneStatsUtils.totalPointCount != 0)
            {
                var totalPointCountString = $"{string.Format(SceneStatsUtils.totalPointCount >= 1000000 ? "{0:#,,.##}M" : "{0}", SceneStatsUtils.totalPointCount)}";
                Label totalPointCount = new($"Total points:   {totalPointCountString}");

                root.Add(totalPointCount);
            }

            if (SceneStatsUtils.totalCableNodeCount != 0)
            {
                // Red above 500 nodes, grey in play mode.
                Label cableNodeCount = new($"Total cables nodes: {SceneStatsUtils.totalCableNodeCount}")
                {
                    style = { color = playing ? Color.gray : SceneStatsUtils.totalCableNodeCount > 500 ? Color.red : grey },

                };

                root.Add(cableNodeCount);
            }



            // labels that interact with selection
            if (Selection.activeGameObject != null)
            {
                // Plain heading line above the selection counts, which are shown only while a
                // GameObject is selected.
                Label selection = new($"-- Selection")
                {
                    style =
                    {
                        color = Color.gray,
                        alignContent = Align.Center,
                    }
                };

                root.Add(selection);

                Label selectMeshCount = new($"Meshes in selection:   {SceneStatsUtils.selectedMeshesCount.ToString()}");
                root.Add(selectMeshCount);

                // Only values above 1,000,000 switch to the millions form here, so exactly
                // 1,000,000 prints in full.
                var polyCountSelectString = playing ? "--" : string.Format(SceneStatsUtils.selectedPolyCount > 1000000 ? "{0:#,,.##}M" : "{0}", SceneStatsUtils.selectedPolyCount);
                Label polyCountSelect = new($"Polygons in selection:   {polyCountSelectString}")
                {
                    style = { color = playing ? Color.gray : grey },

                };

                root.Add(polyCountSelect);
            }

            return root;
        }
    }

    /// <summary>
    /// Static counters shared by every stats overlay, plus the state that decides when cable nodes
    /// are recounted.
    /// </summary>
    public static class SceneStatsUtils
    {
        internal static int totalMeshesCount = 0;
        internal static ulong totalPolyCount = 0;

        internal static int selectedMeshesCount = 0;
        internal static int selectedPolyCount = 0;

        internal static ulong totalPointCount = 0;

        internal static int totalCableNodeCount = 0;

        /// <summary>
        /// Set by cable node-count events or by a change in the number of cables. CalculateStats
        /// recounts nodes only while this is set.
        /// </summary>
        private static bool m_canUpdateCableNodesCount;

        /// <summary>
        /// Number of cables at the last check, compared on each run to catch cables that were added
        /// or removed.
        /// </summary>
        private static int m_cableCount;

        /// <summary>
        /// Subscribed to each cable's node-count event. It only raises the flag, and the recount
        /// happens on the next CalculateStats.
        /// </summary>
        public static void CanUpdateCableNodesCount()
        {
            m_canUpdateCableNodesCount = true;
        }

        private static void CalculateStats()
        {
            bool playing = Application.isPlaying;

            // Every MeshFilter is counted, including those with no mesh assigned.
            MeshFilter[] allMeshes = Object.FindObjectsByType<MeshFilter>(FindObjectsSortMode.None);

            totalMeshesCount = allMeshes.Length;

            // Polygons can't be computed in play mode
            if (!playing)
            {
                totalPolyCount = 0;
                foreach (var mesh in allMeshes)
                {
                    if (mesh.sharedMesh != null)
                    {
                        // Only triangle submeshes count, at one triangle per three indices, so a
                        // submesh with 36 indices adds 12. Other topologies add nothing.
                        for (int subMeshIndex = 0; subMeshIndex < mesh.sharedMesh.subMeshCount; subMeshIndex++)
                        {
                            if (mesh.sharedMesh.GetTopology(subMeshIndex) == MeshTopology.Triangles)
                            {
                                totalPolyCount += mesh.sharedMesh.GetIndexCount(subMeshIndex) / 3;
                            }
                        }
                    }
                }

                var cables = Object.FindObjectsByType<Interact.Simulation.CableGenerator>(FindObjectsSortMode.None);

                // Example: going from 2 cables to 3 sets the flag even if no node event fired, so
                // the new cable's nodes get counted.
                if (m_cableCount != cables.Length)
                {
                    m_cableCount = cables.Length;
                    m_canUpdateCableNodesCount = true;
                }

                if (m_canUpdateCableNodesCount)
                {
                    totalCableNodeCount = 0;
                    foreach (var cable in cables)
                    {

                        // Removing before adding keeps one subscription per cable across repeated
                        // recounts, and it also covers cables created after the overlay.
                        cable.Cable.OnNumberOfNodesChanged -= CanUpdateCableNodesCount;
                        cable.Cable.OnNumberOfNodesChanged += CanUpdateCableNodesCount;
                        totalCableNodeCount += cable.Cable.NumberOfNodes;
                        m_canUpdateCableNodesCount = false;
                    }
                }
            }

            // Point totals are summed in play mode too, unlike the triangle and cable counts.
            var pointClouds = Object.FindObjectsByType<OctopclTreeServer>(FindObjectsSortMode.None);
            totalPointCount = 0;
            foreach (OctopclAbstractTree pointCloud in pointClouds)
            {
                totalPointCount += pointCloud.pointCount;
            }

            if (Selection.activeGameObject != null)
            {
                var gameObjectSelect = Selection.gameObjects;

                var meshSelect = new System.Collections.Generic.HashSet<MeshFilter>(); //To manage objects with multiple selection requirement

                foreach (GameObject gameObject in gameObjectSelect)
                {

                    // Inactive selected objects add nothing, and the false argument leaves out
                    // inactive children.
                    if (gameObject.activeInHierarchy)
                    {
                        var meshesForThisObject = gameObject.GetComponentsInChildren<MeshFilter>(false);
                        foreach (var mesh in meshesForThisObject)
                        {
                            meshSelect.Add(mesh);
                        }
                    }
                }

                // When nothing is selected this block is skipped and the selection counters keep
                // their old values, which the overlay does not show in that case.
                selectedMeshesCount = meshSelect.Count;

                if (!playing)
                {
                    // Calculate selected polygon count
                    selectedPolyCount = 0;
                    foreach (var mesh in meshSelect)
                    {
                        if (mesh.sharedMesh != null)
                        {
                            for (int subMeshIndex = 0; subMeshIndex < mesh.sharedMesh.subMeshCount; subMeshIndex++)
                            {
                                if (mesh.sharedMesh.GetTopology(subMeshIndex) == MeshTopology.Triangles)
                                {
                                    selectedPolyCount += (int)mesh.sharedMesh.GetIndexCount(subMeshIndex) / 3;
                                }
                            }
                        }
                    }
                }
            }

            UpdateStats();
        }

        /// <summary>
        /// Wired to displayedChanged. True removes and then adds both handlers, so repeated calls
        /// leave one subscription each. False removes both handlers.
        /// </summary>
        internal static void SetCalculationActive(bool isOverlayDisplayed)
        {
            if (isOverlayDisplayed)
            {
                EditorApplication.hierarchyChanged -= CalculateStats;
                Selection.selectionChanged -= CalculateStats;
                EditorApplication.hierarchyChanged += CalculateStats;
                Selection.selectionChanged += CalculateStats;
            }
            else
            {
                EditorApplication.hierarchyChanged -= CalculateStats;
                Selection.selectionChanged -= CalculateStats;
            }
        }

        /// <summary>
        /// Labels copy the counters when they are built and are not updated later, so each open
        /// stats overlay is hidden and shown again after every recalculation. This also fires
        /// displayedChanged twice, which unsubscribes and then resubscribes CalculateStats.
        /// </summary>
        private static void UpdateStats()
        {
            foreach (SceneView item in SceneView.sceneViews)
            {
                item.TryGetOverlay("INTERACT/SceneStats", out Overlay overlay);
                if (overlay != null)
                {
                    overlay.displayed = false;
                    overlay.displayed = true;
                }
            }
        }
    }
}
