/*
 * Reads a comma-separated text file into rows of raw string fields, and converts a row into a
 * Vector3 or a Displacement using the invariant culture. ParseCSV only splits the text; callers
 * pass each row to a TryParse overload, which reads the leading fields in a fixed order and logs
 * an error on failure.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using UnityEngine;

namespace RalmeTor.Core.Utils
{
    public static class CSVParser
    {
        public static void ParseCSV(string filepath, out List<List<String>> result)
        {
            // File.ReadAllText throws if the file cannot be read.
            String content = File.ReadAllText(filepath);
            //To return
            result = new List<List<String>>();

            //empty file
            if (content == "")
            {
                return;
            }

            // Example: "1,2,3\r\n4,5,6\n" gives the rows [1,2,3], [4,5,6] and [""]; trimming the
            // whole line removes the '\r', but fields are not trimmed one by one.
            foreach (String fline in content.Split('\n'))
            {
                String[] inst_data = fline.Trim().Split(',');
                List<String> tmp_allines = new List<string>();
                for (int i = 0; i < inst_data.Length; i++)
                {
                    tmp_allines.Add(inst_data[i]);
                }

                result.Add(tmp_allines);
            }
        }
        // this function parses with the invariant culture, so that '.' is always the decimal separator
        public static bool TryFloatParse(string s, out float res)
        {
            // The allowed styles accept " -2.5 " and "1e-3", but not thousands separators or
            // currency symbols.
            return float.TryParse(s, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture, out res);
        }

        /// <summary>
        /// Fields are read as position x, y, z, then rotation w, x, y, z, with w first; fields
        /// after the seventh are ignored.
        /// </summary>
        public static bool TryParse(List<string> data, ref xde.unity.math.Displacement d)
        {
            if (data.Count < 7)
            {
                UnityEngine.Debug.LogError("CSV file should contain list of displacements");
                return false;
            }

            // 1 != 0 is always true, so each parse line can start with &&; evaluation stops at the
            // first failure, leaving earlier components overwritten and later ones unchanged.
            bool result =   (1 != 0)
                            // this syntax gives speedup of 3 compared to double.TryParse(data[0], System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out d.position.x)
                            && TryFloatParse(data[0], out d.position.x)
                            && TryFloatParse(data[1], out d.position.y)
                            && TryFloatParse(data[2], out d.position.z)
                            && TryFloatParse(data[3], out d.rotation.w)
                            && TryFloatParse(data[4], out d.rotation.x)
                            && TryFloatParse(data[5], out d.rotation.y)
                            && TryFloatParse(data[6], out d.rotation.z);
            if (!result)
            {
                UnityEngine.Debug.LogError("Error parsing data :" + data.ToString());
            }

            return result;
        }

        public static bool TryParse(List<string> data, ref UnityEngine.Vector3 v)
        {
            // Only the first three fields are read; any more are ignored.
            if (data.Count < 3)
            {
                UnityEngine.Debug.LogError("CSV file should contain list of vector3");
                return false;
            }

            bool result =   1 != 0
                            && TryFloatParse(data[0], out v.x)
                            && TryFloatParse(data[1], out v.y)
                            && TryFloatParse(data[2], out v.z);
            
            if (!result)
            {
                UnityEngine.Debug.LogError("Error parsing data :" + data.ToString());
            }

            return result;
        }

    }
}
