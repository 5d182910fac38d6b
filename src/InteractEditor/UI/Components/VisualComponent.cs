/*
 * Base for editor UI elements that build themselves from assets named after their runtime type.
 * Each constructor clones that type's UXML into the element, adds the type's USS sheet if one
 * exists, and then adds the shared VisualComponent sheet. Assets load through AssetDatabase, so
 * this code runs only inside the Unity editor.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace InteractEditor.UI.Components
{
    public class VisualComponent : VisualElement
    {
        private const string BASE_PATH = "Assets/INTERACT/00_CORE/Editor/UI/Components";
        protected IUxmlAttributes AttributesBag { get; set; }

        protected VisualComponent()
        {
            InitComponent();
        }

        protected VisualComponent(IUxmlAttributes p_attributes)
        {
            this.AttributesBag = p_attributes;

            InitComponent();
        }

        private void InitComponent()
        {
            // GetType() gives the most-derived type, so a TitleHeader loads BASE_PATH +
            // "/TitleHeader/TitleHeader.uxml".
            LoadUxml(GetType()).CloneTree(this);

            StyleSheet componentStylesheet = LoadStylesheet(GetType());
            // A component may have no .uss of its own, and then only the shared sheet is added.
            if (componentStylesheet != null)
            {
                this.styleSheets.Add(componentStylesheet);
            }

            this.styleSheets.Add(LoadBaseStyle());
        }

        private static VisualTreeAsset LoadUxml(System.Type p_type)
        {
            return AssetDatabase.LoadAssetAtPath<VisualTreeAsset>($"{BASE_PATH}/{p_type.Name}/{p_type.Name}.uxml");
        }

        private static StyleSheet LoadBaseStyle()
        {
            return LoadStylesheet(typeof(VisualComponent));
        }

        private static StyleSheet LoadStylesheet(System.Type p_type)
        {
            return AssetDatabase.LoadAssetAtPath<StyleSheet>($"{BASE_PATH}/{p_type.Name}/{p_type.Name}.uss");
        }

        protected string GetAttributeValue(string p_attributeName)
        {
            // Returns null when no bag was given, as with the parameterless constructor, or when
            // the attribute is absent.
            return AttributesBag != null && AttributesBag.TryGetAttributeValue(p_attributeName, out string value)
                ? value
                : null;
        }
    }
}
