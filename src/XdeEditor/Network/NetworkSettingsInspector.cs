/*
 * Draws the NetworkSettings inspector: a row of buttons that hand off to XsmSettings to start,
 * copy or kill replicas, the app parameters, and an editable replica list with add and remove
 * buttons. Most fields are written directly onto the target object instead of through serialized
 * properties, so a change check around the editable section marks the asset dirty by hand. Only
 * the connection field goes through serializedObject. Each replica gets two rows of fields, and
 * its free-form extra parameters are edited in a separate ReplicaExtraWindow.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Network
{
    [CustomEditor(typeof(XdeNetwork.NetworkSettings))]
    public class NetworkSettingsInspector : Editor
    {
        GUIContent afolder = new GUIContent("Application folder");
        GUIContent sfolder = new GUIContent("Shared folder");

        override public void OnInspectorGUI()
        {
            EditorGUILayout.BeginHorizontal();

            var netSettings = serializedObject.targetObject as XdeNetwork.NetworkSettings;
            if (GUILayout.Button("Start Replicas"))
            {
                XsmSettings.StartReplicas();
            }

            if (GUILayout.Button("Copy Replicas"))
            {
                XsmSettings.CopyReplicas();
            }

            if (GUILayout.Button("Kill Replicas"))
            {
                XsmSettings.KillReplicas();
            }

            EditorGUILayout.EndHorizontal();

            EditorGUILayout.Separator(); ;

            // The check opened here is closed after the replica loop; the Start, Copy and Kill
            // buttons above lie outside it.
            EditorGUI.BeginChangeCheck();

            GUILayout.Label("App Params", EditorStyles.boldLabel);

            netSettings.daemon_port = EditorGUILayout.IntField("Daemon port", netSettings.daemon_port);
            netSettings.app_folder = EditorGUILayout.TextField(afolder, netSettings.app_folder);
            netSettings.shared_folder_path = EditorGUILayout.TextField(sfolder, netSettings.shared_folder_path);

            EditorGUILayout.PropertyField(serializedObject.FindProperty("connection"), new GUIContent("Connection info", "If empty, the connection info specified in the ClientSettings are used"));

            EditorGUILayout.Separator();

            GUILayout.Label("Replica List", EditorStyles.boldLabel);
            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("+", GUILayout.Width(30)))
            {
                var newdesc = new XdeNetwork.ReplicaDescription();
                // Ids follow the list size at the moment of adding: the first entry is replica,
                // then replica_1, replica_2 and so on.
                newdesc.id = netSettings.replicas.Count > 0 ? "replica_" + netSettings.replicas.Count : "replica";
                newdesc.role = "client";
                newdesc.appname = "";
                netSettings.replicas.Add(newdesc);
            }
            if (GUILayout.Button("-", GUILayout.Width(30)))
            {
                // Removal always takes the last entry; the guard makes the button do nothing on an
                // empty list.
                if (netSettings.replicas.Count > 0)
                    netSettings.replicas.RemoveAt(netSettings.replicas.Count - 1);
            }
            EditorGUILayout.EndHorizontal();

            // Label widths are changed field by field below so the compact rows fit; the final
            // assignment of 0 brings back the editor's default width.
            EditorGUIUtility.labelWidth = 80;
            for (int i = 0; i < netSettings.replicas.Count; ++i)
            {
                XdeNetwork.ReplicaDescription sd = netSettings.replicas[i];

                EditorGUILayout.BeginHorizontal();
                // The first column shows the list index, and the toggle without a label edits
                // sd.active.
                EditorGUILayout.LabelField("#" + i, GUILayout.Width(30));
                sd.active = EditorGUILayout.Toggle(sd.active, GUILayout.Width(30));
                EditorGUIUtility.labelWidth = 20;
                sd.useWebSocket = EditorGUILayout.Toggle(new GUIContent("WS", "Use Web Socket"), sd.useWebSocket);
                // saved holds the width of 20 set two lines above; it is put back once the second
                // row is finished.
                float saved = EditorGUIUtility.labelWidth;
                EditorGUIUtility.labelWidth = 20;
                sd.id = EditorGUILayout.TextField("Id", sd.id);
                EditorGUIUtility.labelWidth = 40;
                sd.role = EditorGUILayout.TextField("Role", sd.role);
                EditorGUIUtility.labelWidth = 60;
                sd.address = EditorGUILayout.TextField("Address", sd.address);
                EditorGUILayout.EndHorizontal();

                // This row keeps the width of 60 left by the Address field, for location, realm
                // and App name alike.
                EditorGUILayout.BeginHorizontal();
                sd.location = EditorGUILayout.TextField("location", sd.location);
                sd.serverRealm = EditorGUILayout.TextField("realm", sd.serverRealm);
                sd.appname = EditorGUILayout.TextField("App name", sd.appname);
                if (GUILayout.Button("extra", GUILayout.Width(60)))
                {
                    // The window keeps this entry and edits its extraParams after this loop has
                    // finished.
                    ReplicaExtraWindow.OpenReplicaExtraWindow(sd);
                    // due to the handling of gui elements, a change in the extra parameters window
                    // will not be detected by the check mechanisms
                    EditorUtility.SetDirty(netSettings);
                }
                EditorGUILayout.EndHorizontal();
                EditorGUIUtility.labelWidth = saved;
            }
            // Fields set directly on the target bypass serializedObject, so SetDirty is what lets
            // them be saved; ApplyModifiedProperties then commits the connection PropertyField.
            if (EditorGUI.EndChangeCheck())
            {
                // Easy change detection
                EditorUtility.SetDirty(netSettings);
                // Custom management
                serializedObject.ApplyModifiedProperties();
            }
            EditorGUIUtility.labelWidth = 0;
        }
    }
}
