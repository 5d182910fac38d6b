// Stands in for the point-cloud SDK's encoder (octopclenc.exe): reads an ASCII cloud and writes the database that the
// Octopcl stand-in's tree server loads. It takes the arguments PointCloudLoader passes (-i, -o, --temp, --verbose, --totp)
// and prints the "import N%" and "database N%" lines the loader's progress bar reads.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace xde.unity
{
    public static class Encoder
    {
        public static int Main(string[] args)
        {
            string input = null, output = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-i": input = i + 1 < args.Length ? args[++i] : null; break;
                    case "-o": output = i + 1 < args.Length ? args[++i] : null; break;
                    case "--temp": case "--totp": i++; break;
                    case "--verbose": break;
                    default:
                        Console.Error.WriteLine("octopclenc: unknown argument " + args[i]);
                        return 2;
                }
            }
            if (input == null || output == null)
            {
                Console.Error.WriteLine("usage: octopclenc -i INPUT -o DATABASE [--temp DIR] [--verbose] [--totp CODE]");
                return 2;
            }

            Console.WriteLine("import 0%: " + input);
            PointSet cloud;
            try
            {
                cloud = Path.GetExtension(input).ToLowerInvariant() == ".ptx" ? ReadPtx(input) : PointSet.Read(input);
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine("octopclenc: cannot read " + input + ": " + e.Message);
                return 1;
            }
            if (cloud.Count == 0)
            {
                Console.Error.WriteLine("octopclenc: no point read from " + input + " (only ASCII clouds are read here: e57 and las are not)");
                return 1;
            }
            Console.WriteLine("import 100%: " + cloud.Count + " points");
            cloud.Write(output);
            Console.WriteLine("database 100%: " + output);
            return 0;
        }

        /// <summary>Reads the scans of a .ptx file: each is a header (columns, rows, scanner position and axes, then the
        /// 4x4 row-major transformation whose last row is the translation) and columns × rows "x y z i [r g b]" lines;
        /// a point at (0, 0, 0) is a missing return and is skipped.</summary>
        static PointSet ReadPtx(string path)
        {
            PointSet cloud = new PointSet();
            string[] lines = File.ReadAllLines(path);
            int line = 0;
            while (line < lines.Length && lines[line].Trim().Length > 0)
            {
                int count = int.Parse(lines[line].Trim()) * int.Parse(lines[line + 1].Trim());
                float[][] m = new float[4][];
                for (int r = 0; r < 4; r++)
                    m[r] = Numbers(lines[line + 6 + r]);
                line += 10;
                for (int n = 0; n < count && line < lines.Length; n++, line++)
                {
                    float[] v = Numbers(lines[line]);
                    if (v[0] == 0 && v[1] == 0 && v[2] == 0)
                        continue;
                    Vector3 p = new Vector3(
                        v[0] * m[0][0] + v[1] * m[1][0] + v[2] * m[2][0] + m[3][0],
                        v[0] * m[0][1] + v[1] * m[1][1] + v[2] * m[2][1] + m[3][1],
                        v[0] * m[0][2] + v[1] * m[1][2] + v[2] * m[2][2] + m[3][2]);
                    cloud.Add(p, v.Length >= 7 ? new Color(v[4] / 255f, v[5] / 255f, v[6] / 255f) : Color.white);
                }
            }
            return cloud;
        }

        static float[] Numbers(string line)
        {
            string[] t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return Array.ConvertAll(t, s => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
