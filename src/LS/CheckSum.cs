/*
 * Checks files against an expected SHA-256 value given as a hex string. ControlModuleChecksum
 * finds a module loaded in the current process by its file name, while ControlFileChecksum takes a
 * path directly. Both hash the file through GetFileHash, format the 32 hash bytes as 64 lowercase
 * hex characters and compare them case-sensitively with the expected string. An IO or access error
 * while reading yields false rather than an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace LS
{
    internal class CheckSum
    {
        public static bool ControlModuleChecksum(string moduleName, string keySHA256)
        {
            bool returnValue = false;
            try
            {
                ProcessModuleCollection processModuleCollection = Process.GetCurrentProcess().Modules;

                for (var i = 0; i < processModuleCollection.Count; ++i)
                {
                    ProcessModule processModule = processModuleCollection[i];
                    // Only the file name part is compared, ignoring case, so a module loaded from
                    // any folder matches. If several modules match, one that hashes correctly is
                    // enough to make the result true.
                    if (Path.GetFileName(processModule.FileName).ToLowerInvariant() == moduleName.ToLowerInvariant())
                    {
                        byte[] hashValue;
                        if (GetFileHash(processModule.FileName, out hashValue))
                        {
                            string newHash = "";
                            for (var j = 0; j < hashValue.Length; j++)
                            {
                                // Format x02 gives two lowercase hex digits per byte, so byte 10
                                // becomes 0a. The expected key must therefore be lowercase to pass
                                // the Equals check.
                                newHash += hashValue[j].ToString("x02");
                            }

                            if (newHash.Equals(keySHA256))
                            {
                                returnValue = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
            // Any exception during the module search ends it, and the result stays as set so far:
            // false unless a match was already found.
            return returnValue;
        }

        public static bool ControlFileChecksum(string filePath, string keySHA256)
        {
            bool returnValue = false;
            byte[] hashValue;
            if (GetFileHash(filePath, out hashValue))
            {
                string newHash = "";
                for (var i = 0; i < hashValue.Length; i++)
                {
                    newHash += hashValue[i].ToString("x02");
                }

                if (newHash.Equals(keySHA256))
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }

        private static bool GetFileHash(string filePath, out byte[] hashValue)
        {
            hashValue = null;
            
            var algorithm = SHA256.Create();

            // FileInfo is built outside the try, so an invalid path throws to the caller instead
            // of returning false. Only IOException and UnauthorizedAccessException are turned into
            // false.
            FileInfo file = new FileInfo(filePath);
            try
            {
                FileStream stream = file.Open(FileMode.Open, FileAccess.Read);
                stream.Position = 0;
                hashValue = algorithm.ComputeHash(stream);
                stream.Close();
                return true;
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            
            return false;
        }

        private static void PrintByteArray(byte[] array)
        {
            string test = "";
            for (var i = 0; i < array.Length; i++)
            {
                test += $"{array[i]:x02} ";
            }
        }
    }
}
