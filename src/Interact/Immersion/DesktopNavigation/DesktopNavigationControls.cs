// Input action wrapper of the desktop navigation, in the form the Input System generates from an
// .inputactions asset: one "Navigation" map and a control scheme per CAD mouse scheme.
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    public partial class @DesktopNavigationControls
    {
        /// <summary>
        /// The asset parsed from the JSON in the constructor, set once there. Every map, action and
        /// binding mask of this wrapper lives in it, so code that holds the asset directly shares
        /// the enable state and mask with code that goes through this wrapper.
        /// </summary>
        public InputActionAsset asset { get; }

        /// <summary>
        /// Each instance parses the JSON into its own asset, so two instances have separate
        /// actions, enable states and masks. Input reaches both, but enabling or masking one leaves
        /// the other untouched. The map and action lookups after the parse fill the readonly fields
        /// that NavigationActions reads.
        /// </summary>
        public @DesktopNavigationControls()
        {
            // Six actions are bound once per control scheme through the groups field: every part
            // binding carries its scheme's group name, while the composite heads carry none.
            // Orbit, Pan and LocalRotate read mouse delta only while their composite's modifiers
            // are held and give zero otherwise. Zoom reads scroll, and PanArrows builds a vector
            // from the arrow keys. LocalRotate and PanFocus have bindings only in the Unity group,
            // so under any other scheme's mask they never produce input.
            asset = InputActionAsset.FromJson(@"{
    ""name"": ""DesktopNavigationControls"",
    ""maps"": [
        {
            ""name"": ""Navigation"",
            ""actions"": [
                {""name"": ""Orbit"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""processors"": """", ""interactions"": """", ""initialStateCheck"": false},
                {""name"": ""Pan"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""processors"": """", ""interactions"": """", ""initialStateCheck"": false},
                {""name"": ""LocalRotate"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""processors"": """", ""interactions"": """", ""initialStateCheck"": false},
                {""name"": ""Zoom"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""processors"": """", ""interactions"": """", ""initialStateCheck"": false},
                {""name"": ""PanArrows"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""processors"": """", ""interactions"": """", ""initialStateCheck"": false},
                {""name"": ""PanFocus"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""processors"": """", ""interactions"": """", ""initialStateCheck"": false}
            ],
            ""bindings"": [
                {""name"": ""Two Modifiers"", ""path"": ""TwoModifiers"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Orbit"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier1"", ""path"": ""<Keyboard>/alt"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""modifier2"", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""One Modifier"", ""path"": ""OneModifier"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Pan"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""One Modifier"", ""path"": ""OneModifier"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""LocalRotate"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier"", ""path"": ""<Mouse>/rightButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""LocalRotate"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""LocalRotate"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Mouse>/scroll"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""PanArrows"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Keyboard>/f"", ""interactions"": """", ""processors"": """", ""groups"": ""Unity"", ""action"": ""PanFocus"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Two Modifiers"", ""path"": ""TwoModifiers"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Orbit"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier1"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""modifier2"", ""path"": ""<Mouse>/rightButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""One Modifier"", ""path"": ""OneModifier"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Pan"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Mouse>/scroll"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""PanArrows"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Catia"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""Two Modifiers"", ""path"": ""TwoModifiers"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Orbit"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier1"", ""path"": ""<Keyboard>/shift"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""modifier2"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""One Modifier"", ""path"": ""OneModifier"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Pan"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Mouse>/scroll"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""PanArrows"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Inventor"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""Two Modifiers"", ""path"": ""TwoModifiers"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Orbit"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier1"", ""path"": ""<Keyboard>/shift"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""modifier2"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""One Modifier"", ""path"": ""OneModifier"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Pan"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Mouse>/scroll"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""PanArrows"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Revit"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""One Modifier"", ""path"": ""OneModifier"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Orbit"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""Two Modifiers"", ""path"": ""TwoModifiers"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Pan"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier1"", ""path"": ""<Keyboard>/ctrl"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""modifier2"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Mouse>/scroll"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""PanArrows"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Solidworks"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""One Modifier"", ""path"": ""OneModifier"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Orbit"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""Orbit"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""Two Modifiers"", ""path"": ""TwoModifiers"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Pan"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""modifier1"", ""path"": ""<Keyboard>/shift"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""modifier2"", ""path"": ""<Mouse>/middleButton"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Mouse>/delta"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""Pan"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Mouse>/scroll"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""Zoom"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Arrows"", ""path"": ""2DVector"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""PanArrows"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""processors"": """", ""groups"": ""Sketchup"", ""action"": ""PanArrows"", ""isComposite"": false, ""isPartOfComposite"": true}
            ]
        }
    ],
    ""controlSchemes"": [
        {""name"": ""Unity"", ""bindingGroup"": ""Unity"", ""devices"": [{""devicePath"": ""<Keyboard>"", ""isOptional"": false, ""isOR"": false}, {""devicePath"": ""<Mouse>"", ""isOptional"": false, ""isOR"": false}]},
        {""name"": ""Catia"", ""bindingGroup"": ""Catia"", ""devices"": [{""devicePath"": ""<Keyboard>"", ""isOptional"": false, ""isOR"": false}, {""devicePath"": ""<Mouse>"", ""isOptional"": false, ""isOR"": false}]},
        {""name"": ""Inventor"", ""bindingGroup"": ""Inventor"", ""devices"": [{""devicePath"": ""<Keyboard>"", ""isOptional"": false, ""isOR"": false}, {""devicePath"": ""<Mouse>"", ""isOptional"": false, ""isOR"": false}]},
        {""name"": ""Revit"", ""bindingGroup"": ""Revit"", ""devices"": [{""devicePath"": ""<Keyboard>"", ""isOptional"": false, ""isOR"": false}, {""devicePath"": ""<Mouse>"", ""isOptional"": false, ""isOR"": false}]},
        {""name"": ""Solidworks"", ""bindingGroup"": ""Solidworks"", ""devices"": [{""devicePath"": ""<Keyboard>"", ""isOptional"": false, ""isOR"": false}, {""devicePath"": ""<Mouse>"", ""isOptional"": false, ""isOR"": false}]},
        {""name"": ""Sketchup"", ""bindingGroup"": ""Sketchup"", ""devices"": [{""devicePath"": ""<Keyboard>"", ""isOptional"": false, ""isOR"": false}, {""devicePath"": ""<Mouse>"", ""isOptional"": false, ""isOR"": false}]}
    ]
}");
            // Navigation
            m_Navigation = asset.FindActionMap("Navigation", throwIfNotFound: true);
            // In four schemes Orbit is a drag with two modifiers held: alt plus left button in the
            // Unity group, two mouse buttons or shift plus middle button in the others. In the
            // last two schemes it is a middle-button drag alone. Its value is the mouse delta, so
            // holding the modifiers without moving gives (0, 0).
            m_Navigation_Orbit = m_Navigation.FindAction("Orbit", throwIfNotFound: true);
            // Pan is a middle-button drag in the first four schemes and ctrl or shift plus middle
            // button in the last two. Where one action's modifiers are a subset of the other's,
            // holding the larger set satisfies both composites. Orbit and Pan then report the same
            // delta in the same frame, as with shift plus middle button, where Pan needs only the
            // middle button.
            m_Navigation_Pan = m_Navigation.FindAction("Pan", throwIfNotFound: true);
            // LocalRotate is a right-button drag that exists only in the Unity group. Under a mask
            // for another scheme the action is bound to nothing and reads zero.
            m_Navigation_LocalRotate = m_Navigation.FindAction("LocalRotate", throwIfNotFound: true);
            // Zoom takes the mouse scroll vector directly, with no modifier, in every scheme; the
            // vertical wheel lands in y.
            m_Navigation_Zoom = m_Navigation.FindAction("Zoom", throwIfNotFound: true);
            // PanArrows is a 2D vector composite on the arrow keys in every scheme. Up gives (0,
            // 1) and left gives (-1, 0). Up plus right gives about (0.707, 0.707), because the
            // composite's default mode normalizes the result.
            m_Navigation_PanArrows = m_Navigation.FindAction("PanArrows", throwIfNotFound: true);
            // PanFocus is a button bound to the F key in the Unity group only. A map or action
            // name missing from the JSON makes these lookups throw during construction, so a
            // rename must change the JSON and these strings together.
            m_Navigation_PanFocus = m_Navigation.FindAction("PanFocus", throwIfNotFound: true);
        }

        /// <summary>
        /// Forwarded to the asset, so it filters the bindings of every map at once. A mask built
        /// with InputBinding.MaskByGroup from one scheme's group name keeps only that scheme's
        /// parts. Null keeps all six schemes, whose bindings then drive the actions together, so a
        /// middle-button drag reaches Pan through several schemes at once.
        /// </summary>
        public InputBinding? bindingMask
        {
            // Reads back whatever mask the asset holds, including one set on the asset directly
            // rather than through this property.
            get => asset.bindingMask;
            // Changes which bindings the asset resolves for all its actions; assigning null
            // removes the filter.
            set => asset.bindingMask = value;
        }

        /// <summary>
        /// Turns on every action of every map in the asset. Until this or Navigation.Enable is
        /// called, the actions report no input.
        /// </summary>
        public void Enable()
        {
            // The asset holds only the Navigation map, so this has the same effect as
            // Navigation.Enable.
            asset.Enable();
        }

        /// <summary>
        /// Turns off every map of the asset, including one enabled through Navigation.Enable, since
        /// both reach the same map object.
        /// </summary>
        public void Disable()
        {
            // After this the actions stop reacting until Enable is called again.
            asset.Disable();
        }

        // Navigation
        private readonly InputActionMap m_Navigation;
        /// <summary>
        /// Readonly references filled once by the constructor. NavigationActions returns these
        /// objects instead of searching the map by name on each access.
        /// </summary>
        private readonly InputAction m_Navigation_Orbit;
        private readonly InputAction m_Navigation_Pan;
        private readonly InputAction m_Navigation_LocalRotate;
        private readonly InputAction m_Navigation_Zoom;
        private readonly InputAction m_Navigation_PanArrows;
        private readonly InputAction m_Navigation_PanFocus;
        /// <summary>
        /// A value-type view over one wrapper. Each access to Navigation builds a new copy, but
        /// every copy reads the same map and actions, so enabling through one copy is seen by all.
        /// A default NavigationActions has a null wrapper, and any member of it then throws
        /// NullReferenceException.
        /// </summary>
        public struct NavigationActions
        {
            /// <summary>
            /// The struct's only state, never reassigned after the constructor.
            /// </summary>
            private @DesktopNavigationControls m_Wrapper;
            /// <summary>
            /// Takes the wrapper whose fields every member below reads.
            /// </summary>
            public NavigationActions(@DesktopNavigationControls wrapper) { m_Wrapper = wrapper; }
            /// <summary>
            /// Each property returns the wrapper's action object itself, so reading its value or
            /// subscribing to its events works on the one shared action.
            /// </summary>
            public InputAction @Orbit => m_Wrapper.m_Navigation_Orbit;
            public InputAction @Pan => m_Wrapper.m_Navigation_Pan;
            public InputAction @LocalRotate => m_Wrapper.m_Navigation_LocalRotate;
            public InputAction @Zoom => m_Wrapper.m_Navigation_Zoom;
            public InputAction @PanArrows => m_Wrapper.m_Navigation_PanArrows;
            /// <summary>
            /// Same object as the wrapper's m_Navigation_PanFocus, which has bindings only in the
            /// Unity group.
            /// </summary>
            public InputAction @PanFocus => m_Wrapper.m_Navigation_PanFocus;
            /// <summary>
            /// Every member below goes through this map, so enabling and the enabled check act on
            /// the asset's single map.
            /// </summary>
            public InputActionMap Get() { return m_Wrapper.m_Navigation; }
            /// <summary>
            /// Enables only the Navigation map; since the asset holds just this map, the effect
            /// matches the wrapper's Enable.
            /// </summary>
            public void Enable() { Get().Enable(); }
            public void Disable() { Get().Disable(); }
            /// <summary>
            /// True only while the map is enabled, whether that was done through this struct or
            /// through the wrapper's Enable.
            /// </summary>
            public bool enabled => Get().enabled;
            /// <summary>
            /// Lets a NavigationActions value be passed wherever an InputActionMap is expected, for
            /// example to APIs that take a map.
            /// </summary>
            public static implicit operator InputActionMap(NavigationActions set) { return set.Get(); }
        }
        /// <summary>
        /// Creates a new struct on every access; as a value type it allocates nothing on the heap,
        /// and copies kept in fields stay tied to this wrapper.
        /// </summary>
        public NavigationActions @Navigation => new NavigationActions(this);
    }
}
