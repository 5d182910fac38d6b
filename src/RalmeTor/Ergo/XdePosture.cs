using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// The 46 posture parameters of a human (indexed by xde_types.ergo.posture_parameters), read by
    /// the cotation, the decision tree and the exporters; a replay writes them back.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Posture")]
    public class XdePosture : MonoBehaviour
    {
        public const int ParameterCount = 46;

        /// <summary>
        /// The human the parameters are measured on; the cotation viewer colours its bones.
        /// </summary>
        public XdeHumanoid humanoid;

        public List<double> parameters = new List<double>(new double[ParameterCount]);

        void Reset()
        {
            humanoid = GetComponent<XdeHumanoid>();
        }
    }
}
