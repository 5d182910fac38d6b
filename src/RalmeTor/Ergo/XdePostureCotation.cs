using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// The posture cotation with the muscle and force options of its popup: with useForce the
    /// column of a plain parameter is the heavier weight carried in a hand (kg); with useMuscle a
    /// plain parameter held in the same line, other than the first, for more than a minute (a
    /// static posture) scores one more.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Posture Cotation")]
    public class XdePostureCotation : XdeGenericPostureCotation
    {
        public bool useMuscle = false;
        public bool useForce = false;

        /// <summary>
        /// Seconds each plain parameter has stayed in its current line.
        /// </summary>
        private readonly Dictionary<XdePostureCotationParameter, float> heldTime = new Dictionary<XdePostureCotationParameter, float>();

        public override float ColumnValue(XdePostureCotationParameter parameter, int line)
        {
            return useForce ? Mathf.Max(RightObjectWeight, LeftObjectWeight) : 0f;
        }

        public override void ResetCotation()
        {
            base.ResetCotation();
            heldTime.Clear();
        }

        public override void Score(float dt)
        {
            var lines = new Dictionary<XdePostureCotationParameter, int>();
            foreach (var parameter in parameters)
                lines[parameter] = parameter.line;
            base.Score(dt);
            if (!useMuscle)
                return;
            foreach (var parameter in parameters)
            {
                if (parameter is XdePostureCotationFrequencyParameter || parameter is XdePostureCotationDurationParameter)
                    continue;
                heldTime.TryGetValue(parameter, out float held);
                held = parameter.line == lines[parameter] ? held + dt : 0f;
                heldTime[parameter] = held;
                if (held > 60f && parameter.line > 0 && parameter.scoreId >= 0 && parameter.scoreId < scores.Length)
                    scores[parameter.scoreId] = Mathf.Max(scores[parameter.scoreId], parameter.lineScores[parameter.line] + 1);
            }
        }
    }
}
