// Stands in for the physics server's robot trajectory recorder (robots/TrajectoryRecorder): the joint positions of the robots it is linked to, sampled at its period while it records, written to its file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    public partial class Scene
    {
        /// <summary>Each recorder's samples (time since its first sample, the positions of its joints) and the simulated time of its next sample.</summary>
        private readonly Dictionary<long, List<(double time, double[] positions)>> m_trajectories = new Dictionary<long, List<(double, double[])>>();
        private readonly Dictionary<long, (double origin, double next)> m_trajectory_times = new Dictionary<long, (double, double)>();

        /// <summary>
        /// A trajectory recorder's operations: start_recording, stop_recording (its file written when it saves at stop),
        /// reset_recording (its samples dropped), save_recording(file) (its file when none is given; 0 written, -1 not),
        /// enable_save_at_stop(b). set_filename and is_recording keep and give back its filename and recording as setX/isX do.
        /// </summary>
        private byte[] Trajectory(Component c, string op, Args a)
        {
            switch (op)
            {
                case "start_recording":
                    c.values["recording"] = Bool(true);
                    m_trajectory_times.Remove(c.id); // the next step's is its next sample
                    return Int(0);
                case "stop_recording":
                    return Int(StopTrajectory(c));
                case "reset_recording":
                    m_trajectories.Remove(c.id);
                    m_trajectory_times.Remove(c.id);
                    c.values["duration"] = Wire.Item((ref MessagePackWriter w) => w.Write(0.0));
                    return Int(0);
                case "save_recording":
                    return Int(SaveTrajectory(c, a.String(0)));
                case "enable_save_at_stop":
                    c.values["save_at_stop"] = a.Raw(0);
                    return Int(0);
                default:
                    return null;
            }
        }

        /// <summary>The hinge and prismatic joints of the robots a recorder is linked to: those on each robot's object and below it.</summary>
        private List<Component> RobotJoints(Component recorder)
        {
            var joints = new List<Component>();
            foreach (Component robot in ReferencedList(recorder, "robots").Where(robot => robot.fullname != null))
                joints.AddRange(m_components.Values.Where(j => JointPosition(j) is double && j.fullname != null
                        && (j.fullname == robot.fullname || j.fullname.StartsWith(robot.fullname + ".", StringComparison.Ordinal))).OrderBy(j => j.id));
            return joints;
        }

        /// <summary>
        /// In a step: a recorder starts recording at the first step when it records at startup; each recording one
        /// takes its joints' positions at each of its periods passed (every step without a period) and tells how long it recorded.
        /// </summary>
        private void Trajectories()
        {
            foreach (Component c in m_components.Values.Where(c => c.type == "robots/TrajectoryRecorder"))
            {
                if (!c.values.ContainsKey("duration")) // a recorder of the scene just received: none of an earlier one's samples
                {
                    m_trajectories.Remove(c.id);
                    m_trajectory_times.Remove(c.id);
                    c.values["duration"] = Wire.Item((ref MessagePackWriter w) => w.Write(0.0));
                    c.values["recording"] = Bool(Flag(c, "record_at_startup"));
                }
                if (!Flag(c, "recording"))
                    continue;
                if (!m_trajectories.TryGetValue(c.id, out var samples))
                    m_trajectories[c.id] = samples = new List<(double, double[])>();
                double period = Number(c, "period");
                var (origin, next) = m_trajectory_times.TryGetValue(c.id, out var times) ? times // a recording resumed goes on a period later
                    : (samples.Count == 0 ? m_physical_time : m_physical_time - samples[^1].time - (period > 0 ? period : m_period_ms / 1000), m_physical_time);
                double[] positions = RobotJoints(c).Select(j => JointPosition(j).Value).ToArray();
                for (; next <= m_physical_time + 1e-9; next += period)
                {
                    samples.Add((next - origin, positions));
                    if (period <= 0)
                    {
                        next = m_physical_time + 1e-6;
                        break;
                    }
                }
                m_trajectory_times[c.id] = (origin, next);
                double duration = samples.Count == 0 ? 0 : samples[^1].time;
                c.values["duration"] = Wire.Item((ref MessagePackWriter w) => w.Write(duration));
            }
        }

        /// <summary>A recorder stops recording (asked, or as the simulation stops), and writes its file if it saves at stop.</summary>
        private int StopTrajectory(Component c)
        {
            c.values["recording"] = Bool(false);
            return Flag(c, "save_at_stop") ? SaveTrajectory(c, "") : 0;
        }

        /// <summary>As the simulation stops: the recorders recording stop.</summary>
        private void StopTrajectories()
        {
            foreach (Component c in m_components.Values.Where(c => c.type == "robots/TrajectoryRecorder" && Flag(c, "recording")))
                StopTrajectory(c);
        }

        /// <summary>
        /// Writes a recorder's samples to file (its filename when empty) as text: a header naming its joints, then a
        /// line a sample, its time (s) and each joint's position (rad or m). 0 when written; else -1, the reason in the errors.
        /// </summary>
        private int SaveTrajectory(Component c, string file)
        {
            if (file.Length == 0)
                file = c.values.TryGetValue("filename", out byte[] raw) ? new MessagePackReader(raw).ReadString() ?? "" : "";
            var samples = m_trajectories.TryGetValue(c.id, out var s) ? s : new List<(double time, double[] positions)>();
            var lines = new List<string> { "# time " + string.Join(" ", RobotJoints(c).Select(j => j.fullname)) };
            lines.AddRange(samples.Select(x => string.Join(" ", new[] { x.time }.Concat(x.positions).Select(v => Math.Round(v, 6).ToString(CultureInfo.InvariantCulture)))));
            try
            {
                File.WriteAllLines(file, lines);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                m_errors.Add("save_recording: " + file + ": " + e.Message);
                return -1;
            }
            Console.WriteLine("trajectory of " + c.fullname + " written to " + file + ": " + samples.Count + " samples");
            return 0;
        }
    }
}
