/*
 * Appends timestamped lines to one log file, chosen by one of the Initialise overloads. Initialise
 * sets the path, creates the mutex and empties the file. Write does nothing while no path is set,
 * and it uses that mutex to let only one writer at a time open and append to the file.
 * EnsureInitialised sets up a default file only when no path has been set yet.
 */
using System;
using System.IO;
using System.Threading;
using LicenseManager.Core;
using System.Runtime.CompilerServices;

namespace LicenseManager {
    internal class LogFile {

        /// <summary>
        /// An empty string means no log file has been chosen, and Write returns at once.
        /// </summary>
        static string m_fileName = "";

        private static Mutex m_mutex;

        public static void Initialise(string p_filePath) {
            try {
                m_fileName = p_filePath;

                // A new mutex is created on each Initialise call, and Write uses whichever one was
                // created last.
                m_mutex = new Mutex();
                m_mutex.WaitOne();
                // CreateText creates the file or truncates an existing one, so each Initialise
                // starts an empty log.
                using (StreamWriter l_sw = File.CreateText(m_fileName))
                    l_sw.Write("");
            }
            finally {
                m_mutex.ReleaseMutex();
            }
        }

        public static void EnsureInitialised(string p_filePath) {
            if (m_fileName == "") {
                string sLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // ".." climbs from the Local folder to its sibling LocalLow.
                string sDir = Path.Combine(sLocalAppData, "..", "LocalLow", "ZENRENIX", "Logs");
                if (!Directory.Exists(sDir)) {
                    Directory.CreateDirectory(sDir);
                }
                // The file name adds "_c.txt" to the argument, e.g. "app" becomes "app_c.txt".
                Initialise(Path.Combine(sDir, p_filePath + "_c.txt"));
            }
        }

        public static string GetDirectoryRoot() {
            // Replaces the text "Local" in the folder path, e.g. "...\AppData\Local" becomes
            // "...\AppData\LocalLow".
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).Replace("Local","LocalLow");
        }

        public static void Initialise(string p_directoryName, string p_subDirectoryName, string p_fileName) {
            Initialise(Path.Combine(p_directoryName, p_subDirectoryName), p_fileName);
        }

        public static void Initialise(string p_directoryName, string p_fileName) {
            string l_logDir = Path.Combine(GetDirectoryRoot(), p_directoryName);
            if (!Directory.Exists(l_logDir)) {
                Directory.CreateDirectory(l_logDir);
            }
            Initialise(Path.Combine(l_logDir, p_fileName));
        }

        /// <summary>
        /// The compiler fills p_method with the calling member's name when the argument is omitted.
        /// </summary>
        public static void WriteException(string p_class, Exception p_e, [CallerMemberName] string p_method = "") {
            LogFile.Write($"Error in '{p_class}' with function named : '{p_method}' - Exception : {p_e}");
        }

        public static void WriteError(string p_msg) {
            Write("Error : " + p_msg);
        }

        public static void WriteWarning(string p_msg) {
            Write("Warning : " + p_msg);
        }

        public static void Write(string msg) {

            if (m_fileName == "") {
                return;
            }

            try {
                m_mutex.WaitOne();
                using (StreamWriter l_sw = File.AppendText(m_fileName))
                    l_sw.WriteLine($"[{DateTime.Now:HH:mm:ss}][CSHARP] {msg}");
            }
            finally {
                m_mutex.ReleaseMutex();
            }
        }

        static string DateToString(LicenseBase.Date p_date) {
            // Year padded to four digits, month and day to two, joined by backslashes.
            return p_date.Year.ToString("0000") + @"\" + p_date.Month.ToString("00") + @"\" + p_date.Day.ToString("00");
        }

    }// class LogFile

}
