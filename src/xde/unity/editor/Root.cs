/*
 * Finds the project's XDE folder and caches it in a static field that starts as Assets/XDE.
 */
using UnityEngine;
using UnityEditor;
using System.IO;

namespace xde.unity.editor{

public class Root {
    static string xdeFolder ;
    // Path walkaround the XDE folder movement problem
    public static string Path {
        get{            
            // The cached folder is used while it exists. Otherwise every directory named XDE under
            // Assets is searched and the first match is cached; several matches only log an error.
            // No match logs an error and returns an empty string without touching the cache.
            if (Directory.Exists(xdeFolder))
                {return xdeFolder;}
            string[] paths = Directory.GetDirectories("Assets", "XDE", SearchOption.AllDirectories);        
            if (paths.Length == 0)
            {
                Debug.LogError("No XDE directory found, XDE folder should not be renamed");
                return "";
            }
            if (paths.Length > 1) {
                Debug.LogError("More than one XDE directory found, please clean up your Asset folder");
            }
            xdeFolder = paths[0] ;
            return xdeFolder ;
        }
    }
    static Root()
    {
        xdeFolder = "Assets" + System.IO.Path.DirectorySeparatorChar + "XDE";
    }
}

}
