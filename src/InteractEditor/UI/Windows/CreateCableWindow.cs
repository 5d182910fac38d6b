/*
 * Collects the selected game objects and cable settings, then turns each selected object into a
 * cable, built from its mesh or from its spline. OnInitView looks up the UI elements, OnInitData
 * wires the callbacks, fills the list from the selection and picks a generation mode, and
 * OnInitController applies the material and sets the Create button state. Each selection change
 * refills the list, checks it against the mode and updates the button. Create runs over
 * Selection.gameObjects inside one Undo group, which it reverts on cancel and collapses otherwise,
 * then closes the window. Showing the help box adds 50 to the window height, and a flag lets
 * hiding remove it once.
 */
using Interact.Simulation;
using InteractEditor.Simulation;
using InteractEditor.UI.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;

namespace InteractEditor.UI.Windows
{
    /// <summary>
    /// <para type="description">Window for cable creation tool.</para>
    /// </summary>
    public class CreateCableWindow : BaseWindow
    {
        private EnumField m_genMode;
        private VisualElement m_properties;
        private ListView m_gameObjectsListView;
        private ButtonsFooter m_buttonsFooter;
        private IntegerField m_nodesPerMeter;
        private DoubleField m_radius;
        private EnumField m_material;
        private DoubleField m_density;
        private DoubleField m_youngModulus;
        private DoubleField m_poissonRatio;
        private Toggle m_preformedCable;
        private HelpBox m_helpBox;

        /// <summary>
        /// Mirrors the current editor selection and is the ListView's itemsSource, so it is
        /// refilled in place rather than replaced.
        /// </summary>
        private List<GameObject> m_gameObjectList;
        private const int MAX_LIST_ITEMS_VISIBLE_COUNT = 4;

        /// <summary>
        /// True while DisplayHelpBox has added 50 to the window height and HideHelpBox has not yet
        /// taken it back, so that hiding never shrinks the window twice.
        /// </summary>
        private bool m_hasWindowToResizeForHelpBox;

        /// <summary>
        /// Shows the window
        /// </summary>
        public static void Window()
        {
            // Opens a utility window on a 465 by 460 rect from GetScreenCenteredRect; the position
            // is then set again to the same rect.
            EditorWindow t_editorWindow = GetWindowWithRect(typeof(CreateCableWindow), GetScreenCenteredRect(465f,460), true, "Create Cable");

            t_editorWindow.position = GetScreenCenteredRect(465f,460);
            t_editorWindow.Show();
            // Adding 100 to the minimum height and setting max equal to min makes the window
            // fixed-size; the help box later changes the height through the same pair.
            t_editorWindow.minSize += new Vector2(0,100);
            t_editorWindow.maxSize = t_editorWindow.minSize;
        }

        /// <summary>
        /// Init components' view
        /// </summary>
        protected override void OnInitView()
        {
            // The window starts at its base height, matching the help box being hidden below.
            m_hasWindowToResizeForHelpBox = false;

            m_genMode = Root.Q<EnumField>("genMode");

            m_gameObjectsListView = Root.Q<ListView>("listview");
            m_gameObjectsListView.style.display = DisplayStyle.Flex;
            // Each row is an ObjectField restricted to GameObject, which shows the selected object
            // for that row.
            m_gameObjectsListView.makeItem = () => new ObjectField { objectType = typeof(GameObject) };

            m_gameObjectList = new List<GameObject>();

            m_gameObjectsListView.itemsSource = m_gameObjectList;
            m_gameObjectsListView.selectionType = SelectionType.Multiple;
            // Binding copies the list entry at the row index into that row's field.
            m_gameObjectsListView.bindItem = (p_element, p_i) => ((ObjectField)p_element).value = m_gameObjectList[p_i];

            // Fixes the list at six row heights, since max is set equal to min.
            m_gameObjectsListView.style.minHeight = 6f * m_gameObjectsListView.fixedItemHeight;
            m_gameObjectsListView.style.maxHeight = m_gameObjectsListView.style.minHeight;

            m_nodesPerMeter = Root.Q<IntegerField>("nodesNbField");

            m_radius = Root.Q<DoubleField>("radiusField");

            m_helpBox = Root.Q<HelpBox>("helpBox");
            m_helpBox.style.display = DisplayStyle.None;

            m_material = Root.Q<EnumField>("materialEnum");
            m_density = Root.Q<DoubleField>("densityField");
            m_youngModulus = Root.Q<DoubleField>("youngModulusField");
            m_poissonRatio = Root.Q<DoubleField>("poissonRatioField");
            m_preformedCable = Root.Q<Toggle>("preformedCable");

            m_properties = Root.Q<VisualElement>("properties");

            // Buttons
            m_buttonsFooter = Root.Q<ButtonsFooter>();
        }

