#if UNITY_EDITOR
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using RalmeTor.Core;
using Object = UnityEngine.Object;
 
namespace InteractEditor {
  [InitializeOnLoad]
  public class GuiDrawer {
    private const float                 s_iconWidth                  = 15f;
    private static GUIStyle             s_style;
    private static bool                 s_styleInitialized           = false;
    private static HashSet<int>         s_selectedInstancesId;
    private static bool                 s_hierarchyHasFocus          = false;  
    private static EditorWindow         s_hierarchyEditorWindow;
    private static readonly Type        s_hierarchyWindowType        = Type.GetType("UnityEditor.SceneHierarchyWindow,UnityEditor");
    private static readonly List<Component> s_reusableComponentList  = new List<Component>();
    private static readonly GUIContent      s_reusableContent        = new GUIContent();
    private static readonly Dictionary<string, Texture2D> s_iconCache = new Dictionary<string, Texture2D>();

    static GuiDrawer() {
      Dictionary<string, Type> l_typesByName = new Dictionary<string, Type>();
      foreach(Type l_type in TypeCache.GetTypesDerivedFrom<Component>()) {
        l_typesByName[l_type.Name] = l_type;
      }
      foreach(var l_kvp in typePrioritiesByName) {
        if(l_typesByName.TryGetValue(l_kvp.Key, out Type l_findType)) {
          s_typePriorities[l_findType] = l_kvp.Value;
        }
      }
      foreach(var l_kvp in iconsPathByTypeName) {
        if(l_typesByName.TryGetValue(l_kvp.Key, out Type l_findType)) {
          s_typeIconPaths[l_findType] = l_kvp.Value;
        }
      }
      s_selectedInstancesId = new HashSet<int>();
      Selection.selectionChanged             += OnSelectionChanged;
      EditorApplication.hierarchyWindowItemOnGUI += CustomGui;
      EditorApplication.update += OnEditorUpdate;
    }

    private static void OnSelectionChanged() {
      GetSelectedInstances();
    }

    private static void GetSelectedInstances() {
      s_selectedInstancesId.Clear();
      foreach (EntityId l_id in Selection.entityIds) {
        s_selectedInstancesId.Add((int)l_id);
      }
    }

    private static void OnEditorUpdate() {
      if (s_hierarchyEditorWindow == null && s_hierarchyWindowType != null) {
        var windows = Resources.FindObjectsOfTypeAll(s_hierarchyWindowType);
        if (windows.Length > 0) {
          s_hierarchyEditorWindow = windows[0] as EditorWindow;
        }
      }
      s_hierarchyHasFocus = EditorWindow.focusedWindow != null && EditorWindow.focusedWindow == s_hierarchyEditorWindow;
    }

