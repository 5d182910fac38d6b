using System.IO;
using UnityEngine;

namespace RalmeTor.Core.Utils
{
	public class Root {
		private static string m_XdeFolder = System.IO.Path.Combine("Packages", "com.dalralix.xsm2");

		public static string Path
		{
			get {
				// performing IO requests on folders during static initialization can lead to an application hang, so the folder is searched here
				if(!Directory.Exists(m_XdeFolder))
				{
					// not init'ed, so find it
					string[] localPaths = Directory.Exists("Packages") ? Directory.GetDirectories("Packages",  "com.dalralix.xsm2", SearchOption.AllDirectories) : new string[0];
					if (localPaths.Length == 0) {
						// An empty string means the package was not found; callers building paths
						// get a relative result.
						return "";
					}
					
					if (localPaths.Length > 1)
						UnityEngine.Debug.LogError ("More than one XDE directory found, please clean up your Asset folder");
					
					m_XdeFolder = localPaths[0];
				}
				return m_XdeFolder;
			}
		}
	}
}
