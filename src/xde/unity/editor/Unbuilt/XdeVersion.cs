/*
 * Reads version information for the SDK libraries in the assemblies folder and checks required
 * assemblies against reference versions. Display versions come from file version resources, with
 * anything after the first hyphen dropped before parsing. RequireAssembly instead reads each
 * assembly's own version metadata. Comparisons go through CompareOperation values that pair a
 * comparison delegate with the symbol printed in error messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using UnityEngine;

namespace xde.unity.editor
{
  public class XdeVersion
  {
    /// <summary>
    /// Keeps the comparison together with its printed operator, so a failed check can log text such
    /// as "Required: a.dll&gt;=1.2 (found:1.1)".
    /// </summary>
    public struct CompareOperation
    {
      public CompareDelegate del;
      public string name;
      public CompareOperation(CompareDelegate op, string n)
      {
        del = op;
        name = n;
      }
    }

    public delegate bool CompareDelegate(Version x, Version y);

    /// <summary>
    /// Each operator wraps Version.CompareTo, which compares components numerically in order, so
    /// 1.2 is less than 1.10.
    /// </summary>
    public static CompareOperation Less = new CompareOperation(((Version x, Version y)=>(x.CompareTo(y)< 0)), "<");
    public static CompareOperation LessOrEqual = new CompareOperation(((Version x, Version y)=>(x.CompareTo(y)<=0)), "<=");
    public static CompareOperation Equal = new CompareOperation(((Version x, Version y)=>(x.CompareTo(y)==0)), "==");
    public static CompareOperation Greater = new CompareOperation(((Version x, Version y)=>(x.CompareTo(y)> 0)), ">");
    public static CompareOperation GreaterOrEqual = new CompareOperation(((Version x, Version y)=>(x.CompareTo(y)>=0)), ">=");

    public static Version Get()
    {
      try
      {
        // A file version like "1.4.2-beta" parses as 1.4.2. When the file is absent the result is
        // 0.0.
        return new Version(GetGenericFileVersionInfo("xde_jointaxis_cs.dll").FileVersion.Split('-')[0]);
      }
      catch (FileNotFoundException)
      {
        return new Version("0.0");
      }
    }

    public static string GetRaw()
    {
      try
      {
        return GetGenericFileVersionInfo("xde_jointaxis_cs.dll").FileVersion;
      }
      catch (FileNotFoundException)
      {
        return "0.0";
      }
    }

    public static string GetCopyright()
    {
      try
      {
        return GetGenericFileVersionInfo("xde_jointaxis_cs.dll").LegalCopyright;
      }
      catch (FileNotFoundException)
      {
        return "";
      }
    }

    public static Version GetAssemblyVersion(string assemblyName)
    {
      try
      {
        return new Version(GetGenericFileVersionInfo(assemblyName).FileVersion.Split('-')[0]);
      }
      catch (FileNotFoundException)
      {
        UnityEngine.Debug.LogError("Assembly " + assemblyName + " was not found");
        return new Version("0.0");
      }
    }

    /// <summary>
    /// This overload has no return value, so a missing assembly shows up only in the log.
    /// </summary>
    public static void RequireAssembly(string assemblyName)
    {
      string path = Assemblies.Path + assemblyName;

      try
      {
        AssemblyName.GetAssemblyName(path);
      }
      catch (FileNotFoundException)
      {
        UnityEngine.Debug.LogError("Assembly " + path + " was not found");
      }
    }

    /// <summary>
    /// Checks a dll version
    /// </summary>
    /// <returns>false if dll is absent or obsolete</returns>
    public static bool RequireAssembly(string assemblyName, CompareOperation op, Version refVersion)
    {
      string path = Assemblies.Path + assemblyName;
      try
      {
        var version = AssemblyName.GetAssemblyName(path).Version;

        // The found version is the left operand, so GreaterOrEqual with 2.0 passes when the
        // installed assembly is 2.0 or later.
        if (!op.del(version, refVersion))
        {
          UnityEngine.Debug.LogError("Required: " + assemblyName + op.name + refVersion + " (found:" + version + ")");
          return false;
        }

        return true;
      }
      catch (FileNotFoundException)
      {
        UnityEngine.Debug.LogError("Assembly " + path + " was not found");
      }

      return false;
    }

    public static void RequireAssembly(string assemblyName, CompareOperation op, string refVersion)
    {
      // Version parsing needs at least major and minor parts, such as "1.0". The boolean from the
      // checking overload is dropped here.
      RequireAssembly(assemblyName, op, new Version(refVersion));
    }

    static FileVersionInfo GetGenericFileVersionInfo(string assemblyName)
    {
      // Relative names resolve against the assemblies folder. Rooted paths, such as the file list
      // built in the about window, are used as given.
      string fullpath = System.IO.Path.IsPathRooted(assemblyName) ? assemblyName : Assemblies.Path + assemblyName;
      try
      {
        // https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.fileversioninfo.getversioninfo?view=netstandard-1.4#System_Diagnostics_FileVersionInfo_GetVersionInfo_System_String_
        // "An exception of type FileNotFoundException is thrown when the operating system cannot find the specified file."
        return FileVersionInfo.GetVersionInfo(fullpath);
      }
      catch (FileNotFoundException e)
      {
        // Logs and rethrows so each public caller can apply its own fallback value.
        UnityEngine.Debug.LogError("Assembly " + fullpath + " was not found, impossible to know the xde version");
        throw e;
      }
    }
  }
}
