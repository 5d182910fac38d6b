/*
 * Base for editor windows whose layout and style come from UXML and USS assets stored per window
 * class. On enable it applies a shared stylesheet and clones the subclass's own template and
 * stylesheet into the root. It then calls the subclass hooks for view binding, data and callback
 * setup, and controller state, in that order. CloseWindow runs the subclass's close hook before
 * closing. Protected helpers build labels, buttons, text fields and dropdowns with space-separated
 * style classes and value-change actions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEditor;
using UnityEngine.UIElements;
using UnityEditor.UIElements;
namespace InteractEditor.UI.Windows
{
	public abstract class BaseWindow : EditorWindow
	{
		//
		// ATTRIBUTES
		//
		private const string COMPONENTS_DIR = "Assets/INTERACT/00_CORE/Editor/UI/Windows";
		/// <summary>
		/// Assets resolve as COMPONENTS_DIR/Name/Name.ext, so AssignMaterialWindow's template is at
		/// ".../Windows/AssignMaterialWindow/AssignMaterialWindow.uxml".
		/// </summary>
		private const string TEMPLATE_EXTENSION = "uxml";
		private const string STYLESHEET_EXTENSION = "uss";

		protected static float m_backgroundWidth    = 1024;
		protected static float m_backgroundHeight   = 512;
		protected static float m_defaultScaleModifier = 2.2f; 
		
		/// <summary>
		/// Static initialisers run in textual order, so the background sizes above are set before
		/// being divided here: 1024 / 2.2 ≈ 465.45 and 512 / 2.2 ≈ 232.73.
		/// </summary>
		protected static float m_defaultWindowWidth  = m_backgroundWidth / m_defaultScaleModifier;
		protected static float m_defaultWindowHeight = m_backgroundHeight / m_defaultScaleModifier;
		
		protected static float      Width { get; set; }
		protected static float      Height { get; set; }

		protected VisualElement      Root { get => rootVisualElement; }

		//
		// METHODS OVERRIDE
		//
		protected virtual void      OnInitView() { }
		protected virtual void      OnInitData() { }
		protected virtual void      OnInitController() { }
		protected virtual void      OnCloseWindow() { }
		
		//
		// METHODS
		//
		private void                InitView()
		{
			LoadStylesheet("BaseWindow");
			// The lookup uses the runtime class name, so each subclass's template and stylesheet
			// must be named after the class.
			LoadVisualTreeAndStylesheet(GetType().Name);
			OnInitView();
		}
		private void                InitData()
		{
			OnInitData();
		}
		private void                InitController()
		{
			OnInitController();
		}

		/// <summary>
		/// The order matters because OnInitData and OnInitController use the elements that
		/// OnInitView queried from the cloned tree.
		/// </summary>
		private void                OnEnable()
		{
			InitView();
			InitData();
			InitController();
		}

		protected void              CloseWindow()
		{
			OnCloseWindow();
			Close();
		}

		private void                LoadVisualTree(string p_component)
		{
			VisualTreeAsset visualTree = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>(COMPONENTS_DIR + "/" + p_component + "/" + p_component + "." + TEMPLATE_EXTENSION);
			visualTree.CloneTree(rootVisualElement);
		}

		private void                LoadStylesheet(string p_component)
		{
			StyleSheet styleSheet = AssetDatabase.LoadAssetAtPath<StyleSheet>(COMPONENTS_DIR + "/" + p_component + "/" + p_component + "." + STYLESHEET_EXTENSION);
			// Only a newly added sheet returns early. A missing sheet, or one already attached to
			// the root, reaches the warning.
			if (styleSheet)
			{
				if (!Root.styleSheets.Contains(styleSheet))
				{
					Root.styleSheets.Add(styleSheet);
					return;
				}
			}
			Debug.LogWarning("Could not find stylesheet for visual component " + p_component);
		}

		private void                LoadVisualTreeAndStylesheet(string p_fileName)
		{
			LoadVisualTree(p_fileName);
			LoadStylesheet(p_fileName);
		}

		//
		// STATIC METHODS
		//
		protected static Rect       GetScreenCenteredRect(float p_width, float p_height)
		{
			// The rect centres on the main editor window, not the display. With its centre at
			// (960, 540) and a width of 465.45, x is 960 - 232.73 = 727.27.
			Vector2 screenCenter = EditorGUIUtility.GetMainWindowPosition().center;
			return new Rect(
				screenCenter.x - p_width * 0.5f,
				screenCenter.y - p_height * 0.5f,
				p_width,
				p_height);
		}

		protected void              SetBackgroundImage(string p_path)
		{
			// A null path, or one that Resources cannot load as a Texture2D, leaves the background
			// unchanged.
			if (p_path != null)
			{
				Texture2D clean = Resources.Load(p_path, typeof(Texture2D)) as Texture2D;
				if (clean != null)
				{
					Root.style.backgroundImage = clean;
				}
			}
		}

		//
		// UI CREATORS
		//
		protected virtual Label         CreateLabel(string p_text, string p_classes)
		{
			Label label = new Label(p_text);
			if (p_classes != null)
				ApplyClasses(label, p_classes);
			return label;
		}

		protected virtual VisualElement CreateButton(string p_text, string p_classes, List<Action> p_onClickActions)
		{
			Button button = new Button();
			if (p_text != null)
				button.text = p_text;
			if (p_classes != null)
				ApplyClasses(button, p_classes);
			// The null-conditional count skips a null list. Each action is subscribed to the click
			// in list order.
			if (p_onClickActions?.Count > 0)
			{
				foreach(var action in p_onClickActions)
				{
					button.clickable.clicked += action;
				}
			}
			return button;
		}

		protected virtual TextField     CreateTextField(string p_content, string p_classes, List<Action> p_valueChangedActions)
		{
			TextField textField = new TextField();
			if (p_content != null)
				textField.value = p_content;
			if (p_classes != null)
				ApplyClasses(textField, p_classes);
			if (p_valueChangedActions?.Count > 0)
			{
				foreach(var action in p_valueChangedActions)
				{
					if (action != null)
						textField.RegisterValueChangedCallback(p_e => action());
				}
			}
			return textField;
		}

		protected virtual void          CreateDropdownFieldIn<T>(
			VisualElement p_container,
			List<T> p_choices,
			int p_defaultIndex,
			string p_classes,
			List<Action> p_valueChangedActions,
			string p_label = null) where T : class
		{
			// A null choices list becomes an empty one, and a null container falls back to the
			// window root.
			List<T> validatedChoices = p_choices ?? new List<T>();
			PopupField<T> field = new PopupField<T>(validatedChoices, p_defaultIndex);
			p_container = p_container ?? Root;

			if (p_classes != null)
				ApplyClasses(field, p_classes);
			if (p_valueChangedActions != null && p_valueChangedActions.Count > 0)
			{
				foreach (var action in p_valueChangedActions)
				{
					if (action != null)
						field.RegisterValueChangedCallback(p_e => action());
				}
			}

			field.label = p_label;

			p_container.Add(field);
		}

		protected virtual void          CreateDropdownEnumFieldIn(
			VisualElement p_container,
			Enum p_defaultValue,
			string p_classes,
			List<Action> p_valueChangedActions,
			string p_label = null)
		{
			Type enumType = p_defaultValue.GetType();
			List<string> choices = GetInspectorNames(enumType);

			// The initial selection is the name of p_defaultValue, or the first enum name if it
			// matches no declared field.
			int defaultIdx = Array.FindIndex(enumType.GetFields(BindingFlags.Static | BindingFlags.Public), p_f => p_f.GetValue(null).Equals(p_defaultValue));
			// The choices and the default lookup both come from the enum's public static fields,
			// so the found index lines up with the display name at that position.
			DropdownField field = new DropdownField(p_label, choices, choices[Math.Max(defaultIdx, 0)]);
			p_container = p_container ?? Root;

			if (p_classes != null)
				ApplyClasses(field, p_classes);
			if (p_valueChangedActions != null && p_valueChangedActions.Count > 0)
			{
				foreach (var action in p_valueChangedActions)
				{
					if (action != null)
						field.RegisterValueChangedCallback(p_e => action());
				}
			}

			// Only the shown value is cut to the text before its first underscore. The choices
			// list keeps the full names.
			field.value = RemoveShortcut(field.value);

			p_container.Add(field);
		}

		protected virtual void          CreateFormFieldIn(
			VisualElement p_container,
			Label p_label,
			VisualElement p_input)
		{
			if (p_label != null)
				p_container.Add(p_label);
			if (p_input != null)
				p_container.Add(p_input);
		}

		protected virtual void          ApplyClasses(VisualElement p_element, string p_classes)
		{
			if (p_element != null && p_classes != null)
			{
				var classes = ParseClassesString(p_classes);
				foreach (var currClass in classes)
				{
					if (currClass.Length > 0)
						p_element.AddToClassList(currClass);
				}
			}
		}

		private string[]                ParseClassesString(string p_input)
		{
			// Splitting on single spaces yields empty entries for repeated spaces. For example, "a
			// b" gives "a", "", "b", and ApplyClasses skips the empty one.
			return p_input.Split(' ');
		}

		public List<string>             GetInspectorNames(Type p_enumType)
		{
			List<string> res = new List<string>();
			FieldInfo[] fieldInfos = p_enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

			foreach (var field in fieldInfos)
			{
				// A member with InspectorName shows its display name; otherwise its declared name
				// is shown.
				InspectorNameAttribute attrib = System.Attribute.GetCustomAttribute(field, typeof(InspectorNameAttribute)) as InspectorNameAttribute;
				var currName = attrib != null ? attrib.displayName : field.Name;
				res.Add(currName);
			}

			return (res);
		}

		public string                   RemoveShortcut(string p_name)
		{
			// For example, "Low Poly _L" becomes "Low Poly", and a name without an underscore is
			// returned unchanged.
			int shortcutIdx = p_name.IndexOf('_');
			if (shortcutIdx >= 0)
				p_name = p_name.Substring(0, shortcutIdx).Trim();
			return p_name;
		}
	}
}