    private static readonly Dictionary<string, int> typePrioritiesByName = new Dictionary<string, int> {
      { "XdeRigidBody",     5},
      { "XdeCircularBeamAttach",     6},
      { "XdeWireAttach",     6},
      { "XdeMeshCollider",  3 },
      { "InteractPhysicsManager",  3 },
      { "PlayerInfo",       3 },
      { "PlayerInfoErgo",   3 },
      { "CableGenerator",   3 },
      { "XdeWireInteraction", 3 },
      { "PuppetManikinManager",   3 },
      { "TeleportationAnchor",   3 },
      { "XdeAsbTempo",        3 },
      { "XdeAsbScenario",     3 },
      { "XdeAsbKeypoint",     3 },
      { "XdeAsbPlacing",      3 },
      { "XdeAsbLogicalOperator",      3 },
      { "XdeSweptVolume",      3 },
      { "XdeDistanceMonitor",      3 },
      { "OctopclTreeServer",      3 },
      { "XdeCircularBeam",      3 },
      { "XdeAsbRobotKeypoint",      3 },
      { "XdeAsbRobotMove",      3 },
      { "Camera",           2 },
      { "ReflectionProbe",  2 },
      { "Image",            2 },
      { "EventSystem",      2 },
      { "TextMesh",         2 },
      { "AudioSource",      2 },
      { "LightProbeGroup",  2 },
      { "ParticleSystem",   2 },
      { "VideoPlayer",      2 },
      { "Light",            2 },
      { "TrailRenderer",    2 },
      { "LineRenderer",     2 },
      { "Transform",        1 }
    };
    private static readonly Dictionary<string, string> iconsPathByTypeName = new Dictionary<string, string> {
      { "XdeMeshCollider",  "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/collisions_tarnished.png" },
      { "XdeRigidBody",     "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/rigid_body16.png" },
      { "PlayerInfo",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/player.png" },
      { "PuppetManikinManager",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/player.png" },
      { "XdeAsbLogicalOperator",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_logical_operator.png" },
      { "XdeAsbTempo",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_delay.png" },
      { "XdeAsbKeypoint",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_keypoint16.png" },
      { "XdeAsbPlacing",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_target16.png" },
      { "XdeAsbScenario",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_scenario.png" },
      { "CableGenerator",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/cable_generator16.png" },
      { "XdeWireInteraction",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/cable_generator16.png" },
      { "XdeWireAttach",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/circular_beam_attach_start.png" },
      { "XdeDistanceMonitor",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/distance_monitor16.png" },
      { "XdeSweptVolume",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/swept_volume16.png" },
      { "XdeCircularBeamAttach",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/circular_beam_attach_end.png" },
      { "XdeCircularBeamAttachStart",  "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/circular_beam_attach_start.png" },
      { "XdeCircularBeam",  "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/rigid_body16.png" },
      { "OctopclTreeServer",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/point_cloud16.png" },
      { "XdeAsbRobotKeypoint",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_keypoint16.png" },
      { "XdeAsbRobotMove",       "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_target16.png" },
      { "Transform",        "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/Transform-tarnished.png" },
      { "EventSystem",      "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/event_system_light.png" },
      { "TeleportationAnchor", "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/teleportation_anchor.png" },
      { "InteractPhysicsManager",  "Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/interact.png" },
    };

    private static readonly Dictionary<Type, int>    s_typePriorities  = new Dictionary<Type, int>();
    private static readonly Dictionary<Type, string> s_typeIconPaths   = new Dictionary<Type, string>();

    private static Type getPriorityType(List<Component> p_components, out Component p_component) {
      int  l_priority           = 0;
      Type l_priorityType       = null;
      p_component               = null;
      foreach(Component l_comp in p_components) {
        if(!l_comp) {
          continue;
        }
        Type l_compType         = l_comp.GetType();
        if(s_typePriorities.TryGetValue(l_compType, out int l_typePriority)) {
          if(l_typePriority > l_priority) {
            l_priority    = l_typePriority;
            l_priorityType= l_compType;
            p_component   = l_comp;
          }
        }
      }
      return l_priorityType;
    }

    private static void CustomGui(int p_instanceId, Rect p_rect) {
      if(!Preferences.CustomHierarchyEnabled) {
        return;
      }
      GameObject l_go = EditorUtility.EntityIdToObject(p_instanceId) as GameObject;
      if(!l_go) {
        return;
      }
      Event l_event       = Event.current;
      bool  l_isPrefabRoot= PrefabUtility.GetOutermostPrefabInstanceRoot(l_go) == l_go; 
      Rect  l_iconRect    = new Rect(p_rect.x, p_rect.y, s_iconWidth, p_rect.height);
      bool  l_isSelected  = s_selectedInstancesId.Contains(p_instanceId);
      HierarchyObjectStatus SetupHierarchyObjectStatus() {
        HierarchyObjectStatus l_hierarchyObjectStatus = new HierarchyObjectStatus {
          IsSelected = l_isSelected,
        };
        Rect l_gameObjectRect = p_rect;
        l_gameObjectRect.x            = 0.0f;
        l_gameObjectRect.width        = float.MaxValue;
        l_hierarchyObjectStatus.IsHovered = l_gameObjectRect.Contains(l_event.mousePosition);
        l_hierarchyObjectStatus.IsDropDownHovered = l_iconRect.Contains(l_event.mousePosition);
        return l_hierarchyObjectStatus;
      }
      // Toggle on / off
      if(l_event.type == EventType.MouseDown && l_event.button == 0
         && l_iconRect.Contains(l_event.mousePosition) && l_isSelected) {
        if(!Application.isPlaying) {
          Undo.RecordObject(l_go, "Toggle Active State");
        }
        l_go.SetActive(!l_go.activeSelf);
        if(!Application.isPlaying) {
          EditorSceneManager.MarkSceneDirty(l_go.scene);
        }
        l_event.Use();
      }
      // Components
      s_reusableComponentList.Clear();
      l_go.GetComponents(s_reusableComponentList);
      if(s_reusableComponentList.Count == 0) {
        return;
      }
      Type      l_type    = getPriorityType(s_reusableComponentList, out Component l_comp);
      if(l_type == null) {
        return;
      }
      if(l_type == typeof(Transform) && s_reusableComponentList.Count > 1) {
        return;
      }
      bool      l_isCircularBeamStart   = l_type == typeof(XdeCircularBeamAttach) 
                                        && ((XdeCircularBeamAttach) l_comp).nodeId == 0;

      HierarchyObjectStatus l_hierarchyObjectStatus = SetupHierarchyObjectStatus();
      // Resume
      s_reusableContent.text    = null;
      s_reusableContent.image   = null;
      s_reusableContent.tooltip = null;
      // if the object is not a prefab root
      if(!l_isPrefabRoot) {
        ClearOriginalIcon(l_hierarchyObjectStatus, p_rect);
        if(!SetComponentIconByName(s_reusableContent, l_type, l_isCircularBeamStart)) {
          GUIContent l_guiContent = EditorGUIUtility.ObjectContent(l_comp, l_comp.GetType());
          s_reusableContent.image = l_guiContent.image;
        }
      }
      // Toggle transparency based on active state
      if(!l_go.activeInHierarchy) {
        SetGuiTransparency(0.5f);
      }
      EditorGUI.LabelField(p_rect, s_reusableContent);
      SetGuiTransparency(1.0f);
      // Status
      if(l_go.TryGetComponent(out XdeBody l_xrb)) {
        GUIStyle l_labelStyle   = GUI.skin.label;
        s_reusableContent.text  = l_go.name;
        s_reusableContent.image = null;
        s_reusableContent.tooltip = null;
        float l_labelSize       = l_labelStyle.CalcSize(s_reusableContent).x;
        // Compute position
        float l_statusXStart    = p_rect.x + s_iconWidth + 2f + l_labelSize + 2f;
        float l_statusXEnd      = p_rect.xMax;
        float l_statusWidth     = l_statusXEnd - l_statusXStart;
        float l_statusWidthFinal= Mathf.Min(100.0f, l_statusWidth);
        if(l_statusWidthFinal > 20.0f) {
          Rect l_rect           = new Rect(p_rect.xMax - l_statusWidthFinal, 
                                           p_rect.y, l_statusWidthFinal, p_rect.height);
          if(!l_go.activeInHierarchy) {
            SetGuiTransparency(0.5f);
          }
          DrawText(l_rect, l_xrb);
          SetGuiTransparency(1.0f);
        }
      }
    }

    private static void DrawText(Rect p_rect, XdeBody p_xrb) {
      if(p_xrb.collisionGroups == null || p_xrb.collisionGroups.Count == 0 
         || p_xrb.collisionGroups[0] == null) {
        return;
      }
      string l_collGroupName  = p_xrb.collisionGroups[0].name ?? "";
      if(string.IsNullOrEmpty(l_collGroupName)) {
        return;
      }
      if(!s_styleInitialized) {
        s_style                       = new GUIStyle(GUI.skin.label);
        s_style.normal.textColor      = new Color(247, 175, 60, 255)/255f;
        s_style.alignment             = TextAnchor.MiddleCenter;
        s_style.clipping              = TextClipping.Ellipsis;
        s_styleInitialized            = true;
      }
      s_reusableContent.image     = null;
      s_reusableContent.text      = l_collGroupName;
      s_reusableContent.tooltip   = l_collGroupName;
      GUI.Label(p_rect, s_reusableContent, s_style);
    }
    
    private static bool SetComponentIconByName(GUIContent p_content, Type p_type, bool p_isCircularBeamStart) {
      string l_iconPath;
      if(p_isCircularBeamStart) {
        iconsPathByTypeName.TryGetValue("XdeCircularBeamAttachStart", out l_iconPath);
      }else if(!s_typeIconPaths.TryGetValue(p_type, out l_iconPath)) {
        return false;
      }
      if(l_iconPath == null) {
        return false;
      }
      if(!s_iconCache.TryGetValue(l_iconPath, out Texture2D l_icon)) {
        l_icon = AssetDatabase.LoadAssetAtPath<Texture2D>(l_iconPath);
        s_iconCache[l_iconPath] = l_icon;
      }
      p_content.image   = l_icon;
      return true;
    }

    private static void ClearOriginalIcon(HierarchyObjectStatus p_hierarchyObjectStatus, Rect p_selectionRect) {
      int              l_selectedCount    = s_selectedInstancesId.Count;
      // We need to declare a smaller Color "over the choice" in the hierarchy. 
      // It clears the original icon.
      Color            l_rectColor        = UnityEditorBackgroundColor.Get(p_hierarchyObjectStatus, s_hierarchyHasFocus, l_selectedCount);
      Rect             l_iconSmalRect     = p_selectionRect;
      l_iconSmalRect.width                = 18.5f;
      EditorGUI.DrawRect(l_iconSmalRect, l_rectColor);
    }

    private static void SetGuiTransparency(float p_alpha) {
      Color guiColor     = GUI.color;
      guiColor.a         = p_alpha;
      GUI.color          = guiColor;
    }
  }
}
#endif