        /// <summary>
        /// Init components' data
        /// </summary>
        protected override void OnInitData()
        {
            // The footer's Create and Cancel buttons run Create and CloseWindow.
            m_buttonsFooter.AddOnClickActionTo(m_buttonsFooter.GetButtonAtIndex((int)ButtonsFooter.ButtonType.CREATE), Create);
            m_buttonsFooter.AddOnClickActionTo(m_buttonsFooter.GetButtonAtIndex((int)ButtonsFooter.ButtonType.CANCEL), CloseWindow);

            // Init sets the enum type and the RUBBER default, so that m_material.value can be cast
            // in UpdateValueFromMaterial.
            m_material.Init(CableMaterialTypes.RUBBER);
            m_material.RegisterValueChangedCallback(_ => UpdateValueFromMaterial());

            // The Create button depends on nodes per meter and radius both being above zero, so
            // both fields recheck it on change.
            m_nodesPerMeter.RegisterValueChangedCallback(_ => UpdateCreateButtonState());

            m_radius.RegisterValueChangedCallback(_ => UpdateCreateButtonState());

            FillGameObjectsList();

            // With an empty selection, m_genMode is left without a value, and CheckGameObjectsList
            // later calls InitEnumField once objects are selected.
            if (m_gameObjectList.Count == 0)
            {
                DisplayHelpBox("Please select a Game Object.");
                m_properties.SetEnabled(false);
            }
            else
            {
                InitEnumField();
            }

            //Subscribing to selection events
            Selection.selectionChanged += UpdateGameObjectsList;

            // Switching mode changes which objects are valid, so it revalidates the list and the
            // button.
            m_genMode.RegisterValueChangedCallback(DisplayGenerationMode);

            // Clamps negatives to 0 without raising another change event, so the callback does not
            // fire itself again; for example, typing -3 leaves 0. The same rule applies to the
            // four fields below.
            m_nodesPerMeter.RegisterValueChangedCallback(p_evt => m_nodesPerMeter.SetValueWithoutNotify(Math.Max(p_evt.newValue, 0)));

            m_radius.RegisterValueChangedCallback(p_evt => m_radius.SetValueWithoutNotify(Math.Max(p_evt.newValue, 0)));

            m_density.RegisterValueChangedCallback(p_evt => m_density.SetValueWithoutNotify(Math.Max(p_evt.newValue, 0)));

            m_youngModulus.RegisterValueChangedCallback(p_evt => m_youngModulus.SetValueWithoutNotify(Math.Max(p_evt.newValue, 0)));

            m_poissonRatio.RegisterValueChangedCallback(p_evt => m_poissonRatio.SetValueWithoutNotify(Math.Max(p_evt.newValue, 0)));
        }

        /// <summary>
        /// Displays help box filled with the given text
        /// </summary>
        /// <param name="p_text">The help box's text</param>
        private void DisplayHelpBox(string p_text)
        {
            // Shows the text and grows the window by 50, keeping max equal to min so the size
            // stays fixed.
            m_helpBox.style.display = DisplayStyle.Flex;
            m_helpBox.text = p_text;
            minSize += new Vector2(0, 50);
            maxSize = minSize;

            m_hasWindowToResizeForHelpBox = true;
        }

