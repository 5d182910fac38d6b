#if UNITY_EDITOR
using UnityEditor;
using UnityEngine;

namespace InteractEditor {
  internal static class MouseStatus {
    private static bool isMouseDown;
    private static bool isMouseDragged;
    public static bool IsMouseDown {
      get {
        UpdateMouseEventState();
        return isMouseDown;
      }
    }
    public static bool IsMouseDragged {
      get {
        UpdateMouseEventState();
        return isMouseDragged;
      }
    }
    public static void UpdateMouseEventState() {
      if(Event.current == null) {
        return;
      }
      EventType l_eventType = Event.current.type;
      if(l_eventType == EventType.MouseDrag) {
        isMouseDragged = true;
      }
      if(l_eventType == EventType.DragExited) {
        isMouseDragged = false;
        isMouseDown    = false;
      }
      if(l_eventType == EventType.MouseDown) {
        isMouseDown = true;
      }
      if(l_eventType == EventType.MouseUp) {
        isMouseDown    = false;
        isMouseDragged = false;
      }
    }
  }
}
#endif
