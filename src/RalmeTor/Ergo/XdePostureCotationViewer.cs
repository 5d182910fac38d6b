/*
 * Colors the mesh renderers of a humanoid skeleton, and optionally of two hands' finger bones, by
 * ergonomic score. At Start the bone meshes are found by child name and sorted into 25 lists, one
 * per score slot. Every Update then reads each slot's score from the cotation component, casts it
 * to int and uses it as an index into scoreColors. Several bones share one slot, so the whole
 * trunk or a whole limb always takes a single color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// A component to colors skeleton meshes according to their representend ergonomic scores.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Posture Cotation Viewer")]
    public class XdePostureCotationViewer : MonoBehaviour
    {
        public XdeGenericPostureCotation cotation;

        [Tooltip("Optional right hand to add colors on fingers")]
        public Transform rightHand;
        [Tooltip("Optional left hand to add colors on fingers")]
        public Transform leftHand;

        /// <summary>
        /// Indexed by a score cast to int, so with these eight entries a cast score must lie
        /// between 0 and 7.
        /// </summary>
        public List<Color> scoreColors = new()
        {
            new Color(246 / 255f, 244 / 255f, 244 / 255f, 0f),
            new Color(108 / 255f, 203 / 255f, 0, 0f),
            new Color(183 / 255f, 203 / 255f, 0, 0f),
            new Color(216 / 255f, 161 / 255f, 0f, 0f),
            new Color(227 / 255f, 2 / 255f, 2 / 255f, 0f),
            new Color(227 / 255f, 2 / 255f, 2 / 255f, 0f),
            new Color(189 / 255f, 17 / 255f, 17 / 255f, 0f),
            new Color(133 / 255f, 22 / 255f, 22 / 255f, 0f)
        };

        /// <summary>
        /// The outer index is the score slot read from cotation.scores, and each inner list holds
        /// every mesh colored by that slot; it is filled only by InitSkeletonBones.
        /// </summary>
        protected List<List<MeshRenderer>> skeletonBones = new();

        protected void Reset()
        {
            cotation = GetComponent<XdeGenericPostureCotation>();
        }

        protected void Start()
        {
            InitSkeletonBones();
        }

        void Update()
        {
            // Slots whose list is empty never touch cotation.scores, so with the mappings below
            // only slots 0, 1, 2, 8, 9, 10, 16, 17 and 18 are read. For example, a score of 2 in
            // slot 17 paints all five trunk meshes with scoreColors[2].
            for (int i = 0; i < skeletonBones.Count; i++)
                for (int u = 0; u < skeletonBones[i].Count; u++) 
                    if(skeletonBones[i][u] != null)
                        skeletonBones[i][u].material.color = scoreColors[(int)cotation.scores[i]];
        }

        protected virtual void InitSkeletonBones()
        {
            // Clearing first lets the method run again without doubling meshes. The cotation, its
            // posture and the humanoid must already be set when Start calls this.
            skeletonBones.Clear();
            // using 25 ergo scores names in xde_types.ergo.score_id enums
            for (int i = 0; i < 25; i++)
                skeletonBones.Add(new List<MeshRenderer>());

            // set right arm
            Transform xdeHuman = cotation.posture.humanoid.transform;

            AddSkeletonBoneMesh(xdeHuman, "right_arm", 0);
            AddSkeletonBoneMesh(xdeHuman, "right_clavicular", 0);

            // set right forearm
            AddSkeletonBoneMesh(xdeHuman, "right_forearm", 1);
            
            // set right hand
            AddSkeletonBoneMesh(xdeHuman, "right_hand", 2);

            // set left arm
            AddSkeletonBoneMesh(xdeHuman, "left_arm", 8);
            AddSkeletonBoneMesh(xdeHuman, "left_clavicular", 8);
            
            // set left forearm
            AddSkeletonBoneMesh(xdeHuman, "left_forearm", 9);

            // set left hand
            AddSkeletonBoneMesh(xdeHuman, "left_hand", 10);
            
            // set head
            AddSkeletonBoneMesh(xdeHuman, "head", 16);
            AddSkeletonBoneMesh(xdeHuman, "neck", 16);

            // set trunk
            AddSkeletonBoneMesh(xdeHuman, "waist", 17);
            AddSkeletonBoneMesh(xdeHuman, "lumbar_spine_5", 17);
            AddSkeletonBoneMesh(xdeHuman, "lumbar_spine_1", 17);
            AddSkeletonBoneMesh(xdeHuman, "thoracic_spine_4", 17);
            AddSkeletonBoneMesh(xdeHuman, "thoracic_spine_1", 17);

            // set right leg
            AddSkeletonBoneMesh(xdeHuman, "right_thigh", 18);
            AddSkeletonBoneMesh(xdeHuman, "right_leg", 18);
            AddSkeletonBoneMesh(xdeHuman, "right_ankle", 18);
            AddSkeletonBoneMesh(xdeHuman, "right_toes", 18);

            // set left leg
            AddSkeletonBoneMesh(xdeHuman, "left_thigh", 18);
            AddSkeletonBoneMesh(xdeHuman, "left_leg", 18);
            AddSkeletonBoneMesh(xdeHuman, "left_ankle", 18);
            AddSkeletonBoneMesh(xdeHuman, "left_toes", 18);

            // set right hand
            AddHandBoneMesh(rightHand, 2);

            // set left hand
            AddHandBoneMesh(leftHand, 10);


            // Do not forget to update this function if a skeleton bone is added to the character!
        }

        /// <summary>
        /// Transform.Find with a plain name searches only direct children, so each bone must sit
        /// right under the given transform. A missing bone, or one without a MeshRenderer, is
        /// skipped without error.
        /// </summary>
        protected void AddSkeletonBoneMesh(Transform skeleton, string boneName, int scoreType)
        {
            Transform bone = skeleton.Find(boneName);
            if (bone == null) return;

            MeshRenderer mesh = bone.GetComponent<MeshRenderer>();
            if (mesh) skeletonBones[scoreType].Add(mesh);
        }

        protected void AddHandBoneMesh(Transform hand, int scoreType)
        {
            if (hand == null) return;

            // Adds the palm plus joints 0 to 3 of five fingers, 21 names in all, to the same slot
            // as the matching hand bone.
            AddSkeletonBoneMesh(hand, "palm", scoreType);
            for (int i = 0; i <= 3; i++)
            {
                AddSkeletonBoneMesh(hand, "thumb_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "index_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "middle_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "annular_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "little_" + i, scoreType);
            }
        }
    }
}