        /// <summary>
        /// Hides the help box and decrease the window height if needed
        /// </summary>
        private void HideHelpBox()
        {
            // Only shrinks the window if a shown help box grew it, so a hide without a prior show
            // leaves the height unchanged.
            m_helpBox.style.display = DisplayStyle.None;

            if(m_hasWindowToResizeForHelpBox)
            { 
                minSize -= new Vector2(0, 50);
                maxSize = minSize;

                m_hasWindowToResizeForHelpBox = false;
            }
        }

        /// <summary>
        /// Initializes enum field mode depending on the selected objects type
        /// </summary>
        private void InitEnumField()
        {
            // Counts usable meshes and usable spline containers; an object that has both is
            // counted in both lists.
            List<GameObject> t_meshList = m_gameObjectList.FindAll(p_object => p_object.GetComponent<MeshFilter>() && p_object.GetComponent<MeshFilter>().sharedMesh);
            List<GameObject> t_splineContainerList = m_gameObjectList.FindAll(p_object => p_object.GetComponent<SplineContainer>() && p_object.GetComponent<SplineContainer>().Splines.Count != 0);

            // The larger group picks the mode, and a tie with at least one mesh goes to
            // FROM_3D_MODEL; for example, 2 meshes and 2 splines give the mesh mode, and 1 mesh
            // and 3 splines give the spline mode.
            if (t_meshList.Count >= t_splineContainerList.Count && t_meshList.Count != 0)
            {
                m_genMode.Init(CableGenerationMode.FROM_3D_MODEL);
                
                // Radius is shown in mesh mode only if some mesh has line topology according to
                // CableUtils.IsLinesTopology.
                if (t_meshList.Any(p_mesh => CableUtils.IsLinesTopology(p_mesh.GetComponent<MeshFilter>().sharedMesh)))
                {
                    m_radius.style.display = DisplayStyle.Flex;
                    m_radius.label = "Radius for line topology (m)";
                }
                else
                {
                    m_radius.style.display = DisplayStyle.None;
                }
            }
            else if (t_splineContainerList.Count >= t_meshList.Count && t_splineContainerList.Count != 0)
            {
                m_genMode.Init(CableGenerationMode.FROM_SPLINE);
                
                m_radius.style.display = DisplayStyle.Flex;
                m_radius.label = "Radius (m)";

                // At least one spline on any selected object must have two or more knots;
                // otherwise properties are disabled.
                if (m_gameObjectList.Any(p_object => p_object.GetComponent<SplineContainer>() && p_object.GetComponent<SplineContainer>().Splines.Any(p_spline => p_spline.Count >= 2)) == false)
                {
                    DisplayHelpBox("Your spline(s) need(s) at least 2 knots.");
                    m_properties.SetEnabled(false);
                }
            }
            else
            {
                // Reached only when the selection has neither a mesh nor a non-empty
                // SplineContainer.
                DisplayHelpBox("Please select a Game Object that contains a MeshFilter with a mesh or a SplineContainer with a spline");
                m_properties.SetEnabled(false);
            }
        }

