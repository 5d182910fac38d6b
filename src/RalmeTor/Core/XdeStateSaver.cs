using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Saves the state of the simulation (the server state of each component, and the Unity-side
    /// state of the behaviours that keep one) in memory or in files, and applies a saved state as
    /// the start values of the behaviours.
    ///
    /// The server's save_state answer is a sequence of entries {Int64 component id, Int32 length,
    /// state bytes}. A saved state is a sequence of entries {Int32 behaviour id (XsmUniqueBehaviour),
    /// Byte kind (0 server state for IXdeStateLoader, 1 Unity state for IXdeStateSaver), Int32
    /// length, state bytes}, so that it applies outside the run it was taken in.
    /// </summary>
    [AddComponentMenu("XDE/Tools/Xde State Saver")]
    public class XdeStateSaver : XdeBehaviour
    {
        public enum SaveMode { File, Memory }

        const byte serverState = 0;
        const byte unityState = 1;

        [Inject]
        UCStateSaver m_component;
        [Inject]
        XsmSceneManager m_manager;

        public SaveMode saveMode = SaveMode.Memory;
        [Tooltip("Physical time the simulation starts at (s)")]
        public double initialPhysicalTime = 0;
        [Tooltip("Applying a state also sets the initial velocities")]
        public bool applyVelocities = true;
        public bool verbose = false;
        [HideInInspector]
        public string savePath = "";

        /// <summary>
        /// States saved in memory in this session, and their names.
        /// </summary>
        public static List<byte[]> stateSaves = new List<byte[]>();
        private static List<string> stateNames = new List<string>();
        public static string[] stateNamesArray => stateNames.ToArray();

        public override IUnityComponent UnityComponent => m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// Saves the current state in memory, or in savePath in File mode.
        /// </summary>
        public async void SaveState()
        {
            if (saveMode == SaveMode.Memory)
                await SaveStateToMemoryAsync("State " + (stateSaves.Count + 1) + " (" + DateTime.Now.ToLongTimeString() + ")");
            else
                await SaveStateToFileAsync(savePath);
        }

        public async void SaveStateToFile(string path)
        {
            await SaveStateToFileAsync(path);
        }

        public async Task SaveStateToFileAsync(string path)
        {
            byte[] data = await TakeStateAsync();
            if (data != null)
                WriteFile(path, data);
        }

        /// <summary>
        /// Returns the index of the state in stateSaves, -1 when no state could be taken.
        /// </summary>
        public async Task<int> SaveStateToMemoryAsync(string name)
        {
            byte[] data = await TakeStateAsync();
            if (data == null)
                return -1;
            stateSaves.Add(data);
            stateNames.Add(name);
            if (verbose)
                Debug.Log("State '" + name + "' saved in memory (" + data.Length + " bytes)");
            return stateSaves.Count - 1;
        }

        /// <summary>
        /// The selected memory state in Memory mode, the state of savePath in File mode.
        /// </summary>
        public byte[] LoadStateData(int selection)
        {
            return saveMode == SaveMode.Memory ? LoadStateFromMemory(selection) : LoadStateFromFile(savePath);
        }

        public static byte[] LoadStateFromMemory(int index)
        {
            return index >= 0 && index < stateSaves.Count ? stateSaves[index] : null;
        }

        public static byte[] LoadStateFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("No state file " + path);
                return null;
            }
            return File.ReadAllBytes(path);
        }

        public static void SaveStateFromMemoryTofile(int index, string path)
        {
            byte[] data = LoadStateFromMemory(index);
            if (data != null)
                WriteFile(path, data);
        }

        /// <summary>
        /// "dir/xde_state.sav" gives dir/xde_state_0.sav, dir/xde_state_1.sav...
        /// </summary>
        public static void SaveAllStatesFromMemoryToFiles(string path)
        {
            string stem = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path));
            string ext = Path.GetExtension(path);
            for (int i = 0; i < stateSaves.Count; i++)
                WriteFile(stem + "_" + i + ext, stateSaves[i]);
        }

        /// <summary>
        /// Sets the start values of the behaviours the state names; false for no state.
        /// </summary>
        public static bool ApplyState(byte[] data, bool applyVelocities)
        {
            if (data == null)
                return false;
            Dictionary<int, XsmUniqueBehaviour> behaviours = BehavioursById();
            foreach (var entry in ReadEntries(data))
            {
                if (!behaviours.TryGetValue(entry.id, out XsmUniqueBehaviour b))
                    continue;
                if (entry.kind == serverState && b is IXdeStateLoader loader)
                    loader.ApplySerializedState(entry.bytes, 0, applyVelocities);
                else if (entry.kind == unityState && b is IXdeStateSaver saver)
                    saver.ApplySerializedUnityState(entry.bytes, 0, applyVelocities);
            }
            return true;
        }

        /// <summary>
        /// The behaviours a state changes when applied.
        /// </summary>
        public static UnityEngine.Component[] GetChangedElementsInState(byte[] data)
        {
            var result = new List<UnityEngine.Component>();
            if (data == null)
                return result.ToArray();
            Dictionary<int, XsmUniqueBehaviour> behaviours = BehavioursById();
            foreach (var entry in ReadEntries(data))
                if (behaviours.TryGetValue(entry.id, out XsmUniqueBehaviour b) && !result.Contains(b))
                    result.Add(b);
            return result.ToArray();
        }

        /// <summary>
        /// Asks the server for the state of every component and names each after its behaviour;
        /// null when the simulation does not run.
        /// </summary>
        private async Task<byte[]> TakeStateAsync()
        {
            if (m_component?.StateSaver == null || m_manager?.ComponentMap == null)
            {
                Debug.LogError("Can't save a state while the simulation does not run");
                return null;
            }
            byte[] server = await m_component.StateSaver.call_save_stateAsync();
            var output = new MemoryStream();
            using (var writer = new BinaryWriter(output))
            {
                if (server != null)
                {
                    using (var reader = new BinaryReader(new MemoryStream(server)))
                    {
                        while (reader.BaseStream.Position < reader.BaseStream.Length)
                        {
                            long componentId = reader.ReadInt64();
                            byte[] bytes = reader.ReadBytes(reader.ReadInt32());
                            if (m_manager.ComponentMap.TryGetValue(componentId, out IUnityComponent uc) && uc.GetBehaviour() != null)
                                WriteEntry(writer, uc.GetBehaviour().Id, serverState, bytes);
                        }
                    }
                }
                foreach (XdeBehaviour b in FindObjectsByType<XdeBehaviour>(FindObjectsSortMode.InstanceID))
                    if (b is IXdeStateSaver saver)
                        WriteEntry(writer, b.Id, unityState, saver.SaveState());
            }
            return output.ToArray();
        }

        private static void WriteEntry(BinaryWriter writer, int id, byte kind, byte[] bytes)
        {
            writer.Write(id);
            writer.Write(kind);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        private struct Entry
        {
            public int id;
            public byte kind;
            public byte[] bytes;
        }

        private static List<Entry> ReadEntries(byte[] data)
        {
            var entries = new List<Entry>();
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var e = new Entry { id = reader.ReadInt32(), kind = reader.ReadByte() };
                    e.bytes = reader.ReadBytes(reader.ReadInt32());
                    entries.Add(e);
                }
            }
            return entries;
        }

        private static Dictionary<int, XsmUniqueBehaviour> BehavioursById()
        {
            var result = new Dictionary<int, XsmUniqueBehaviour>();
            foreach (XsmUniqueBehaviour b in FindObjectsByType<XsmUniqueBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
                if (b.Id != 0)
                    result[b.Id] = b;
            return result;
        }

        private static void WriteFile(string path, byte[] data)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, data);
        }
    }
}
