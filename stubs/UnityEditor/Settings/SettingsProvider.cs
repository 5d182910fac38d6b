// Stand-in for the Unity editor: settings pages (SettingsProvider, [SettingsProvider], SettingsService opening a page and drawing it once).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

namespace UnityEditor
{
    [Flags]
    public enum SettingsScope { User = 1, Project = 2 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SettingsProviderAttribute : Attribute { }

    public class SettingsProvider
    {
        public string settingsPath { get; }
        public SettingsScope scope { get; }
        public string label { get; set; }
        public IEnumerable<string> keywords { get; set; }
        public Action<string> guiHandler { get; set; }

        public SettingsProvider(string path, SettingsScope scopes, IEnumerable<string> keywords = null)
        {
            settingsPath = path;
            scope = scopes;
            this.keywords = keywords ?? new string[0];
            label = path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Unity's SettingsProvider also has OnDeactivate, OnTitleBarGUI and OnFooterBarGUI, and
        /// the activateHandler and deactivateHandler properties, none of which this stub carries.
        /// </summary>
        public virtual void OnActivate(string searchContext, VisualElement rootElement) { }
        public virtual void OnGUI(string searchContext) => guiHandler?.Invoke(searchContext);
    }

    // The Project Settings / Preferences window showing one page.
    internal sealed class SettingsWindow : EditorWindow
    {
        internal SettingsProvider m_Provider;

        void OnGUI() => m_Provider?.OnGUI("");
    }

    public sealed class SettingsService
    {
        static SettingsProvider Find(string path)
        {
            foreach (var m in EditorReflection.StaticMethodsWith<SettingsProviderAttribute>())
                if (m.method.Invoke(null, null) is SettingsProvider p && p.settingsPath == path) return p;
            return null;
        }

        // Opens the page: OnActivate with the window's root element, then one draw.
        static EditorWindow Open(string path, string title)
        {
            var w = EditorWindow.GetWindow<SettingsWindow>(title);
            w.m_Provider = Find(path);
            if (w.m_Provider == null) Console.WriteLine("SettingsService: no settings page at '" + path + "'");
            else
            {
                w.rootVisualElement.Clear();
                w.m_Provider.OnActivate("", w.rootVisualElement);
                w.DrawGUI();
            }
            return w;
        }

        public static EditorWindow OpenProjectSettings(string settingsPath = "Project") => Open(settingsPath, "Project Settings");
        public static EditorWindow OpenUserPreferences(string settingsPath = "Preferences") => Open(settingsPath, "Preferences");
    }
}
