/*
 * Records and replays a posture-scoring session as rows of text, and writes a one-shot score
 * report. Start collects the skeleton bones by fixed child names and then builds the title row
 * from them. The title row, WriteData and ReadData must therefore walk the same column order:
 * time, each sensor transform, each found bone transform, the posture parameters, then the
 * cotation scores. Recording, replay, file handling and value formatting come from the
 * XdeCustomExporter base, which calls these overrides. ExportInstantReport instead writes the
 * current scores and each parameter's threshold bands straight to recordFile.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RalmeTor.Ergo
{
	using Posture = xde.ergo.posture;
	using Strings = xde_types.ergo.strings;
	using PostureParameters = xde_types.ergo.posture_parameters;

    public class XdePostureCotationExporter : RalmeTor.Core.Utils.XdeCustomExporter
	{

		#region Public Properties

		/// <summary>
		/// Root whose direct children are searched by name for the bone columns; when null, no bone
		/// columns are produced.
		/// </summary>
		public Transform skeleton;
		public XdeGenericPostureCotation postureCotation;
        /// <summary>
        /// Each sensor adds one transform column group, in list order, to every title, record and
        /// replay row.
        /// </summary>
        public List<Transform> sensors = new List<Transform>();

        #endregion

        #region Protected Properties

        /// <summary>
        /// Filled by InitSkeletonBones with only the bones actually found, so the number of bone
        /// columns depends on the skeleton's hierarchy.
        /// </summary>
        protected List<Transform> skeletonBones = new List<Transform>();

		#endregion

		#region Public Methods

		#endregion

		#region Monobehaviour Callbacks

		/// <summary>
		/// Unity calls this when the component is added or reset in the editor, so the cotation is
		/// picked up from the same GameObject by default.
		/// </summary>
		void Reset()
		{
			postureCotation = GetComponent<XdeGenericPostureCotation>();
		}

		void Start()
		{
			// Bones must be collected before the titles are built, because InitDataTitles emits
			// one column group per collected bone.
			InitSkeletonBones();
			InitDataTitles();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Builds the header row in the exact order WriteData appends values, so each value lines
		/// up under its title.
		/// </summary>
		protected override void InitDataTitles()
		{
            StringBuilder titles = new StringBuilder();
            titles.Append(SingleTitleToString("Time"));
            for (int i = 0; i < sensors.Count; ++i)
            {
                titles.Append(TransformTitleToString("Sensor " + i.ToString()));
            }
            for (int b = 0; b < skeletonBones.Count; ++b)
            {
                titles.Append(TransformTitleToString("Bone " + b.ToString()));
            }
            // Parameter and score columns exist only when a cotation is assigned, matching the
            // same check in WriteData.
            if (postureCotation)
            {
                for (int p = 0; p < XdePosture.ParameterCount; ++p)
                {
                    // Each parameter index is cast to the PostureParameters enum so its enum name
                    // becomes the column title.
                    titles.Append(SingleTitleToString(((PostureParameters)p).ToString()));
                }
                for (int s = 0; s < postureCotation.ScoreMax; ++s)
                {
                    titles.Append(SingleTitleToString(postureCotation.ScoreName(s)));
                }
            }
            dataTitles = titles.ToString();
        }

        /// <summary>
        /// Produces one record row; any change to the column order here must be mirrored in
        /// InitDataTitles and ReadData.
        /// </summary>
        protected override string WriteData()
		{
            StringBuilder data = new StringBuilder();
            data.Append(FloatToString(recordTime));
            for (int i = 0; i < sensors.Count; ++i)
            {
                data.Append(TransformToString(sensors[i]));
            }
            for (int b = 0; b < skeletonBones.Count; ++b)
            {
                data.Append(TransformToString(skeletonBones[b]));
            }
            if (postureCotation)
            {
                for (int p = 0; p < XdePosture.ParameterCount; ++p)
                {
                    // Without a posture, zeros are written so the row keeps the same number of
                    // columns as the title row.
                    if (postureCotation.posture)
                    {
                        data.Append(FloatToString((float)postureCotation.posture.parameters[p]));
                    }
                    else
                    {
                        data.Append(FloatToString(0f));
                    }
                }
                for (int s = 0; s < postureCotation.ScoreMax; ++s)
                {
                    data.Append(FloatToString(postureCotation.scores[s]));
                }
            }
            return data.ToString();
		}

        /// <summary>
        /// Restores sensor and bone transforms, then posture parameters, from a parsed row; each
        /// String-to helper returns the next column index to read.
        /// </summary>
        protected override void ReadData(string[] data)
		{
            // Starts at 1 because column 0 holds the record time.
            int i = 1;
            for (int c = 0; c < sensors.Count; ++c)
            {
                i = StringToTransform(data, i, sensors[c]);
            }
            for (int j = 0; j < skeletonBones.Count; ++j)
            {
                i = StringToTransform(data, i, skeletonBones[j]);
            }
            // Parameters are read only when both the cotation and its posture exist; the score
            // columns that follow are not read back.
            if (postureCotation && postureCotation.posture)
            {
                for (int p = 0; p < XdePosture.ParameterCount; ++p)
                {
                    float paramValue = 0;
                    i = StringToFloat(data, i, ref paramValue);
                    postureCotation.posture.parameters[p] = paramValue;
                }
            }
		}

		/// <summary>
		/// Writes a snapshot report over recordFile rather than a time series, and does nothing
		/// when CheckExporter(false) fails.
		/// </summary>
		public virtual void ExportInstantReport()
		{
			if(!CheckExporter(false))
				return;
			string directoryPath = Path.GetDirectoryName(recordFile);
			// Creates the missing parent folder first so the StreamWriter can open the file.
			if(!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
				Directory.CreateDirectory(directoryPath);
			writer = new StreamWriter(recordFile);
			
			StringBuilder scoreTitles = new StringBuilder();
			scoreTitles.Append(SingleTitleToString("Current Scores"));
			for(int s = 0; s < postureCotation.ScoreMax; ++s)
				scoreTitles.Append(SingleTitleToString(postureCotation.ScoreName(s)));
			writer.WriteLine(scoreTitles.ToString());
			
			StringBuilder scores = new StringBuilder();
			// The empty first cell lines the score values up under their names in the title row
			// above.
			scores.Append(SingleTitleToString(""));
			for(int s = 0; s < postureCotation.ScoreMax; ++s)
				scores.Append(FloatToString(postureCotation.scores[s]));
			writer.WriteLine(scores.ToString());
			
			writer.WriteLine("");
			for(int p = 0; p < postureCotation.ParameterMax; ++p)
			{
				// At most one of these casts succeeds; it decides whether the middle column shows
				// frequency, duration or NA.
				XdeGenericPostureCotation.XdePostureCotationFrequencyParameter frequencyParam = postureCotation.parameters[p] as XdeGenericPostureCotation.XdePostureCotationFrequencyParameter;
				XdeGenericPostureCotation.XdePostureCotationDurationParameter durationParam = postureCotation.parameters[p] as XdeGenericPostureCotation.XdePostureCotationDurationParameter;
				
				StringBuilder paramTitles = new StringBuilder();
				paramTitles.Append(SingleTitleToString(postureCotation.ParameterName(p)));
				if(frequencyParam != null)
					paramTitles.Append(SingleTitleToString("Frequency"));
				else if(durationParam != null)
					paramTitles.Append(SingleTitleToString("Duration"));
				else
					paramTitles.Append(SingleTitleToString("Value"));
				paramTitles.Append(SingleTitleToString("Score"));
				writer.WriteLine(paramTitles.ToString());
				
				// One row per band, so there is one more row than thresholds. For thresholds {20,
				// 60}, the rows are labelled "< 20", "(20) < x < 60" and "> 60".
				for(int i = 0; i < postureCotation.parameters[p].lineThresholds.Length + 1; ++i)
				{
					StringBuilder score = new StringBuilder();
					if(i == 0)
						score.Append(SingleTitleToString("< " + postureCotation.parameters[p].lineThresholds[i].ToString()));
					else if(i == postureCotation.parameters[p].lineThresholds.Length)
						score.Append(SingleTitleToString("> " + postureCotation.parameters[p].lineThresholds[i-1].ToString()));
					else
						score.Append(SingleTitleToString("(" + postureCotation.parameters[p].lineThresholds[i-1].ToString() + ") < x < " + postureCotation.parameters[p].lineThresholds[i].ToString()));
					// The frequency, duration and lineScores arrays are indexed by band, so each
					// must hold at least lineThresholds.Length + 1 entries.
					if(frequencyParam != null)
						score.Append(FloatToString(frequencyParam.frequency[i]));
					else if(durationParam != null)
						score.Append(FloatToString(durationParam.duration[i]));
					else
						score.Append(SingleTitleToString("NA"));
					score.Append(IntToString(postureCotation.parameters[p].lineScores[i]));
					writer.WriteLine(score.ToString());
				}
				writer.WriteLine("");
			}
			
			writer.Close();
		}
		
		#endregion

		#region Private Methods

		/// <summary>
		/// Rebuilds the bone list from scratch, so calling it again does not duplicate columns.
		/// </summary>
		protected virtual void InitSkeletonBones()
		{
			skeletonBones.Clear();
            if(skeleton == null) return;// If no skeletton, no point continuing
            AddSkeletonBone("waist");
			AddSkeletonBone("lumbar_spine_5");
			AddSkeletonBone("thoracic_spine_4");
			AddSkeletonBone("neck");
			AddSkeletonBone("head");
			AddSkeletonBone("right_clavicular");
			AddSkeletonBone("right_arm");
			AddSkeletonBone("right_forearm");
			AddSkeletonBone("right_hand");
			AddSkeletonBone("left_clavicular");
			AddSkeletonBone("left_arm");
			AddSkeletonBone("left_forearm");
			AddSkeletonBone("left_hand");
			AddSkeletonBone("right_thigh");
			AddSkeletonBone("right_leg");
			AddSkeletonBone("right_ankle");
			AddSkeletonBone("right_toes");
			AddSkeletonBone("left_thigh");
			AddSkeletonBone("left_leg");
			AddSkeletonBone("left_ankle");
			AddSkeletonBone("left_toes");
		}

        protected void AddSkeletonBone(string boneName)
		{
			// Transform.Find with a plain name searches only direct children, so every bone must
			// sit directly under skeleton; names not found are skipped silently.
			Transform bone = skeleton.Find(boneName);
			if(bone != null) skeletonBones.Add(bone);
		}

        #endregion
    }
}
