/*
 * Shows one reusable editor window that edits the extraParams text of a replica description handed
 * in by the network settings inspector, writing the text area back on every GUI pass.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Network
{
    public class ReplicaExtraWindow : EditorWindow
    {
        XdeNetwork.ReplicaDescription sd;
        
        static public void OpenReplicaExtraWindow(XdeNetwork.ReplicaDescription isd)
        {
            var rdsw = GetWindow<ReplicaExtraWindow>("Extra Arguments", true);
            rdsw.sd = isd;
            rdsw.Show();
        }

        void OnGUI()
        {
            // sd is private and not marked for serialization, so it is empty until
            // OpenReplicaExtraWindow sets it, for example after the editor reloads scripts.
            if(sd == null)
            {
                GUILayout.Label("Missing replica data");
                return;
            }

            GUILayout.Label("Editing replica " + sd.id + " @ " + sd.address);
            sd.extraParams = GUILayout.TextArea(sd.extraParams);
            if (GUILayout.Button("Done"))
            {
                Close();
            }
        }
    }
}
