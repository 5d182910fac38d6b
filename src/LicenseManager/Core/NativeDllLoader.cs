using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace LicenseManager.Core
{
	public static class NativeDllLoader
	{
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool SetDllDirectory(string lpPathName);

		// signature compatible de LoadLibraryEx (x64 : hFile = IntPtr)
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

		private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;

		/// <summary>
		/// Définit un répertoire supplémentaire dans lequel Windows
		/// devra chercher les dépendances natives (ex: octopcl_sdk.dll)
		/// </summary>
		public static void SetPluginsPath(string directory)
		{
			if (string.IsNullOrWhiteSpace(directory))
				throw new ArgumentException("Le répertoire est vide.", nameof(directory));

			string fullPath = Path.GetFullPath(directory);

			if (!Directory.Exists(fullPath))
				throw new DirectoryNotFoundException("Répertoire introuvable: " + fullPath);

			// SetDllDirectory holds one directory for the whole process, so each call replaces the
			// previous one.
			if (!SetDllDirectory(fullPath))
				throw new Win32Exception(Marshal.GetLastWin32Error(),
					"SetDllDirectory a échoué: " + fullPath);
			LogFile.Write("Répertoire de recherche DLL ajouté: " + fullPath);
			// The resolver cache is refreshed after every change to the search path or loaded
			// modules.
			DllPathResolver.RefreshCache();
		}

		/// <summary>
		/// Charge une DLL native en tenant compte de son répertoire et de ses dépendances
		/// </summary>
		public static IntPtr LoadNativeDll(string p_fullPath)
		{
			if (string.IsNullOrWhiteSpace(p_fullPath))
				throw new ArgumentException("fullPath est vide", nameof(p_fullPath));

			string fullPath = Path.GetFullPath(p_fullPath);

			// When the file is missing the raw argument is passed, so a bare name can still be
			// resolved by the normal Windows search order.
			if (!File.Exists(p_fullPath))
			{
				fullPath = p_fullPath;
			}
			// Flags pour que Windows résolve correctement les dépendances
			IntPtr h = LoadLibraryEx(fullPath, IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);
			if (h == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error(),
					"LoadLibrary a échoué: " + fullPath);
			LogFile.Write($"DLL chargée: {fullPath} \n handle=0x{h.ToInt64():X}");
			DllPathResolver.RefreshCache();
			return h;
		}
	}
}
