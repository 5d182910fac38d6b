/*
 * Hooks editor quit when scripts load, logging and asking the license manager to clean its license
 * before the editor closes.
 */
using Interact.LicenseManager;
using System;
using UnityEditor;

namespace InteractEditor
{
    [InitializeOnLoad]
    class EditorQuit
    {
        static EditorQuit()
        {
            Console.WriteLine("[License] Register quitting callback.");
            EditorApplication.quitting += Quitting;
        }

        static void Quitting()
        {
            Console.WriteLine("[License] Quitting.");
            InteractLicenseManager.Instance.CleanLicenseBeforeQuit();
        }
    }
}
