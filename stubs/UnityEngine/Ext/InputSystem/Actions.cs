// Stand-in for the Unity Input System package (UnityEngine.InputSystem): actions, maps and assets; an enabled action takes its bound
// controls' value at each frame's input update (binding paths, masks, the OneModifier/TwoModifiers/2DVector composites).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value = 0, Button = 1, PassThrough = 2 }

    public enum InputActionPhase { Disabled = 0, Waiting = 1, Started = 2, Performed = 3, Canceled = 4 }

    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
        public string name { get; set; }
        public string path { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        public bool Equals(InputBinding other) => name == other.name && path == other.path && groups == other.groups && action == other.action;
        public override bool Equals(object obj) => obj is InputBinding b && Equals(b);
        public override int GetHashCode() => (path ?? string.Empty).GetHashCode() ^ (groups ?? string.Empty).GetHashCode();
        public override string ToString() => path ?? groups ?? name ?? string.Empty;
    }

    [Serializable]
    public struct InputControlScheme
    {
        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }

        public string name { get; }
        public string bindingGroup { get; set; }
    }

    [Serializable]
    public sealed class InputAction
    {
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();
        object m_Value;
        object m_BoundValue;
        int m_PerformedFrame = -1;
        int m_ReleasedFrame = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) bindings.Add(new InputBinding { path = binding, action = name });
            id = Guid.NewGuid();
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; }
        public InputActionMap actionMap { get; internal set; }
        public List<InputBinding> bindings { get; } = new List<InputBinding>();
        public InputBinding? bindingMask { get; set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            s_Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                activeControl = null;
                m_Value = null;
                Raise(canceled, InputActionPhase.Canceled);
            }
            enabled = false;
            phase = InputActionPhase.Disabled;
            s_Enabled.Remove(this);
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (m_Value == null) return default;
            if (m_Value is TValue v) return v;
            if (typeof(TValue) == typeof(float) && m_Value is bool b) return (TValue)(object)(b ? 1f : 0f);
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}' (value is '{m_Value.GetType().Name}')");
        }

        public object ReadValueAsObject() => m_Value;

        public bool IsPressed() => enabled && Magnitude(m_Value) >= 0.5f;
        public bool IsInProgress() => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        /// <summary>
        /// In this stub this is true in any frame the action performed, so a Value action counts
        /// each change to another non-zero value as a press; the Input System reports it only in
        /// the frame the control crosses the press point.
        /// </summary>
        public bool WasPressedThisFrame() => enabled && m_PerformedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => enabled && m_ReleasedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => enabled && m_PerformedFrame == Time.frameCount;
        public bool triggered => WasPerformedThisFrame();

        internal static float Magnitude(object value)
        {
            switch (value)
            {
                case null: return 0f;
                case bool b: return b ? 1f : 0f;
                case float f: return Mathf.Abs(f);
                case double d: return (float)Math.Abs(d);
                case int i: return Math.Abs(i);
                case Vector2 v2: return v2.magnitude;
                case Vector3 v3: return v3.magnitude;
                case Quaternion q: return q == default ? 0f : 1f;
                default: return 1f;
            }
        }

        // The actuation: a disabled action ignores it; a non-zero value starts then performs, zero cancels.
        internal void SetValue(object value, InputControl control)
        {
            if (!enabled) return;
            bool wasActuated = Magnitude(m_Value) > 0f;
            bool wasPressed = Magnitude(m_Value) >= 0.5f;
            m_Value = value;
            float magnitude = Magnitude(value);
            bool isPressed = magnitude >= 0.5f;
            if (magnitude > 0f)
            {
                activeControl = control;
                if (!wasActuated && type != InputActionType.PassThrough) Raise(started, InputActionPhase.Started);
                if (type == InputActionType.Button && !isPressed) return;
                if (type == InputActionType.Button && wasPressed) return;
                m_PerformedFrame = Time.frameCount;
                Raise(performed, InputActionPhase.Performed);
            }
            else
            {
                if (type == InputActionType.PassThrough)
                {
                    Raise(performed, InputActionPhase.Performed);
                }
                else if (wasActuated)
                {
                    Raise(canceled, InputActionPhase.Canceled);
                }
                if (wasPressed) m_ReleasedFrame = Time.frameCount;
                activeControl = null;
                phase = InputActionPhase.Waiting;
            }
        }

        // The value of the bound controls (under the binding mask: a binding in one of its groups), the most actuated binding
        // winning, taken when it changed.
        internal void ReadBindings()
        {
            InputBinding? mask = bindingMask ?? actionMap?.asset?.bindingMask;
            bool Masked(InputBinding b) => mask?.groups == null || mask.Value.groups.Split(';').Intersect((b.groups ?? "").Split(';')).Any();
            (object value, InputControl control) best = (null, null);
            for (int i = 0; i < bindings.Count; i++)
            {
                InputBinding b = bindings[i];
                (object value, InputControl control) read = (null, null);
                if (b.isComposite)
                {
                    var parts = new Dictionary<string, (object value, InputControl control)>(StringComparer.OrdinalIgnoreCase);
                    for (; i + 1 < bindings.Count && bindings[i + 1].isPartOfComposite; i++)
                        if (Masked(bindings[i + 1])) parts[bindings[i + 1].name] = Read(bindings[i + 1].path);
                    if (parts.Count > 0) read = Composite(b.path, parts);
                }
                else if (!b.isPartOfComposite && Masked(b)) read = Read(b.path);
                if (read.value != null && (best.value == null || Magnitude(read.value) > Magnitude(best.value))) best = read;
            }
            if (best.value == null || Equals(best.value, m_BoundValue)) return;
            m_BoundValue = best.value;
            SetValue(type == InputActionType.Button && best.value is float f ? f : best.value, best.control);
        }

        static (object, InputControl) Read(string path)
        {
            (object value, InputControl control) best = (null, null);
            foreach (InputControl c in InputSystem.FindControls(path))
                if (best.value == null || Magnitude(c.ReadValueAsObject()) > Magnitude(best.value)) best = (c.ReadValueAsObject(), c);
            return best;
        }

        // The composites the project binds: modifiers over a binding, and four buttons making a direction.
        static (object, InputControl) Composite(string kind, Dictionary<string, (object value, InputControl control)> parts)
        {
            bool Pressed(string part) => parts.TryGetValue(part, out var p) && Magnitude(p.value) >= 0.5f;
            parts.TryGetValue("binding", out var binding);
            switch (kind)
            {
                case "OneModifier":
                    return binding.value == null ? (null, null) : Pressed("modifier") ? binding : (Activator.CreateInstance(binding.value.GetType()), binding.control);
                case "TwoModifiers":
                    return binding.value == null ? (null, null) : Pressed("modifier1") && Pressed("modifier2") ? binding : (Activator.CreateInstance(binding.value.GetType()), binding.control);
                case "2DVector":
                    var v = new Vector2((Pressed("right") ? 1 : 0) - (Pressed("left") ? 1 : 0), (Pressed("up") ? 1 : 0) - (Pressed("down") ? 1 : 0));
                    return (v.normalized, parts.Values.FirstOrDefault(p => Magnitude(p.value) >= 0.5f).control);
                // Composites other than these three, such as 1DAxis, give no value in this stub,
                // while the Input System evaluates them.
                default:
                    return (null, null);
            }
        }

        void Raise(Action<CallbackContext> callbacks, InputActionPhase newPhase)
        {
            phase = newPhase;
            var context = new CallbackContext(this, activeControl, newPhase, Time.realtimeSinceStartup);
            // each callback's exception is logged, as the Input System does, and the others still run
            foreach (Action<CallbackContext> callback in callbacks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { callback(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public override string ToString() => actionMap != null ? actionMap.name + "/" + name : name;

        public struct CallbackContext
        {
            readonly InputAction m_Action;

            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase, double time)
            {
                m_Action = action;
                this.control = control;
                this.phase = phase;
                this.time = time;
            }

            public InputAction action => m_Action;
            public InputControl control { get; }
            public InputActionPhase phase { get; }
            public double time { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => m_Action != null ? m_Action.ReadValue<TValue>() : default;
            public object ReadValueAsObject() => m_Action?.ReadValueAsObject();
        }
    }

    [Serializable]
    public sealed class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        public bool enabled => m_Actions.Count > 0 && m_Actions.All(a => a.enabled);

        /// <summary>
        /// Here the map's mask is written into each action's own mask, overwriting masks set on
        /// single actions. It is read back from the first action, so it stays null on a map with no
        /// actions. The Input System keeps the map's mask apart from its actions' masks.
        /// </summary>
        public InputBinding? bindingMask
        {
            get => m_Actions.FirstOrDefault()?.bindingMask;
            set { foreach (InputAction a in m_Actions) a.bindingMask = value; }
        }

        public void Enable() { foreach (InputAction a in m_Actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in m_Actions) a.Disable(); }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || a.id.ToString() == actionNameOrId);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return action;
        }

        internal void AddAction(InputAction action)
        {
            action.actionMap = this;
            m_Actions.Add(action);
        }

        public override string ToString() => asset != null ? asset.name + ":" + name : name;
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        readonly List<InputControlScheme> m_ControlSchemes = new List<InputControlScheme>();
        InputBinding? m_BindingMask;

        public IReadOnlyList<InputActionMap> actionMaps => m_ActionMaps;
        public IReadOnlyList<InputControlScheme> controlSchemes => m_ControlSchemes;
        public bool enabled => m_ActionMaps.Any(m => m.enabled);

        /// <summary>
        /// Setting this also overwrites the mask of every action in every map. The Input System
        /// keeps the asset, map and action masks apart.
        /// </summary>
        public InputBinding? bindingMask
        {
            get => m_BindingMask;
            set
            {
                m_BindingMask = value;
                foreach (InputActionMap map in m_ActionMaps) map.bindingMask = value;
            }
        }

        public void Enable() { foreach (InputActionMap map in m_ActionMaps) map.Enable(); }
        public void Disable() { foreach (InputActionMap map in m_ActionMaps) map.Disable(); }

        /// <summary>
        /// Only names match in this stub. The Input System also accepts a map's id.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap map = m_ActionMaps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{this}'", nameof(nameOrId));
            return map;
        }

        // "Map/Action" or an action name searched in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0) action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else foreach (InputActionMap map in m_ActionMaps) if ((action = map.FindAction(actionNameOrId)) != null) break;
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return action;
        }

        // Reads the asset's JSON form: its maps with their actions and bindings, and its control schemes.
        public static InputActionAsset FromJson(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            var asset = CreateInstance<InputActionAsset>();
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                JsonElement root = doc.RootElement;
                asset.name = Str(root, "name");
                if (root.TryGetProperty("maps", out JsonElement maps))
                {
                    foreach (JsonElement m in maps.EnumerateArray())
                    {
                        InputActionMap map = asset.AddActionMap(Str(m, "name"));
                        if (m.TryGetProperty("actions", out JsonElement actions))
                            foreach (JsonElement a in actions.EnumerateArray())
                                map.AddAction(Str(a, "name"), Enum.TryParse(Str(a, "type"), out InputActionType t) ? t : InputActionType.Value);
                        if (m.TryGetProperty("bindings", out JsonElement bindings))
                        {
                            foreach (JsonElement b in bindings.EnumerateArray())
                            {
                                InputAction action = map.FindAction(Str(b, "action"));
                                action?.bindings.Add(new InputBinding { name = Str(b, "name"), path = Str(b, "path"), groups = Str(b, "groups"), action = action.name,
                                    isComposite = Bool(b, "isComposite"), isPartOfComposite = Bool(b, "isPartOfComposite") });
                            }
                        }
                    }
                }
                if (root.TryGetProperty("controlSchemes", out JsonElement schemes))
                    foreach (JsonElement c in schemes.EnumerateArray())
                        asset.AddControlScheme(new InputControlScheme(Str(c, "name"), Str(c, "bindingGroup")));
            }
            return asset;
        }

        static bool Bool(JsonElement e, string property) => e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.True;

        static string Str(JsonElement e, string property) =>
            e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        internal void AddActionMap(InputActionMap map)
        {
            map.asset = this;
            m_ActionMaps.Add(map);
        }

        internal void AddControlScheme(InputControlScheme scheme) => m_ControlSchemes.Add(scheme);
    }

    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset.FindActionMap(name) != null) throw new InvalidOperationException($"An action map called '{name}' already exists in the asset");
            var map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            if (map.FindAction(name) != null) throw new InvalidOperationException($"Cannot add action with duplicate name '{name}' to set '{map.name}'");
            var action = new InputAction(name, type, binding);
            map.AddAction(action);
            return action;
        }

        public static void AddControlScheme(this InputActionAsset asset, InputControlScheme controlScheme) => asset.AddControlScheme(controlScheme);
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction m_Action;

        public InputAction action => m_Action;
        public InputActionAsset asset => m_Action?.actionMap?.asset;

        public void Set(InputAction action)
        {
            m_Action = action;
            name = action == null ? string.Empty : action.ToString();
        }

        public static InputActionReference Create(InputAction action)
        {
            if (action == null) return null;
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        public override string ToString() => m_Action != null ? m_Action.ToString() : base.ToString();
    }

    [Serializable]
    public struct InputActionProperty : IEquatable<InputActionProperty>
    {
        [SerializeField] bool m_UseReference;
        [SerializeField] InputAction m_Action;
        [SerializeField] InputActionReference m_Reference;

        public InputActionProperty(InputAction action)
        {
            m_UseReference = false;
            m_Action = action;
            m_Reference = null;
        }

        public InputActionProperty(InputActionReference reference)
        {
            m_UseReference = true;
            m_Action = null;
            m_Reference = reference;
        }

        public InputAction action => m_UseReference ? (m_Reference != null ? m_Reference.action : null) : m_Action;

        public bool Equals(InputActionProperty other) => m_UseReference == other.m_UseReference && m_Action == other.m_Action && m_Reference == other.m_Reference;
        public override bool Equals(object obj) => obj is InputActionProperty p && Equals(p);
        public override int GetHashCode() => m_UseReference ? (m_Reference?.GetHashCode() ?? 0) : (m_Action?.GetHashCode() ?? 0);
    }
}
