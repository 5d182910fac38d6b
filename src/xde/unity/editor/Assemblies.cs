/*
 * Builds the folder that holds managed assemblies. In the editor it joins the working directory,
 * Root.Path, bin and assemblies; in a player it uses the data path's Managed folder. Both results
 * end with a directory separator, so a file name can be appended directly.
 */
using UnityEngine;
using System.IO;
using System.Text ;

namespace xde.unity.editor
{

public class Assemblies
{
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
                builder.Append("assemblies");
                builder.Append(System.IO.Path.DirectorySeparatorChar);
            }
            else {
                builder.Append(Application.dataPath) ;
                builder.Append(System.IO.Path.DirectorySeparatorChar) ;
                builder.Append("Managed");
                builder.Append(System.IO.Path.DirectorySeparatorChar) ;
            }
            return builder.ToString() ;
        }
    }
}
}
