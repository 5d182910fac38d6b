using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// What a joint is made of, as XdeJointSwapper carries it from one joint type to another.
    /// </summary>
    public class JointInfo
    {
        public XdeRigidBody parent;
        public XdeRigidBody child;
        public Transform frame;
        public Vector3 axis;
        public Vector3 center;
    }

    /// <summary>
    /// How much XdePerformancesTimerMonitor's inspector shows: every timer, or the main ones.
    /// </summary>
    public enum DisplayType
    {
        Full, Condensed
    }

    /// <summary>
    /// Ids of the server timers that XdePerformancesTimerMonitor receives.
    /// </summary>
    public enum XSMTimer
    {
        TimeStep, MinimalTimeStep, NumSubsteps, CD, Solver, Contacts, GSIterations, SpaceDim
    }

    /// <summary>
    /// One named timer of the detailed performance monitor, with its last value and a running
    /// average of its values (exponential, so the display order changes slowly).
    /// </summary>
    [Serializable]
    public class TimerData
    {
        const float smoothing = 0.1f;

        public string name;
        public float value;
        public float avgValue;
        private bool started;

        public void Init()
        {
            avgValue = 0;
            started = false;
        }

        public void UpdateAvg()
        {
            avgValue = started ? avgValue + smoothing * (value - avgValue) : value;
            started = true;
        }
    }

    /// <summary>
    /// Sorts in decreasing order and never reports two keys equal, so a SortedList takes
    /// duplicate keys.
    /// </summary>
    public class DuplicateInvertKeyComparer<TKey> : IComparer<TKey> where TKey : IComparable
    {
        public int Compare(TKey x, TKey y)
        {
            int result = y.CompareTo(x);
            return result == 0 ? 1 : result;
        }
    }
}
