/*
 * Reads and writes a cotation's scoring grids as XML, with one element per parameter named by
 * ParameterName. Each parameter may hold line thresholds (Thresholds), column thresholds
 * (Thresholds2) and a flat Scores list. That list stores a table of (line thresholds + 1) rows by
 * (column thresholds + 1) columns in column-major order. The importer and exporter use the same
 * cell order, so a file written by ExportCotationGrid reads back into the same layout. Numbers use
 * the invariant culture in both directions.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;

using UnityEngine;

namespace RalmeTor.Ergo
{
    public class XdePostureCotationGridParser
    {
        /// <summary>
        /// Updates the cotation in place, parameter by parameter; a missing or empty path leaves it
        /// untouched.
        /// </summary>
        public static void ImportCotationGrid(XdeGenericPostureCotation cotation, string file)
        {
            if (file.Length == 0 || !File.Exists(file)) return;
            XmlDocument doc = new XmlDocument();
            // Without a resolver, no external DTDs or entities are fetched while the file loads.
            doc.XmlResolver = null;
            doc.Load(file);
            // The root element must be named XdePostureCotationGrid; a parameter element missing
            // from the file leaves that parameter's grid unchanged.
            XmlNode filenode = doc.DocumentElement.SelectSingleNode("/XdePostureCotationGrid");

            for (int p = 0; p < cotation.parameters.Count; ++p)
            {
                XmlNode param = filenode[cotation.ParameterName(p)];
                if (param != null)
                {
                    // Without a Thresholds element the grid has one line; each threshold adds one
                    // more line.
                    int lineSize = 1;

                    XmlNode lineThresholds = param["Thresholds"];
                    if (lineThresholds != null)
                    {
                        lineSize = 1 + lineThresholds.ChildNodes.Count;
                        // Child elements are read in document order; their element names are
                        // ignored and only the value attribute matters.
                        float[] thresholds = new float[lineThresholds.ChildNodes.Count];
                        for (int child = 0; child < lineThresholds.ChildNodes.Count; ++child)
                        {
                            XmlNode threshold = lineThresholds.ChildNodes[child];
                            // A missing value attribute or an unparsable number throws here,
                            // leaving the parameters handled before this one already updated.
                            thresholds[child] = float.Parse(threshold.Attributes["value"].Value, numberFormat);
                        }
                        cotation.parameters[p].lineThresholds = thresholds;
                        // The line scores are reset to zeros sized to the new thresholds, one more
                        // entry than there are thresholds.
                        cotation.parameters[p].lineScores = new int[thresholds.Length + 1];
                    }

                    int columnSize = 1;

                    XmlNode columnThresholds = param["Thresholds2"];
                    if (columnThresholds != null)
                    {
                        columnSize = 1 + columnThresholds.ChildNodes.Count;
                        float[] thresholds = new float[columnThresholds.ChildNodes.Count];
                        for (int child = 0; child < columnThresholds.ChildNodes.Count; ++child)
                        {
                            XmlNode threshold = columnThresholds.ChildNodes[child];
                            thresholds[child] = float.Parse(threshold.Attributes["value"].Value, numberFormat);
                        }
                        cotation.parameters[p].columnThresholds = thresholds;
                    }

                    XmlNode scores = param["Scores"];
                    if (scores != null)
                    {
                        // The flat list must fill the table exactly. With 2 line thresholds and 1
                        // column threshold, that is 3 * 2 = 6 scores; any other count keeps the
                        // old scores.
                        if (lineSize * columnSize != scores.ChildNodes.Count)
                        {
                            Debug.LogWarning("XdePostureCotationGrid scores length is not valid.");
                        }
                        else
                        {
                            XdeGenericPostureCotation.XdePostureCotationParameter.IntArray[] scoresArray = new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray[lineSize];
                            for (int l = 0; l < lineSize; ++l)
                            {
                                int[] scoresLine = new int[columnSize];
                                for (int c = 0; c < columnSize; ++c)
                                {
                                    XmlNode score = scores.ChildNodes[c * lineSize + l];
                                    scoresLine[c] = int.Parse(score.Attributes["value"].Value, numberFormat);
                                }
                                scoresArray[l] = new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(scoresLine);
                            }
                            cotation.parameters[p].scores = scoresArray;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the file with the cotation's grids in the layout ImportCotationGrid reads; an
        /// empty path does nothing.
        /// </summary>
        public static void ExportCotationGrid(XdeGenericPostureCotation cotation, string file)
        {
            if (file.Length == 0) return;

            string directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception e)
                {
                    // A folder that cannot be created aborts the export before any file is opened.
                    Debug.LogError("Could not create folder " + directory + " " + e);
                    return;
                }
            }

            using (StreamWriter writer = new StreamWriter(file))
            {
                writer.WriteLine("<XdePostureCotationGrid>");
                for(int p = 0; p < cotation.parameters.Count; ++p)
                {
                    // Parameter names become XML element names, so they must be valid element
                    // names for the file to load again.
                    writer.WriteLine("  <" + cotation.ParameterName(p) + ">");
                    // Empty threshold arrays are skipped, and on import a missing section means a
                    // single line or column.
                    if(cotation.parameters[p].lineThresholds.Length > 0)
                    {
                        writer.WriteLine("    <Thresholds>");
                        for(int l = 0; l < cotation.parameters[p].lineThresholds.Length; ++l)
                        {
                            writer.WriteLine("      <Threshold" + l + " value=\"" + cotation.parameters[p].lineThresholds[l].ToString(numberFormat) + "\"/>");
                        }
                        writer.WriteLine("    </Thresholds>");
                    }
                    if(cotation.parameters[p].columnThresholds.Length > 0)
                    {
                        writer.WriteLine("    <Thresholds2>");
                        for(int c = 0; c < cotation.parameters[p].columnThresholds.Length; ++c)
                        {
                            writer.WriteLine("      <Threshold" + c + " value=\"" + cotation.parameters[p].columnThresholds[c].ToString(numberFormat) + "\"/>");
                        }
                        writer.WriteLine("    </Thresholds2>");
                    }
                    if(cotation.parameters[p].scores.Length > 0)
                    {
                        writer.WriteLine("    <Scores>");
                        // Outer loop over columns and inner loop over lines writes cells column by
                        // column, the same order the importer's c * lineSize + l index expects.
                        for(int i = 0; i < cotation.parameters[p].scores[0].data.Length; ++i)
                        {
                            for(int l = 0; l < cotation.parameters[p].scores.Length; ++l)
                            {
                                writer.WriteLine("      <Score" + l + " value=\"" + cotation.parameters[p].scores[l].data[i].ToString(numberFormat) + "\"/>");
                            }
                        }
                        writer.WriteLine("    </Scores>");
                    }
                    writer.WriteLine("  </" + cotation.ParameterName(p) + ">");
                }
                writer.WriteLine("</XdePostureCotationGrid>");
            }
        }

        /// <summary>
        /// Shared by import and export so decimals are always written and parsed with a '.'
        /// separator, whatever the machine's culture.
        /// </summary>
        private static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;
	}
}
