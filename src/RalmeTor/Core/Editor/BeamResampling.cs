/*
 * Resamples a circular beam to a new node count while keeping its shape, start state and attach
 * points consistent. Resample first builds a cumulative arc-length table for the old nodes. For
 * non-oriented beams that table comes from the reference positions; otherwise the nodes are spread
 * evenly over BeamLength. ResampleDisplacements and ResampleVelocities walk evenly spaced stations
 * along that table and interpolate between the two old nodes that bracket each station, copying
 * both end nodes as they are. Positions follow a cubic curve from Interpolate, while rotations and
 * velocities are blended linearly. Index-based attach points are then rescaled and the rendering
 * is refreshed.
 */
using UnityEngine;
using XdeNetwork;

using xde.unity.math;
using xde_types.core;

namespace RalmeTor.Core.Editor {
static public class BeamResampling
{
	/// <summary>
	/// Does nothing when the count is unchanged or below 2, so a beam always keeps at least its two
	/// end nodes.
	/// </summary>
	static public void Resample(XdeCircularBeam beam, int newNB, float tangentFactor) {
		if(beam.NbNodes == newNB) {
			return;
		}

		if(newNB < 2) {
			return;
		}

        // The old count is read once, before the beam is changed, so the distance table and the
        // index rescaling both use the size from before resampling.
        int oldNbNodes = beam.NbNodes;
        double[] distances = new double[oldNbNodes];

        // Distances are cumulative: reference positions (0,0,0), (1,0,0), (1,2,0) give 0, 1, 3.
        distances[0] = 0f;
        if (beam.configurationType == beam_configuration.NonOriented)
        {
            Displacement[] refConfig = beam.referenceConfiguration;
            for (int i = 1; i < oldNbNodes; ++i)
            {
                double d = (refConfig[i - 1].position - refConfig[i].position).magnitude;
                distances[i] = distances[i - 1] + d; 
            }

            beam.referenceConfiguration = ResampleDisplacements(beam.referenceConfiguration, distances, newNB, tangentFactor);
        }
        else
        {
            beam.straightBeamNbNodes = newNB;
            double length = beam.BeamLength;
            for (int i = 1; i < oldNbNodes; ++i)
            {
                // Oriented beams use even spacing instead: 5 old nodes over a length of 2 give 0,
                // 0.5, 1, 1.5, 2.
                distances[i] = ((double)i / (double)(oldNbNodes - 1)) * length;
            }
        }

        // The same distance table is reused here, so the start configuration and start velocities
        // are expected to have no more entries than the old node count.
        if (beam.customStartConfiguration)
        {
            beam.startConfiguration = ResampleDisplacements(beam.startConfiguration, distances, newNB, tangentFactor);
        }

        if (beam.startVelocities != null)
        {
            beam.startVelocities = ResampleVelocities(beam.startVelocities, distances, newNB);
        }

        foreach (var attach in beam.attachPoints)
        {
            if (attach != null)
            {
                if (attach.mode == beam_attach_mode.BEAM_ATTACH_BY_INDEX)
                {
                    if (attach.nodeId != 0)
                    {
                        // Node ids are rescaled proportionally; node 0 stays fixed, e.g. the last
                        // node of 10 (9) becomes the last of 20 (19).
                        var realIndex = ((float)attach.nodeId / (float)(oldNbNodes - 1)) * (newNB - 1);
                        // RoundToInt picks the nearest new node, e.g. node 3 of 10 mapped to 5
                        // nodes gives 3/9*4 = 1.33, which becomes 1.
                        attach.nodeId = Mathf.RoundToInt(realIndex);
                    }
                }
            }
        }

        beam.UpdateRendering(true);
	}

