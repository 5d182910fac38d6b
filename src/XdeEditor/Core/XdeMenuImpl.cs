/*
 * Sets up or refreshes the Xde Scene object for a Zenject-based scene. CreateScene finds or
 * creates the scene object and makes sure a SceneContext exists on an Installer child. It then
 * calls ResearchXdeInstallers, which loads each xsm_*unity.dll plus the project's compiled script
 * assembly by reflection, adds a component for the installer types found and assigns them all to
 * the context. Finally it adds the XdeScene and rule set components and an EventSystem when
 * missing, and marks the active scene dirty. Components are added through Undo so the setup can be
 * undone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Utils;
using Zenject;
using UnityEditor.SceneManagement;
namespace XdeEditor.Core
{
    public class XdeMenuImpl
    {
        /// <summary>
        /// MonoInstaller components on the root object are destroyed first. Installers are then
        /// placed on the context's own GameObject, and the context's list is replaced rather than
        /// extended.
        /// </summary>
        private static void ResearchXdeInstallers(GameObject root, SceneContext context)
        {
            foreach( MonoInstaller item in root.GetComponents<MonoInstaller>() )
            {
                UnityEngine.Object.DestroyImmediate(item);
            }
            GameObject installerGO = context.transform.gameObject;
            string assemblies_folder = Assemblies.Path;
            var installers = new List<MonoInstaller>();
            // Each plugin assembly contributes at most one installer.
            foreach (string filename in Directory.GetFiles(assemblies_folder, "xsm_*unity.dll"))
            {
                var installer = ResearchXdeInstaller(installerGO, filename);
                if (installer != null)
                    installers.Add(installer);
            }

            StringBuilder assemblycs = new StringBuilder();
            char sep = Path.DirectorySeparatorChar;
            // The compiled project scripts live in the data folder's Managed directory in a
            // player, and under Library/ScriptAssemblies relative to the current directory in the
            // editor.
            if(!Application.isEditor)
            {
                assemblycs.Append(Application.dataPath);
                assemblycs.Append(sep).Append("Managed");
                assemblycs.Append(sep).Append("Assembly-CSharp.dll");
            }
            else
            {
                assemblycs.Append(System.IO.Directory.GetCurrentDirectory());
                assemblycs.Append(sep).Append("Library");
                assemblycs.Append(sep).Append("ScriptAssemblies");
                assemblycs.Append(sep).Append("Assembly-CSharp.dll");
            }

            string filenameassemblycs = assemblycs.ToString();

            if (File.Exists(filenameassemblycs))
            {
                var installers2 = ResearchXdeInstallers(installerGO, filenameassemblycs);
                if (installers2 != null)
                    installers.AddRange(installers2);
            }
            context.Installers = installers.ToArray();
        }


        /// <summary>
        /// Reuses an existing component of the installer type, so repeated runs don't add
        /// duplicates.
        /// </summary>
        private static MonoInstaller ResearchXdeInstaller(GameObject installerGO, string filename)
        {
            try
            {
                var assembly = System.Reflection.Assembly.LoadFile(filename);
                var types = assembly.GetTypes();
                // SingleOrDefault throws InvalidOperationException when more than one type
                // implements IInstaller. That case is logged with its message and the assembly
                // contributes nothing. Any other failure, such as a load error, is logged without
                // detail.
                Type installerType = types.SingleOrDefault(x => x.GetInterfaces().Contains(typeof(IInstaller)));
                if (installerType != null)
                {
                    var component = installerGO.GetComponent(installerType) as MonoInstaller;
                    if (!component)
                        component = Undo.AddComponent(installerGO, installerType) as MonoInstaller;
                    return component;
                }
            }
            catch(InvalidOperationException e)
            {
                Debug.LogError("ResearchXdeInstaller: Failed loading assembly " + filename + ": " + e.Message);
            }
            catch
            {
                Debug.LogError("ResearchXdeInstaller: Failed loading assembly " + filename);
            }
            return null;
        }
        /// <summary>
        /// Unlike ResearchXdeInstaller, this adds every installer type in the assembly. An
        /// ArgumentException while adding one type skips only that type. A
        /// ReflectionTypeLoadException from GetTypes is logged and yields an empty array; other
        /// exceptions reach the caller.
        /// </summary>
        private static MonoInstaller[] ResearchXdeInstallers(GameObject installerGO, string filename)
        {
            var installers = new List<MonoInstaller>();
            try
            {
                var assembly = System.Reflection.Assembly.LoadFile(filename);
                var types = assembly.GetTypes();

                
                IEnumerable<Type> installersType = types.Where(x => x.GetInterfaces().Contains(typeof(IInstaller)));

                foreach (var type in installersType)
                {
                    try
                    {
                        var component = installerGO.GetComponent(type) as MonoInstaller;
                        if (!component)
                            component = Undo.AddComponent(installerGO, type) as MonoInstaller;
                        if (component != null)
                            installers.Add(component);
                    }
                    catch (ArgumentException)
                    {

                    }
                }
            }
            catch(ReflectionTypeLoadException e)
            {
                Debug.LogError("ResearchXdeInstallers: Failed loading " + filename + "\n\n" + e.Message);
            }
            return installers.ToArray();
        }

        public static void CreateScene()
        {
            // The scene object is found by name first, then through XdeScene.Instance, and
            // otherwise created. created stays true in the last two cases, so the log says Create
            // whenever no object named Xde Scene existed.
            var scene = GameObject.Find("Xde Scene");
            bool created = scene == null;
            if(created)
            {
                var xdeScene = XdeScene.Instance;
                if (xdeScene != null)
                {
                    scene = xdeScene.gameObject;
                }
                else
                {
                    // create a Scene empty object
                    scene = new GameObject("Xde Scene");
                }
            }

            var installer = scene.transform.Find("Installer");
            SceneContext context;
            if (installer == null)
            {
                // With no Installer child, an existing SceneContext elsewhere is reused. One
                // sitting on the scene object itself is destroyed, so the context never ends up on
                // the scene object.
                context = GameObject.FindAnyObjectByType<SceneContext>();
                if(context != null && context.transform.gameObject == scene)
                {
                    UnityEngine.Object.DestroyImmediate(context);
                    context = null;
                }
                if (context == null)
                    context = Undo.AddComponent<SceneContext>(new GameObject("Installer") { transform = { parent = scene.transform } });
            }
            else
            {
                context = installer.GetComponent<SceneContext>();
                if (context == null)
                    context = Undo.AddComponent<SceneContext>(installer.gameObject);
            }

            ResearchXdeInstallers(scene, context);
            
            // Each component is added only when missing, so running the command again refreshes
            // the setup without duplicating anything.
            if (scene.GetComponent<XdeScene>() == null)
                Undo.AddComponent<XdeScene>(scene);
            if (scene.GetComponent<XdeCollisionRuleSet>() == null)
                Undo.AddComponent<XdeCollisionRuleSet>(scene);
            if (scene.GetComponent<XdeContactRuleSet>() == null)
                Undo.AddComponent<XdeContactRuleSet>(scene);

            if (GameObject.FindAnyObjectByType<EventSystem>() == null)
                CreateEventSystem();

            // Marking the scene dirty makes the editor treat these changes as unsaved.
            EditorSceneManager.MarkSceneDirty(UnityEditor.SceneManagement.EditorSceneManager.GetActiveScene());

            Debug.Log(created ? "Create Scene done." : "Refresh Scene done.");
        }
        public static void CreateEventSystem()
        {
            var obj = new GameObject("Event System");
            Undo.AddComponent<EventSystem>(obj);
            Undo.AddComponent<StandaloneInputModule>(obj);
        }
    }
}
