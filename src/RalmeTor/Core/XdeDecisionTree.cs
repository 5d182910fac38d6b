/*
 * Classifies a vector of doubles into a category index with a tree rebuilt from stored samples.
 * XdeDecisionTree keeps three serializable lists: the variables (input columns), the labelled
 * samples and the categories, each with its own CSV save and load. It also caches a learnt DTNode
 * root. Learn builds the tree with DTNode.Build, and Decide learns on demand when the cache is
 * empty; the Remove methods clear the cache, but AddSample does not. A sample's output is a
 * category index, so categories, samples and the value stored in decision must stay in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using DecisionTree;

namespace RalmeTor.Core
{
    /// <summary>
    /// Classifies input values (e.g. posture parameters) into categories with a decision tree
    /// learnt from labelled samples: each node splits on the variable that best separates the
    /// samples (information gain), continuous variables by a threshold, discrete ones by class.
    /// </summary>
    [AddComponentMenu("XDE/Utils/Xde Decision Tree")]
    public class XdeDecisionTree : MonoBehaviour
    {
        public bool learnAtStart = true;
        /// <summary>
        /// The root is at depth 0, so maxDepth 1 allows one split whose children are all leaves.
        /// </summary>
        [Min(1)] public int maxDepth = 10;
        [Tooltip("Inputs used by Decide and AddSample without arguments")]
        public List<double> tempInputs = new List<double>();
        /// <summary>
        /// Stays -1 until a decision is made, and whenever no tree can be built because there are
        /// no samples.
        /// </summary>
        [ReadOnly] public int decision = -1;

        public DTVariables variables = new DTVariables();
        public DTSamples samples = new DTSamples();
        public DTCategories categories = new DTCategories();

        /// <summary>
        /// Null means no tree has been learnt or the last one went stale; AddSample leaves it set,
        /// so new samples only count after another Learn.
        /// </summary>
        private DTNode m_root;

        protected virtual void Start()
        {
            if (learnAtStart)
                Learn();
        }

        public virtual void Decide()
        {
            Decide(tempInputs.ToArray());
        }

        /// <summary>
        /// Sets decision to the category of the inputs (learning first if no tree was learnt).
        /// </summary>
        public void Decide(double[] inputs)
        {
            // Lazy learning: the first Decide after a change rebuilds the tree.
            if (m_root == null)
                Learn();
            decision = m_root != null ? m_root.Decide(inputs) : -1;
        }

        public virtual void AddSample(int catId)
        {
            AddSample(tempInputs.ToArray(), catId);
        }

        public void AddSample(double[] inputs, int catId)
        {
            // The inputs are copied into a new list, and catId is not checked against the
            // categories.
            samples.data.Add(new DTSample { inputs = new List<double>(inputs), output = catId });
        }

        /// <summary>
        /// Builds the tree from the samples, using the variables marked used.
        /// </summary>
        public void Learn()
        {
            // With no samples the root stays null, and Decide then yields -1.
            m_root = samples.data.Count == 0 ? null : DTNode.Build(samples.data, variables.data, 0, maxDepth);
        }

        /// <summary>
        /// Removes a variable, and its column from every sample.
        /// </summary>
        public void RemoveLabel(int index)
        {
            // List.RemoveAt throws on an index out of range; samples too short to hold the column
            // are left as they are.
            variables.data.RemoveAt(index);
            foreach (DTSample s in samples.data)
                if (index < s.inputs.Count)
                    s.inputs.RemoveAt(index);
            m_root = null;
        }

        public void RemoveSample(int index)
        {
            samples.data.RemoveAt(index);
            m_root = null;
        }

        /// <summary>
        /// Removes a category and its samples; the categories after it move down one index.
        /// </summary>
        public void RemoveCategory(int index)
        {
            categories.data.RemoveAt(index);
            // Samples of the removed category are dropped before renumbering, so they are not
            // mistaken for the category that moves into its index. Example: removing 1 of
            // categories 0, 1, 2 deletes the samples labelled 1 and relabels those with 2 as 1.
            samples.data.RemoveAll(s => s.output == index);
            foreach (DTSample s in samples.data)
                if (s.output > index)
                    s.output--;
            m_root = null;
        }
    }
}

namespace DecisionTree
{
    [Serializable]
    public class DTVariable
    {
        public string name;
        public bool isContinuous = true;
        /// <summary>
        /// Used only for discrete variables, whose values are rounded and clamped into 0 to
        /// numClasses-1.
        /// </summary>
        [Min(1)] public int numClasses = 2;
        public bool isUsed = true;

        public DTVariable() { }

        public DTVariable(string name, bool isContinuous, int numClasses, bool isUsed)
        {
            this.name = name;
            this.isContinuous = isContinuous;
            this.numClasses = numClasses;
            this.isUsed = isUsed;
        }
    }

    /// <summary>
    /// The input variables; saved as CSV lines "name;used;continuous;classes".
    /// </summary>
    [Serializable]
    public class DTVariables
    {
        public List<DTVariable> data = new List<DTVariable>();

        public void AddVariable(string name) => data.Add(new DTVariable(name, true, 2, true));

        public void Clear() => data.Clear();

        public void SaveVariables(string path)
        {
            // ToString writes booleans as True or False, which bool.Parse reads back; the class
            // count uses the invariant culture.
            File.WriteAllLines(path, data.Select(v => string.Join(";", v.name, v.isUsed, v.isContinuous, v.numClasses.ToString(CultureInfo.InvariantCulture))));
        }

        public void LoadVariables(string path)
        {
            // The field order is name, used, continuous, classes, so f[2] feeds isContinuous and
            // f[1] feeds isUsed, matching SaveVariables. Blank lines are skipped, and the list is
            // replaced rather than extended.
            data = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => l.Split(';')).Select(f =>
                new DTVariable(f[0], bool.Parse(f[2]), int.Parse(f[3], CultureInfo.InvariantCulture), bool.Parse(f[1]))).ToList();
        }
    }

    [Serializable]
    public class DTSample
    {
        public List<double> inputs = new List<double>();
        public int output;
    }

    /// <summary>
    /// The labelled samples; saved as CSV lines of the inputs followed by the category index.
    /// </summary>
    [Serializable]
    public class DTSamples
    {
        public List<DTSample> data = new List<DTSample>();

        public void Clear() => data.Clear();

        public void SaveSamples(string path)
        {
            // The round-trip format R and the invariant culture make every double reload to the
            // same value, whatever the machine's locale.
            File.WriteAllLines(path, data.Select(s => string.Join(";", s.inputs.Select(x => x.ToString("R", CultureInfo.InvariantCulture)).Append(s.output.ToString(CultureInfo.InvariantCulture)))));
        }

        public void LoadSamples(string path)
        {
            // The last field is the category and all earlier ones are inputs, so samples may have
            // different input counts.
            data = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l =>
            {
                string[] f = l.Split(';');
                return new DTSample
                {
                    inputs = f.Take(f.Length - 1).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToList(),
                    output = int.Parse(f[f.Length - 1], CultureInfo.InvariantCulture)
                };
            }).ToList();
        }
    }

    [Serializable]
    public class DTCategory
    {
        public string category;
        public Texture2D categoryImage;
    }

    /// <summary>
    /// The categories, each with an image; saved as CSV lines "name;image name".
    /// </summary>
    [Serializable]
    public class DTCategories
    {
        public List<DTCategory> data = new List<DTCategory>();

        public void AddCategory(string name) => data.Add(new DTCategory { category = name });

        public void Clear() => data.Clear();

        public List<string> GetCategories() => data.Select(c => c.category).ToList();

        /// <summary>
        /// Returns null for an index out of range instead of throwing.
        /// </summary>
        public Texture2D GetImage(int index) => index >= 0 && index < data.Count ? data[index].categoryImage : null;

        /// <summary>
        /// One category per image of the folder, named after the file.
        /// </summary>
        public void SetCategoriesFromFolder(string path)
        {
            data.Clear();
            // Takes only .png and .jpg files, in either case, sorted by path so category indices
            // stay the same between runs.
            foreach (string file in Directory.GetFiles(path).Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f))
            {
                // The 2x2 size is only a start, since Texture2D.LoadImage replaces it with the
                // image's own size and contents.
                var image = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                image.LoadImage(File.ReadAllBytes(file));
                data.Add(new DTCategory { category = image.name, categoryImage = image });
            }
        }

        /// <summary>
        /// One category per image of the Resources folder, named after the image.
        /// </summary>
        public void SetCategoriesFromResources(string folder)
        {
            // Sorted by name, so the indices depend only on the image names.
            data = Resources.LoadAll<Texture2D>(folder).OrderBy(t => t.name).Select(t => new DTCategory { category = t.name, categoryImage = t }).ToList();
        }

        public void SaveCategories(string path)
        {
            // A category without an image is saved with an empty second field.
            File.WriteAllLines(path, data.Select(c => c.category + ";" + (c.categoryImage != null ? c.categoryImage.name : "")));
        }

        /// <summary>
        /// Reads the categories; their images are looked for in Resources by name.
        /// </summary>
        public void LoadCategories(string path)
        {
            // Images are looked up with Resources.Load under the saved name, which returns null
            // when no such resource exists.
            data = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => l.Split(';')).Select(f => new DTCategory
            {
                category = f[0],
                categoryImage = f.Length > 1 && f[1].Length > 0 ? Resources.Load<Texture2D>(f[1]) : null
            }).ToList();
        }
    }

    /// <summary>
    /// A node of a learnt tree: a leaf gives a category, an inner node splits on one variable.
    /// </summary>
    public class DTNode
    {
        /// <summary>
        /// The majority category of the samples that reached this node; leaves return it, and so
        /// does Decide when the input is too short.
        /// </summary>
        private int m_category;
        /// <summary>
        /// Stays -1 while the node is a leaf; otherwise it is the index of the input the node
        /// splits on.
        /// </summary>
        private int m_variable = -1;
        /// <summary>
        /// NaN marks a discrete split, so Branch does not take a discrete variable with two classes
        /// for a threshold split.
        /// </summary>
        private double m_threshold;
        private DTNode[] m_children;

        /// <summary>
        /// Recurses down one child per level. At a leaf, or when the input array lacks the split
        /// variable, it returns this node's majority category.
        /// </summary>
        public int Decide(double[] inputs)
        {
            if (m_children == null || m_variable >= inputs.Length)
                return m_category;
            return m_children[Branch(inputs[m_variable])].Decide(inputs);
        }

        private int Branch(double value)
        {
            // Example: a discrete split with three children sends 2.6 to child 2 (rounded to 3,
            // then clamped). Math.Round rounds halves to even, so 0.5 goes to child 0 and 1.5 to
            // child 2.
            if (m_children.Length == 2 && !double.IsNaN(m_threshold))
                return value <= m_threshold ? 0 : 1;
            return Mathf.Clamp((int)Math.Round(value), 0, m_children.Length - 1);
        }

        public static DTNode Build(List<DTSample> samples, List<DTVariable> variables, int depth, int maxDepth)
        {
            // Build is only called with at least one sample, since First would throw on none. On a
            // tie the first-seen category wins, because GroupBy keeps the order of first
            // appearance and OrderByDescending is stable.
            var node = new DTNode { m_category = samples.GroupBy(s => s.output).OrderByDescending(g => g.Count()).First().Key };
            double entropy = Entropy(samples);
            // Stops at maxDepth, or when all samples share one category and the entropy is 0.
            if (depth >= maxDepth || entropy == 0)
                return node;

            // Starting just above zero rejects splits that gain nothing, so such a node stays a
            // leaf.
            double bestGain = 1e-9;
            List<DTSample>[] bestParts = null;
            for (int v = 0; v < variables.Count; v++)
            {
                if (!variables[v].isUsed)
                    continue;
                if (variables[v].isContinuous)
                {
                    // Candidate thresholds are midpoints between consecutive distinct values:
                    // values 1, 2 and 4 give 1.5 and 3. Samples lacking the column are left out
                    // here but counted as 0 when partitioned.
                    double[] values = samples.Where(s => v < s.inputs.Count).Select(s => s.inputs[v]).Distinct().OrderBy(x => x).ToArray();
                    for (int i = 0; i + 1 < values.Length; i++)
                    {
                        double threshold = (values[i] + values[i + 1]) / 2;
                        var parts = new[] { new List<DTSample>(), new List<DTSample>() };
                        foreach (DTSample s in samples)
                            parts[Value(s, v) <= threshold ? 0 : 1].Add(s);
                        // Example: four samples, two per category, have an entropy of 1 bit; a
                        // threshold that separates them leaves a remainder of 0, for a gain of 1.
                        double gain = entropy - Remainder(parts, samples.Count);
                        // The strict comparison keeps the first best split on a tie, so earlier
                        // variables and lower thresholds win.
                        if (gain > bestGain)
                        {
                            bestGain = gain; bestParts = parts;
                            node.m_variable = v; node.m_threshold = threshold;
                        }
                    }
                }
                else
                {
                    int n = Math.Max(1, variables[v].numClasses);
                    // One part per class, so a discrete variable is scored as a single split.
                    var parts = Enumerable.Range(0, n).Select(_ => new List<DTSample>()).ToArray();
                    foreach (DTSample s in samples)
                        parts[Mathf.Clamp((int)Math.Round(Value(s, v)), 0, n - 1)].Add(s);
                    double gain = entropy - Remainder(parts, samples.Count);
                    if (gain > bestGain)
                    {
                        bestGain = gain; bestParts = parts;
                        node.m_variable = v; node.m_threshold = double.NaN;
                    }
                }
            }
            if (bestParts == null)
                return node;
            // An empty part becomes a leaf with the parent's majority category, so every child
            // Branch can pick exists and Build never receives an empty list.
            node.m_children = bestParts.Select(p => p.Count == 0 ? new DTNode { m_category = node.m_category } : Build(p, variables, depth + 1, maxDepth)).ToArray();
            return node;
        }

        /// <summary>
        /// A sample shorter than the variable list reads 0 for the missing column.
        /// </summary>
        private static double Value(DTSample s, int v) => v < s.inputs.Count ? s.inputs[v] : 0;

        /// <summary>
        /// Shannon entropy in bits over the categories: 0 when all samples agree, 1 for an even
        /// two-way mix.
        /// </summary>
        private static double Entropy(List<DTSample> samples)
        {
            double e = 0;
            foreach (var g in samples.GroupBy(s => s.output))
            {
                double p = (double)g.Count() / samples.Count;
                e -= p * Math.Log(p, 2);
            }
            return e;
        }

        private static double Remainder(List<DTSample>[] parts, int total)
        {
            // Each part's entropy is weighted by its share of total; empty parts add nothing.
            return parts.Where(p => p.Count > 0).Sum(p => (double)p.Count / total * Entropy(p));
        }
    }
}
