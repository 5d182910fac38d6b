/*
 * Reads a text file of tabulated values into a tree of lines, each holding levels of 3D points,
 * and checks that a line's levels share one horizontal grid. ProcessFile resets the parser, skips
 * the first line and feeds the rest one by one to ProcessLine, a two-state reader: in Header mode
 * a single token starts a new line and two tokens start a level, after which Data mode collects
 * that level's points until its declared count is reached. Parsed data stays in rawData for
 * GetLinesNames and GetLine, so those must follow a successful ProcessFile.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.IO;

namespace RalmeTor.Core
{

    /// <summary>
    /// Tabulated aero files parsing
    /// </summary>
    public class TabulatedRaw
    {
        public class TabulatedLevel
        {
            /// <summary>
            /// Point count from the level's header; Data mode compares pointData.Count against it
            /// to return to Header.
            /// </summary>
            public int nbHorizPoints;
            public float verticalDistance;
            public List<Vector3> pointData = new List<Vector3>();
        }

        public class TabulatedLine
        {
            public int number;
            /// <summary>
            /// Not read from the file: CheckValidity copies it from the first level.
            /// </summary>
            public int nbHorizPoints;
            public List<TabulatedLevel> levels = new List<TabulatedLevel>();
        }

        public List<TabulatedLine> lines = new List<TabulatedLine>();
    }

    public class TabulationParser
    {
        private bool verbose = true;
        /// <summary>
        /// Separator for Split; with RemoveEmptyEntries runs of spaces count as one, but tabs are
        /// not split on.
        /// </summary>
        char[] space = new char[] { ' ' };
        private TabulatedRaw rawData;
        private TabulatedRaw.TabulatedLine currentLine;
        private TabulatedRaw.TabulatedLevel currentLevel;

        enum ReadMode
        {
            Header,
            Data
        }

        private ReadMode currentMode;

        private bool error;

        private void Log(string s)
        {
            if (verbose)
            {
                Debug.Log(s);
            }
        }

        /// <summary>
        /// Invariant culture makes '.' the decimal mark whatever the system locale, so "1.5" reads
        /// as 1.5 everywhere.
        /// </summary>
        private float FParse(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        private double DParse(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns false for a missing or empty file or when any line set the error flag; otherwise
        /// true, even if no line or level was read.
        /// </summary>
        public bool ProcessFile(string input_file)
        {

            rawData = new TabulatedRaw();
            currentLevel = null;
            currentLine = null;
            currentMode = ReadMode.Header;
            error = false;
            if (!System.IO.File.Exists(input_file))
            {
                return false;
            }

            string line = "";

            using (StreamReader fileContent = System.IO.File.OpenText(input_file))
            {

                // read name line
                line = fileContent.ReadLine();
                if (line == null)
                {
                    return false;
                }

                // read number of iterated values  //
                line = fileContent.ReadLine();
                // ProcessLine hands back the next line to read, or null to stop at end of file, at
                // the end marker or after an error.
                while (line != null)
                {
                    line = ProcessLine(fileContent, line);
                }
                if (error)
                {
                    Debug.LogError("error while parsing tabulated file <" + System.IO.Path.GetFileName(input_file) + ">");
                    return false;
                }
            }

            return true;
        }

        public string[] GetLinesNames()
        {
            string[] names = new string[rawData.lines.Count];
            for (int i = 0; i < rawData.lines.Count; i++)
            {
                // The stored number minus 10 as text, e.g. 12 gives "2"; the array follows file
                // order, so position i matches GetLine(i).
                names[i] = (rawData.lines[i].number - 10).ToString();
            }
            return names;
        }

        /// <summary>
        /// Handles one line and reads the next from reader; lines starting with '*' are skipped
        /// without changing the mode.
        /// </summary>
        private string ProcessLine(StreamReader reader, string line)
        {
            bool ret = false;
            if (line == null)
            {
                Debug.Log("error null line");
                error = true;
                return null;
            }

            // skip comments
            if (line.StartsWith("*"))
            {
                return reader.ReadLine();
            }

            string[] parsed = line.Split(space, System.StringSplitOptions.RemoveEmptyEntries);


            try
            {
                switch (currentMode)
                {
                    case ReadMode.Header:
                        {
                            if (parsed.Length == 1)
                            {
                                // Parses the whole line rather than parsed[0]; int.Parse accepts
                                // the surrounding spaces.
                                int lineNumber = int.Parse(line);
                                currentLine = new TabulatedRaw.TabulatedLine();
                                rawData.lines.Add(currentLine);
                                currentLine.number = lineNumber;
                            }
                            else if (parsed.Length == 2)
                            {
                                int nbPointsHorizontal = int.Parse(parsed[0]);
                                float verticalDistance = FParse(parsed[1]);
                                currentLevel = new TabulatedRaw.TabulatedLevel();
                                currentLevel.verticalDistance = verticalDistance;
                                currentLevel.nbHorizPoints = nbPointsHorizontal;

                                // A negative point count marks the end of the file; its level is
                                // not added to the current line.
                                if (nbPointsHorizontal < 0)
                                {
                                    // finished with lines
                                    // call to process file will finish
                                    return null;
                                }
                                currentLine.levels.Add(currentLevel);
                                currentMode = ReadMode.Data;
                            }
                            else
                            {
                                Debug.LogError("error unexpected number of args in header " + line);
                                ret = true;
                            }
                        }
                        break;
                    case ReadMode.Data:
                        // Only the first three tokens are used; extra columns are ignored.
                        if (parsed.Length >= 3)
                        {
                            Vector3 point = new Vector3(FParse(parsed[0]), FParse(parsed[1]), FParse(parsed[2]));
                            currentLevel.pointData.Add(point);

                            // Example: a header "3 10.5" opens a level of three points at vertical
                            // distance 10.5; after the third point line the mode goes back to
                            // Header for the next level or line.
                            if (currentLevel.pointData.Count == currentLevel.nbHorizPoints)
                            {
                                currentMode = ReadMode.Header;
                            }
                        }
                        else
                        {
                            Debug.LogError("error unexpected number of args in data " + parsed.Length);
                            ret = true;
                        }
                        break;
                }
            }
            catch (System.FormatException)
            {
                // Only format errors are caught here; the error flag makes ProcessFile stop and
                // report the file.
                ret = true;
                Debug.LogError("format exception in line " + line);
            }



            if (ret)
            {
                error = true;
                return null;
            }
            return reader.ReadLine();
        }

        /// <summary>
        /// i must be a valid index into the parsed lines; returns null when the line fails
        /// CheckValidity.
        /// </summary>
        public TabulatedRaw.TabulatedLine GetLine(int i)
        {
            var line = rawData.lines[i];

            if (CheckValidity(line))
            {
                return line;
            }

            return null;
        }

        /// <summary>
        /// Accepts a line with at least one level where every level has the first level's point
        /// count and the same first and last x, compared with Mathf.Approximately. Levels of 5
        /// points spanning x 0 to 100 pass together; one of 4 points or ending at 90 fails. Also
        /// stores the first level's count in line.nbHorizPoints.
        /// </summary>
        private bool CheckValidity(TabulatedRaw.TabulatedLine line)
        {
            if (line.levels.Count == 0)
            {
                return false;
            }
            TabulatedRaw.TabulatedLevel firstLvl = line.levels[0];
            line.nbHorizPoints = firstLvl.nbHorizPoints;
            float firstRange = firstLvl.pointData[0].x;
            float lastRange = firstLvl.pointData[firstLvl.pointData.Count-1].x;
            for (int i = 1; i < line.levels.Count; i++)
            {
                TabulatedRaw.TabulatedLevel lvl = line.levels[i];
                if (lvl.nbHorizPoints != line.nbHorizPoints)
                {
                    Debug.LogError("error with nb points " + lvl.nbHorizPoints);
                    return false;
                }
                float first = lvl.pointData[0].x;
                float last = lvl.pointData[lvl.pointData.Count-1].x;
                if (!Mathf.Approximately(firstRange, first) || !Mathf.Approximately(lastRange, last))
                {
                    Debug.LogError("error with values range at line " + i + "  " + first + "  or " + last);
                    return false;
                }
            }
            return true;
        }
    }
}
