/*
 * Works out where the program's managed assemblies and native plugins live, with one branch for
 * the Unity editor and one for a built player. In the editor, fixed folders under the xsm2 package
 * are returned. In a player, the folders are built from Application.dataPath. GetBuildType looks
 * under Root.Path for an x86_64 or x86 plugin folder. CheckDll joins Plugins.Path with a file
 * extension chosen by IsWindows.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace RalmeTor.Core.Utils
{
	public class Assemblies
	{
		public static string Path
		{
			get {
				StringBuilder strbuilder = new StringBuilder ();
				// In a player the result is the data folder followed by Managed, ending with a
				// separator.
				if(!Application.isEditor)
				{
					strbuilder.Append (Application.dataPath);
					strbuilder.Append (System.IO.Path.DirectorySeparatorChar);
					strbuilder.Append ("Managed");
					strbuilder.Append (System.IO.Path.DirectorySeparatorChar);
				}
				else {
					// In the editor the fixed package path is used instead of Root.Path.
					return System.IO.Path.GetFullPath("Packages/com.dalralix.xsm2/bin/assemblies/");
				}
				return strbuilder.ToString ();
			}
		}
	}
	
	public class Plugins
	{
		public const string buildType32 = "x86";
		public const string buildType64 = "x86_64";
		public static string GetBuildType () {
			StringBuilder bld = new StringBuilder ();
			// The probe starts from the current directory, so Root.Path is read relative to it.
			bld.Append (Directory.GetCurrentDirectory ());
			bld.Append (System.IO.Path.DirectorySeparatorChar);
			bld.Append (Root.Path);
			bld.Append (System.IO.Path.DirectorySeparatorChar);
			bld.Append ("bin");
			bld.Append (System.IO.Path.DirectorySeparatorChar);
			bld.Append ("Plugins");
			bld.Append (System.IO.Path.DirectorySeparatorChar);
			
			string begin_path = bld.ToString ();
			// 64-bit is checked first, so it wins when both folders exist.
			if (Directory.Exists (begin_path + buildType64)) {
				return buildType64;
			}
			else if (Directory.Exists (begin_path + buildType32)) {
				return buildType32;
			}
			else
			{
				// Falling back here means the method never returns null: callers get x86_64 even
				// when neither folder exists.
				UnityEngine.Debug.Log("plugins directory does not exists. Assuming a 64bit installation.");
				return buildType64;
			}
		}
		
		public static string Path
		{
			get {
				StringBuilder strbuilder = new StringBuilder ();
				if(!Application.isEditor)
				{
					strbuilder.Append (Application.dataPath);
					strbuilder.Append (System.IO.Path.DirectorySeparatorChar);
					strbuilder.Append ("Plugins");
					strbuilder.Append (System.IO.Path.DirectorySeparatorChar);				
					// The string built so far already ends with a separator, so this check path
					// has a doubled separator.
					if (Directory.Exists(strbuilder.ToString() + System.IO.Path.DirectorySeparatorChar + buildType64)) {
						// When the x86_64 subfolder is absent, the path stops at Plugins with a
						// trailing separator.
						strbuilder.Append (buildType64);
						strbuilder.Append (System.IO.Path.DirectorySeparatorChar);
					}				
				}
				else {
					return System.IO.Path.GetFullPath("Packages/com.dalralix.xsm2/bin/Plugins/x86_64/");
				}
				return strbuilder.ToString ();
			}
		}
		/// <summary>
		/// For example, a dll_name of abc on Linux looks for abc.so in both places, and on Windows
		/// for abc.dll.
		/// </summary>
		public static bool CheckDll(string dll_name) {
			// Two locations are accepted: the build-type subfolder under Path, or Path itself.
			return File.Exists(Path + System.IO.Path.DirectorySeparatorChar + buildType64 + System.IO.Path.DirectorySeparatorChar + dll_name + LibraryExtension)
					|| File.Exists(Path + System.IO.Path.DirectorySeparatorChar + dll_name + LibraryExtension);
		}

		public static bool IsWindows {
			get {
				System.PlatformID pid = System.Environment.OSVersion.Platform;
				// The value 128 is also treated as a non-Windows platform.
				return !(pid == System.PlatformID.Unix || pid == System.PlatformID.MacOSX || (int)pid == 128);
			}
		}
		
		public static string LibraryExtension {
			get {
				// Only Unix, MacOSX and 128 give ".so"; every other platform id is taken as
				// Windows.
				if (!IsWindows) {
					return ".so";
				}
				else {
					return ".dll";
				}
			}
		}
		
		public static string ExecutableExtension {
			get {
				// Executables on non-Windows platforms get no extension, so callers append an
				// empty string.
				if (!IsWindows) {
					return "";
				}
				else {
					return ".exe";
				}
			}
		}
	}
}