    /// <summary>
    /// Stations are placed every total/(newNB-1) along the old curve, so the last one lands on the
    /// end node. For total 3 and newNB 4, the step is 1 and the interior stations are at 1 and 2.
    /// </summary>
    static private Displacement[] ResampleDisplacements(Displacement[] sample, double[] distances, int newNB, float tangentFactor)
    {
        // new array
        Displacement[] res = new Displacement[newNB];
        int oldNbNodes = sample.Length;

        double step = distances[oldNbNodes - 1] / ((double)(newNB-1));

        res[0] = sample[0];
        res[newNB - 1] = sample[oldNbNodes - 1];
        int j = 0;

        // distance on the interpolation curve
        double d = 0;

        // distance on the source curve
        double source_d_prev = 0;
        double source_d = 0;

        // Only interior entries are computed here, because the first and last entries were already
        // copied from the source.
        for (int i = 1; i < newNB-1; ++i)
        {
            d += step;

            // compute target interpolation curve position
            while(d > source_d && j < oldNbNodes-1) 
            {
                // j moves forward until distances[j] reaches d, so old nodes j-1 and j bracket the
                // station. For distances 0, 1, 3 and d=2, j ends at 2 and u=(2-1)/(3-1)=0.5.
                j += 1;
                source_d_prev = source_d;
                source_d = distances[j];
            }

            // normalize d relative to distance on the source curve
            var u = (d - source_d_prev) / (source_d - source_d_prev);

            // interpolate displacement
            Displacement d1 = sample[j-1];
            Displacement d2 = sample[j];
            var d12 = new Displacement();

            // linear interpolate for rotation
            d12.rotation = Quaternion.Lerp(d1.rotation, d2.rotation, (float)u);

            // linear interpolate a cubic poly for position
            Vector3 A = d1.position;
            Vector3 B = d2.position;

            // Tangent length grows with the segment length and tangentFactor, and points along
            // each node's rotated Vector3.left axis. The tangent at A is negated so both tangents
            // bend the curve consistently.
            float mag = (A-B).magnitude;
            Vector3 ref1 = Vector3.left;
            Vector3 Ta = (-1) * mag * tangentFactor * (d1.rotation * ref1);
            Vector3 Tb = (+1) * mag * tangentFactor * (d2.rotation * ref1);

            d12.position = Interpolate(A, B, Ta, Tb, (float)u);

            res[i] = d12;
        }

        return res;
    }

    /// <summary>
    /// A Catmull-Rom segment with control points A-Ta, A, B, B-Tb. It returns A at u=0 and B at
    /// u=1, so resampled points pass exactly through the old nodes at the ends.
    /// </summary>
    internal static Vector3 Interpolate(Vector3 A, Vector3 B, Vector3 Ta, Vector3 Tb, float u)
    {
        Vector3 MinusTa = -Ta + A;
        Vector3 OposA = A;
        Vector3 OposB = B;
        Vector3 MinusTb = -Tb + B;
        return 0.5f * ((-MinusTa + 3f * OposA - 3f * OposB + MinusTb) * (u * u * u)
                        + (2f * MinusTa - 5f * OposA + 4f * OposB - MinusTb) * (u * u)
                        + (-MinusTa + OposB) * u
                        + 2f * OposA);
    }

    /// <summary>
    /// Returns the input unchanged when it is null or has fewer than 2 entries. Otherwise it
    /// brackets stations the same way ResampleDisplacements does, but with a step of total/newNB.
    /// </summary>
    static private Twist[] ResampleVelocities(Twist[] sample, double[] distances, int newNB)
    {
        if(sample == null || sample.Length < 2) {
            return sample;
        }

        // new array
        Twist[] res = new Twist[newNB];
        int oldNbNodes = sample.Length;

        double step = distances[oldNbNodes - 1] / ((double)newNB);

        res[0] = sample[0];
        res[newNB - 1] = sample[oldNbNodes - 1];
        int j = 0;

        // distance on the interpolation curve
        double d = 0;

        // distance on the source curve
        double source_d_prev = 0;
        double source_d = 0;

        for (int i = 1; i < newNB - 1; ++i)
        {
            d += step;

            // compute target interpolation curve position
            while (d > source_d && j < oldNbNodes - 1)
            {
                j += 1;
                source_d_prev = source_d;
                source_d = distances[j];
            }

            // normalize d relative to distance on the source curve
            var u = (d - source_d_prev) / (source_d - source_d_prev);

            // interpolate displacement
            Twist d1 = sample[j - 1];
            Twist d2 = sample[j];
            var d12 = new Twist();

            // linear interpolate for rotation and position of twist
            d12.linearVelocity = Vector3.Lerp(d1.linearVelocity, d2.linearVelocity, (float)u);
            d12.angularVelocity = Vector3.Lerp(d1.angularVelocity, d2.angularVelocity, (float)u);

            res[i] = d12;
        }

        return res;
    }
}

}//namespace