        /// <summary>
        /// Called when the enum value changes
        /// </summary>
        /// <param name="p_event"> The associated event </param>
        private void DisplayGenerationMode(ChangeEvent<Enum> p_event)
        {
            // Applies the new mode's radius display first, then validates the selection and the
            // button state against that mode.
            SwitchMode((CableGenerationMode)p_event.newValue);
            CheckGameObjectsList();
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Shows or hides radius depending on the value 
        /// </summary>
        /// <param name="p_newValue">Value of the concerned enum field</param>
        private void SwitchMode(CableGenerationMode p_newValue)
        {
            // Hides the radius by default, so a mesh selection without line topology leaves it
            // hidden.
            m_radius.style.display = DisplayStyle.None;

            if (p_newValue == CableGenerationMode.FROM_3D_MODEL)
            {
                List<GameObject> t_meshList = m_gameObjectList.FindAll(p_object => p_object.GetComponent<MeshFilter>() && p_object.GetComponent<MeshFilter>().sharedMesh);
                if (t_meshList.Any(p_mesh => CableUtils.IsLinesTopology(p_mesh.GetComponent<MeshFilter>().sharedMesh)))
                {
                    m_radius.style.display = DisplayStyle.Flex;
                    m_radius.label = "Radius for line topology (m)";
                }
            }
            else if (p_newValue == CableGenerationMode.FROM_SPLINE)
            {
                m_radius.style.display = DisplayStyle.Flex;
                m_radius.label = "Radius (m)";
            }
        }

        /// <summary>
        /// Init components' controller
        /// </summary>
        protected override void OnInitController()
        {
            // Fills the physics fields from the default material and sets the initial Create
            // button state.
            UpdateValueFromMaterial();
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Updates the game objects with newly selected game objects
        /// </summary>
        private void UpdateGameObjectsList()
        {
            // The order matters: the list is refilled before it is validated, and it is validated
            // before the button reads it.
            FillGameObjectsList();
            CheckGameObjectsList();
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Checks if selected game objects are valid depending on selected generation mode, and displays corresponding error message if necessary
        /// </summary>
        private void CheckGameObjectsList()
        {

            // Resets to a valid state first, so that any help box shown below adds only one
            // 50-unit step to the window.
            HideHelpBox();

            m_properties.SetEnabled(true);

            if (m_gameObjectList.Count == 0)
            {
                DisplayHelpBox("Please select a Game Object.");
                m_properties.SetEnabled(false);
            }
            else if(m_genMode.value != null)
            {
                switch((CableGenerationMode)m_genMode.value)
                {
                    case CableGenerationMode.FROM_3D_MODEL:
                        if (m_gameObjectList.Any(p_object => p_object.GetComponent<MeshFilter>() && p_object.GetComponent<MeshFilter>().sharedMesh) == false)
                        {
                            DisplayHelpBox("Please select a Game Object that contains a MeshFilter with a mesh.");
                            m_properties.SetEnabled(false);
                        }

                        break;

                    case CableGenerationMode.FROM_SPLINE:
                        if (m_gameObjectList.Any(p_object => p_object.GetComponent<SplineContainer>() && p_object.GetComponent<SplineContainer>().Splines.Count != 0))
                        {
                            // Containers with splines exist, but at least one spline must have two
                            // or more knots.
                            if (m_gameObjectList.Any(p_object => p_object.GetComponent<SplineContainer>() && p_object.GetComponent<SplineContainer>().Splines.Any(p_spline => p_spline.Count >= 2)) == false)
                            {
                                DisplayHelpBox("Your spline(s) need(s) at least 2 knots.");
                                m_properties.SetEnabled(false);
                            }
                        }
                        else
                        {
                            DisplayHelpBox("Please select a Game Object that contains a SplineContainer with a spline.");
                            m_properties.SetEnabled(false);
                        }

                        break;
                }
            }
            else
            {
                InitEnumField();
            }
        }

        /// <summary>
        /// Update cables objects' list
        /// </summary>
        private void FillGameObjectsList()
        {
            // Clear and AddRange keep the same list instance, because the ListView holds that
            // reference as its itemsSource; RefreshItems then redraws the rows.
            m_gameObjectList.Clear();
            m_gameObjectList.AddRange(Selection.gameObjects);
            m_gameObjectsListView.RefreshItems();

            // Enables Create only when the selection is non-empty; the callers then call
            // UpdateCreateButtonState for the full check.
            m_buttonsFooter.GetButtonAtIndex((int) ButtonsFooter.ButtonType.CREATE).SetEnabled(m_gameObjectList.Count != 0);
        }

        /// <summary>
        /// Closes the window
        /// </summary>
        protected override void OnCloseWindow()
        {
            // Unsubscribes on close and again in OnDestroy; removing a handler that is already
            // removed has no effect on a C# event.
            Selection.selectionChanged -= UpdateGameObjectsList;
        }

        /// <summary>
        /// Called when destroying
        /// </summary>
        private void OnDestroy()
        {
            Selection.selectionChanged -= UpdateGameObjectsList;
        }

        /// <summary>
        /// Updates the status of the Create button depending of the selected game object number and the wanted number of nodes
        /// </summary>
        private void UpdateCreateButtonState()
        {
            // Without objects or a chosen mode, Create stays disabled.
            if (m_gameObjectList.Count > 0 && m_genMode.value != null)
            {
                //Conditions to "enable" the Create button
                bool t_meshModeSelected = (CableGenerationMode)m_genMode.value == CableGenerationMode.FROM_3D_MODEL && m_gameObjectList.Any(p_object => p_object.GetComponent<MeshFilter>() && p_object.GetComponent<MeshFilter>().sharedMesh);

                // Nodes per meter and radius must both be positive in either mode, even when the
                // radius field is hidden; for example, mesh mode with 10 nodes and radius 0 keeps
                // Create disabled.
                bool t_nodesPerMeterSet = m_nodesPerMeter.value > 0;
                bool t_radiusSet = m_radius.value > 0;
                // The spline condition does not check the mode, so an object with a spline of two
                // or more knots also satisfies it while mesh mode is selected.
                bool t_splineSelected = t_nodesPerMeterSet
                                         && t_radiusSet
                                         && m_gameObjectList.Any(p_object => p_object.GetComponent<SplineContainer>() 
                                                                             && p_object.GetComponent<SplineContainer>().Splines.Count != 0 
                                                                             && p_object.GetComponent<SplineContainer>().Splines.Any(p_spline => p_spline.Count >= 2));
                
                bool t_enableCond = t_meshModeSelected || t_splineSelected;
                t_enableCond &= t_nodesPerMeterSet && t_radiusSet;
                bool t_radiusNotNull = Math.Abs(m_radius.value) >= double.Epsilon;
                t_enableCond &= t_radiusNotNull;

                m_buttonsFooter.GetButtonAtIndex((int) ButtonsFooter.ButtonType.CREATE).SetEnabled(t_enableCond);
            }
            else
            {
                m_buttonsFooter.GetButtonAtIndex((int) ButtonsFooter.ButtonType.CREATE).SetEnabled(false);
            }
        }

        /// <summary>
        /// Updates cable properties values and gizmos with the selected Material values
        /// </summary>
        private void UpdateValueFromMaterial()
        {
            CableMaterialTypes t_material = (CableMaterialTypes)m_material.value;
            // Only CUSTOM leaves density, Young's modulus and Poisson ratio editable; other
            // materials lock them to library values.
            bool t_editable = t_material == CableMaterialTypes.CUSTOM;

            m_density.SetEnabled(t_editable);
            m_youngModulus.SetEnabled(t_editable);
            m_poissonRatio.SetEnabled(t_editable);
            
            
            if (t_material != CableMaterialTypes.CUSTOM)
            {
                // Preset materials overwrite all three fields with the values from
                // CableLibrary.Library.
                Cable.PhysicsMaterial t_materialData = CableLibrary.Library[t_material];

                m_youngModulus.value = t_materialData.m_young;
                m_poissonRatio.value = t_materialData.m_poissonRatio;
                m_density.value = t_materialData.m_density;
            }
        }

        /// <summary>
        /// Creates a cable using the selected parameters
        /// </summary>
        private async void Create()
        {
            // Builds one set of cable properties from the fields; a CUSTOM material is made from
            // the field values, and presets come from the library.
            CableGenerationMode l_genMode = (CableGenerationMode)m_genMode.value;
            // Init Cable physics material
            Cable.PhysicsMaterial l_physMat = (CableMaterialTypes)m_material.value == CableMaterialTypes.CUSTOM 
                ? new Cable.PhysicsMaterial(CableMaterialTypes.CUSTOM, m_youngModulus.value, m_poissonRatio.value, (float)m_density.value) 
                : CableLibrary.Library[(CableMaterialTypes)m_material.value];
            Cable l_props = new Cable
            {
                Material = l_physMat,
                Radius = m_radius.value,
                Color = Color.white,
                IsPreformed = m_preformedCable.value,
            };
            // Grows by 1/n per created cable, where n is the number of selected objects.
            float l_progressValue = 0; // Progress of creation

            int l_nodesPerMeter = m_nodesPerMeter.value;
            // Counts Selection.gameObjects at click time, which the loop below also iterates.
            int l_nbCables = Selection.gameObjects.Length;

            // Delimits in a single Undo group the creation of wanted cables
            Undo.IncrementCurrentGroup();
            // Everything recorded after this index belongs to this run, so the run can be reverted
            // or collapsed as a single step.
            int l_undoGroupIndex = Undo.GetCurrentGroup();

            // The cancel flag is static on CreateCable, so it is reset here to keep an earlier
            // cancel from stopping this run.
            CreateCable.CancellationRequested = false;
            try
            {
                // Asset imports are batched until StopAssetEditing in the finally block, which
                // runs even if generation throws.
                AssetDatabase.StartAssetEditing();

                foreach (GameObject l_go in Selection.gameObjects)
                {
                    if (CreateCable.CancellationRequested)
                        break;

                    CableGenerator t_cableGenerator = l_go.GetComponent<CableGenerator>();
                    // Objects that already have a CableGenerator are rephysicalized using their
                    // existing radius, and they skip the progress update.
                    if (t_cableGenerator != null)
                    {
                        // We are rephysicalizing an existing cable
                        l_props.Radius = t_cableGenerator.Cable.Radius;
                        CreateCable.RephysicalizeCable(l_go, l_genMode, l_props, l_nodesPerMeter, m_radius.value);
                        
                        continue;
                    }

                    // Each new cable gets its own copy of the properties, so cables made earlier
                    // in the loop do not share one instance.
                    l_props = new Cable(l_props); // Creates a backup of the properties
                    switch (l_genMode)
                    {
                        case CableGenerationMode.FROM_3D_MODEL:
                            // A nonzero result from the async mesh build removes any
                            // CableGenerator left on the object, through Undo so the removal is
                            // recorded.
                            int t_result = await CreateCable.CreateCableFrom3DModelAsync(l_go, l_props, l_nodesPerMeter);
                            if (t_result != 0)
                            {
                                CableGenerator t_component = l_go.GetComponent<CableGenerator>();
                                if(t_component != null)
                                    Undo.DestroyObjectImmediate(t_component);
                            }

                            break;

                        // Any mode other than FROM_3D_MODEL is built from the spline.
                        default:
                            CreateCable.CreateCableFromSpline(l_go, l_props, l_nodesPerMeter);
                            break;
                    }

                    // With 4 objects the progress goes 0.25, 0.5, 0.75, 1.0; at the last step the
                    // bar is cleared instead of shown.
                    l_progressValue += (1.0f / l_nbCables);
                    if (l_progressValue >= 1) // plus safe that "==" operator
                    {
                        EditorUtility.ClearProgressBar();
                        continue;
                    }

                    // The call returns true when the user presses cancel; the loop then stops at
                    // the start of the next iteration.
                    if (EditorUtility.DisplayCancelableProgressBar("[Cables generation]", "Generating cables", l_progressValue))
                    {
                        // User pressed the cancel button
                        CreateCable.CancellationRequested = true;
                        EditorUtility.ClearProgressBar();
                    }
                }
            }
            finally
            {
                // Runs on every exit, including exceptions, so the progress bar and the asset
                // editing batch are always closed.
                EditorUtility.ClearProgressBar();
                AssetDatabase.StopAssetEditing();
            }

            if (CreateCable.CancellationRequested)
            {
                // A cancel undoes every object made in this run; otherwise the run is collapsed
                // into one undo entry.
                Undo.RevertAllDownToGroup(l_undoGroupIndex);
                Debug.Log("Cables generation canceled by the user");
            }
            else
                Undo.CollapseUndoOperations(l_undoGroupIndex);

            // The window closes after both a cancel and a completed run.
            Close();
        }
    }
}
