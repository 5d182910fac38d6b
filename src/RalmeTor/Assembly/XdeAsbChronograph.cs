using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// This <see cref="XdeAsbVisualGuide"/> times the scenario: from the first step shown to the end
    /// of the assembly, when the time is logged.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Chronograph")]
    public class XdeAsbChronograph : XdeAsbVisualGuide
    {
        private float startTime = -1f;
        private float endTime = -1f;

        public bool IsRunning { get { return startTime >= 0f && endTime < 0f; } }

        /// <summary>
        /// Seconds since the first step was shown, frozen at the end of the assembly.
        /// </summary>
        public float ElapsedTime
        {
            get
            {
                if (startTime < 0f)
                    return 0f;
                return (endTime >= 0f ? endTime : Time.time) - startTime;
            }
        }

        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            if (startTime < 0f || endTime >= 0f)
            {
                startTime = Time.time;
                endTime = -1f;
            }
        }

        /// <summary>
        /// Called when the scenario is reset or the guide disabled: the time starts over.
        /// </summary>
        public override void Clear()
        {
            startTime = -1f;
            endTime = -1f;
        }

        public override void AssemblyEnd()
        {
            if (!IsRunning)
                return;
            endTime = Time.time;
            Debug.Log(name + ": assembly done in " + ElapsedTime.ToString("F1") + " s");
        }
    }
}
