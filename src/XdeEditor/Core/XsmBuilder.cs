/*
 * Forces text serialization for all assets each time the editor loads or reloads scripts.
 */
using UnityEditor;

namespace XdeEditor.Core
{
    [InitializeOnLoad]
    public class XsmBuilder
    {
        static XsmBuilder()
        {
            EditorSettings.serializationMode = SerializationMode.ForceText;
        }
    }
}
