using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Scores a posture from a scoring grid while the cotation is active. Each parameter reads one
    /// posture parameter: its line thresholds split the value into bands (N thresholds, N+1 lines),
    /// its column thresholds split a second value (the time spent or the frequency in a band, or
    /// what the cotation gives) into columns, and scores[line].data[column] is the band's score.
    /// Each score slot (xde_types.ergo.score_id) takes the highest score of the parameters rating
    /// it. The grid is read from gridFile at start (see XdePostureCotationGridParser).
    /// </summary>
    public abstract class XdeGenericPostureCotation : MonoBehaviour
    {
        [Serializable]
        public class XdePostureCotationParameter
        {
            [Serializable]
            public class IntArray
            {
                public int[] data;

                public IntArray(int[] data)
                {
                    this.data = data;
                }
            }

            /// <summary>
            /// The grid element of this parameter.
            /// </summary>
            public string name;
            /// <summary>
            /// Index of the posture parameter that gives the line.
            /// </summary>
            public int postureParameter;
            /// <summary>
            /// Index of the score slot this parameter rates; -1 rates none.
            /// </summary>
            public int scoreId = -1;
            public float[] lineThresholds = new float[0];
            public float[] columnThresholds = new float[0];
            public IntArray[] scores = new IntArray[0];
            /// <summary>
            /// The current score of each line.
            /// </summary>
            public int[] lineScores = new int[1];
            /// <summary>
            /// The line of the last value, -1 before the first.
            /// </summary>
            [NonSerialized] public int line = -1;

            public int Line(float value)
            {
                return Band(lineThresholds, value);
            }

            public int Column(float value)
            {
                return Band(columnThresholds, value);
            }

            /// <summary>
            /// The score of a line for the column of a value; 0 where the grid has no such entry.
            /// </summary>
            public int GridScore(int line, float columnValue)
            {
                if (scores == null || line < 0 || line >= scores.Length || scores[line] == null)
                    return 0;
                int column = Column(columnValue);
                return column < scores[line].data.Length ? scores[line].data[column] : 0;
            }

            public virtual void ResetCotation()
            {
                line = -1;
                lineScores = new int[lineThresholds.Length + 1];
            }

            /// <summary>
            /// Takes the value of one frame and returns the parameter's score.
            /// </summary>
            public virtual int Evaluate(XdeGenericPostureCotation cotation, float value, float dt)
            {
                if (lineScores == null || lineScores.Length != lineThresholds.Length + 1)
                    lineScores = new int[lineThresholds.Length + 1];
                line = Line(value);
                for (int i = 0; i < lineScores.Length; ++i)
                    lineScores[i] = GridScore(i, cotation.ColumnValue(this, i));
                return lineScores[line];
            }

            /// <summary>
            /// Scores each line for the column of its value and returns the worst line score.
            /// </summary>
            protected int WorstLine(float[] columnValues)
            {
                int score = 0;
                for (int i = 0; i < lineScores.Length; ++i)
                {
                    lineScores[i] = GridScore(i, columnValues[i]);
                    score = Mathf.Max(score, lineScores[i]);
                }
                return score;
            }

            /// <summary>
            /// Number of thresholds at or below the value: the band index.
            /// </summary>
            static int Band(float[] thresholds, float value)
            {
                int band = 0;
                if (thresholds != null)
                    while (band < thresholds.Length && value >= thresholds[band])
                        ++band;
                return band;
            }
        }

        /// <summary>
        /// A parameter whose columns are the frequency (entries per minute) of each line; its
        /// score is the worst line score.
        /// </summary>
        [Serializable]
        public class XdePostureCotationFrequencyParameter : XdePostureCotationParameter
        {
            public float[] frequency = new float[1];
            [NonSerialized] int[] entries = new int[1];
            [NonSerialized] float time;

            public override void ResetCotation()
            {
                base.ResetCotation();
                frequency = new float[lineThresholds.Length + 1];
                entries = new int[lineThresholds.Length + 1];
                time = 0;
            }

            public override int Evaluate(XdeGenericPostureCotation cotation, float value, float dt)
            {
                if (entries == null || entries.Length != lineThresholds.Length + 1)
                    ResetCotation();
                int previous = line;
                line = Line(value);
                if (line != previous)
                    entries[line]++;
                time += dt;
                for (int i = 0; i < entries.Length; ++i)
                    frequency[i] = time > 0 ? entries[i] * 60f / time : 0;
                return WorstLine(frequency);
            }
        }

        /// <summary>
        /// A parameter whose columns are the time (seconds) spent in each line; its score is the
        /// worst line score.
        /// </summary>
        [Serializable]
        public class XdePostureCotationDurationParameter : XdePostureCotationParameter
        {
            public float[] duration = new float[1];

            public override void ResetCotation()
            {
                base.ResetCotation();
                duration = new float[lineThresholds.Length + 1];
            }

            public override int Evaluate(XdeGenericPostureCotation cotation, float value, float dt)
            {
                if (duration == null || duration.Length != lineThresholds.Length + 1)
                    ResetCotation();
                line = Line(value);
                duration[line] += dt;
                return WorstLine(duration);
            }
        }

        public XdePosture posture;

        /// <summary>
        /// The scoring grid read at start; empty keeps the grid of the parameters as they are.
        /// </summary>
        public string gridFile = "";

        [SerializeReference]
        public List<XdePostureCotationParameter> parameters = new List<XdePostureCotationParameter>();

        /// <summary>
        /// One score per score slot.
        /// </summary>
        public float[] scores = new float[Enum.GetValues(typeof(xde_types.ergo.score_id)).Length];

        public event Action<bool, float> WeightChanged;

        public float RightObjectWeight { get; private set; }
        public float LeftObjectWeight { get; private set; }
        public bool CotationIsActive { get; private set; }

        public int ScoreMax => scores.Length;
        public int ParameterMax => parameters.Count;

        public string ScoreName(int s)
        {
            return ((xde_types.ergo.score_id)s).ToString();
        }

        public string ParameterName(int p)
        {
            return parameters[p].name;
        }

        public void SetRightObjectWeight(float weight)
        {
            RightObjectWeight = weight;
            WeightChanged?.Invoke(true, weight);
        }

        public void SetLeftObjectWeight(float weight)
        {
            LeftObjectWeight = weight;
            WeightChanged?.Invoke(false, weight);
        }

        public virtual void StartCotation()
        {
            CotationIsActive = true;
        }

        public virtual void StopCotation()
        {
            CotationIsActive = false;
        }

        /// <summary>
        /// Clears the scores and what the parameters have measured so far.
        /// </summary>
        public virtual void ResetCotation()
        {
            foreach (var parameter in parameters)
                parameter.ResetCotation();
            Array.Clear(scores, 0, scores.Length);
        }

        /// <summary>
        /// The value giving the column of a line of a plain parameter (0: the first column).
        /// </summary>
        public virtual float ColumnValue(XdePostureCotationParameter parameter, int line)
        {
            return 0;
        }

        protected virtual void Start()
        {
            XdePostureCotationGridParser.ImportCotationGrid(this, gridFile);
            ResetCotation();
        }

        protected virtual void Update()
        {
            if (CotationIsActive && posture != null)
                Score(Time.deltaTime);
        }

        /// <summary>
        /// Scores the current posture parameters, the frame lasting dt seconds.
        /// </summary>
        public virtual void Score(float dt)
        {
            Array.Clear(scores, 0, scores.Length);
            foreach (var parameter in parameters)
            {
                float value = parameter.postureParameter >= 0 && parameter.postureParameter < posture.parameters.Count
                    ? (float)posture.parameters[parameter.postureParameter] : 0f;
                int score = parameter.Evaluate(this, value, dt);
                if (parameter.scoreId >= 0 && parameter.scoreId < scores.Length)
                    scores[parameter.scoreId] = Mathf.Max(scores[parameter.scoreId], score);
            }
        }
    }
}
