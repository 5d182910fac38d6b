/*
 * Locates native plugin binaries. In the editor the folder joins the working directory, Root.Path,
 * bin, Plugins and an architecture folder picked by GetBuildType; in a player it is the data
 * path's Plugins folder. CheckDll tests whether a named .dll exists in that folder.
 */
using UnityEngine;
using System.IO;
using System.Text ;

namespace xde.unity.editor{

public class Plugins
{
    public const string buildType32     = "x86"     ;
    public const string buildType64     = "x86_64"  ;
    /// <summary>
    /// Prefers x86_64 over x86 when both folders exist. If neither exists, it logs an error and
    /// returns an empty string, and Path then ends in two separators in a row.
    /// </summary>
    public static string GetBuildType()
    {
        StringBuilder builder = new StringBuilder() ;
        builder.Append(Directory.GetCurrentDirectory()) ;
        builder.Append(System.IO.Path.DirectorySeparatorChar);
        builder.Append(Root.Path);
        builder.Append(System.IO.Path.DirectorySeparatorChar);
        builder.Append("bin");
        builder.Append(System.IO.Path.DirectorySeparatorChar);
        builder.Append("Plugins");
        builder.Append(System.IO.Path.DirectorySeparatorChar);
        string      path = builder.ToString() ;
        if (Directory.Exists(path+buildType64))
            {return buildType64;}
        if (Directory.Exists(path+buildType32))
            {return buildType32;}
        Debug.LogError("plugins directory does not exists. Did you import XDE unitypackage ?") ;
        return "" ;
    }
    public static string Path 
    {
        get{
            StringBuilder builder = new StringBuilder() ;
            if (Application.isEditor)
            {
                builder.Append(Directory.GetCurrentDirectory()) ;
                builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append(Root.Path);
                builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append("bin");
                builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append("Plugins");
                builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append(GetBuildType()) ;     
                builder.Append(System.IO.Path.DirectorySeparatorChar);
            }
            else {
                builder.Append(Application.dataPath) ;
                builder.Append(System.IO.Path.DirectorySeparatorChar) ;
                builder.Append("Plugins");
                builder.Append(System.IO.Path.DirectorySeparatorChar) ;
            }
            return builder.ToString() ;
        }
    }
    public static bool CheckDll( string dll_name)
    {
        // Path already ends with a separator, so the built file name has two separators in a row
        // before dll_name and .dll.
        return File.Exists(Path + System.IO.Path.DirectorySeparatorChar + dll_name+ ".dll") ;
    }
}

}
