using System;
using System.Text;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Utils;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// A component to export <see cref="XdeSkeletonCollisionMonitor"/> monitoring data.
    /// </summary>
    public class XdeSkeletonCollisionExporter : XdeCustomExporter
    {
        public XdeSkeletonCollisionMonitor monitor;
        /// <summary>
        /// If true, the monitored skeleton transforms will be replaied in Unity. Else, you should use own <see cref="RalmeTor.Core.XdeBehaviour.overrideStates"/>.
        /// </summary>
        public bool replaySkeletonPosture = true;
        void Reset()
        {
            monitor = GetComponent<XdeSkeletonCollisionMonitor>();
        }

        /// <summary>
        /// Column order here must match WriteData and ReadData: time, then one transform block per
        /// body, then a count and a name column per collider entry.
        /// </summary>
        protected override void InitDataTitles()
        {
            StringBuilder sb = new StringBuilder();

            // time
            sb.Append(SingleTitleToString("Time"));

            // skeleton bones
            for (int i = 0; i < monitor.bodies.Count; i++)
                sb.Append(TransformTitleToString("Bone " + i));

            // skeleton bones
            for (int i = 0; i < monitor.BodyColliders.Count; i++)
            {
                sb.Append(SingleTitleToString("Bone " + i + " Num Collisions"));
                sb.Append(SingleTitleToString("Bone " + i + " Colliders"));
            }

            dataTitles = sb.ToString();
        }

        /// <summary>
        /// Exports data to string in order to write in the .csv file. This method is called automatically by <see langword="this.Write()"/> method.
        /// </summary>
        /// <returns>A string of comma-separated values</returns>
        protected override string WriteData()
        {
            StringBuilder sb = new StringBuilder();

            // time
            sb.Append(FloatToString(recordTime));

            // skeleton bones
            for (int i = 0; i < monitor.bodies.Count; i++)
                sb.Append(TransformToString(monitor.bodies[i].transform));

            // skeleton bone colliders count and identities
            for (int i = 0; i < monitor.BodyColliders.Count; i++)
            {
                // Names are joined with "/" into one cell, so a bone always takes exactly two
                // columns however many colliders it has.
                sb.Append(IntToString(monitor.BodyColliders[i].colliders.Count));
                for (int j = 0; j < monitor.BodyColliders[i].colliders.Count; j++)
                {
                    XdeBody col = monitor.BodyColliders[i].colliders[j];
                    sb.Append((col ? col.name : " ") + "/");
                }
                sb.Append(dataDelim);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads data from string and set the respective engine features. This method is called automatically by <see langword="this.Read()"/> method.
        /// </summary>
        /// <param name="data">Thhe data array to be read from.</param>
        protected override void ReadData(string[] data)
        {
            // Index 0 holds the time column, which is skipped.
            int index = 1;
            // skeleton bones
            if (replaySkeletonPosture)
            {
                for (int i = 0; i < monitor.bodies.Count; i++)
                    index = StringToTransform(data, index, monitor.bodies[i].transform);
            }
            else
                index += 7 * monitor.bodies.Count;

            // skeleton bone colliders
            for (int i = 0; i < monitor.BodyColliders.Count; i++)
            {
                int size = 0;
                index = StringToInt(data, index, ref size);
                // The names cell is read to advance the index; only the count is used.
                string col = data[index++];
                monitor.BodyColliders[i].colliders.Clear();
                // On replay only whether a contact exists is kept: a single null entry stands for
                // any positive count.
                if (size > 0)
                    monitor.BodyColliders[i].colliders.Add(null);
            }
        }
    }
}
