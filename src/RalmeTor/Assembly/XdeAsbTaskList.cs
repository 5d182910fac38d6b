using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// This <see cref="XdeAsbVisualGuide"/> keeps the list of the scenario's tasks: every step of a
    /// displayed type that is not hidden from the task list, with whether it is done, in progress or
    /// still to do.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Task List")]
    public class XdeAsbTaskList : XdeAsbVisualGuide
    {
        public enum TaskState { ToDo, InProgress, Done }

        public struct Task
        {
            public XdeAsbStep step;
            public TaskState state;
            /// <summary>
            /// Example: a completed step named Screw prints as "[x] Screw".
            /// </summary>
            public override string ToString() { return (state == TaskState.Done ? "[x] " : state == TaskState.InProgress ? "[>] " : "[ ] ") + step.name; }
        }

        /// <summary>
        /// Full names of the step types listed.
        /// </summary>
        [HideInInspector] public List<string> displayedTypes;
        [HideInInspector] public bool foldoutDisplayedTypes = false;

        private readonly List<Task> tasks = new List<Task>();

        /// <summary>
        /// Each read clears and refills the same list, so a list obtained earlier changes on the
        /// next read.
        /// </summary>
        public IReadOnlyList<Task> Tasks
        {
            get
            {
                Refresh();
                return tasks;
            }
        }

        public void SetDefaultDisplayedTypes()
        {
            displayedTypes = new List<string>
            {
                typeof(XdeAsbActionStep).FullName,
                typeof(XdeAsbLogicalOperator).FullName,
                typeof(XdeAsbPlacing).FullName,
                typeof(XdeAsbStep).FullName,
                typeof(XdeAsbRobotMove).FullName,
                typeof(XdeAsbRobotStep).FullName,
                typeof(XdeAsbRobotGripperMove).FullName,
                typeof(XdeAsbTempo).FullName,
                typeof(XdeAsbEndlessPlacing).FullName,
            };
        }

        private void Awake()
        {
            // Only a null list gets the defaults; an empty list shows nothing.
            if (displayedTypes == null)
                SetDefaultDisplayedTypes();
        }

        private void Refresh()
        {
            tasks.Clear();
            XdeAsbScenario scenario = GetComponent<XdeAsbScenario>();
            if (scenario == null || displayedTypes == null)
                return;
            foreach (XdeAsbStep step in scenario.steps)
            {
                // Matching uses the exact type name, so a subclass of a listed type is skipped
                // unless its own name is listed too.
                if (step == null || step.hideInTaskList || !displayedTypes.Contains(step.GetType().FullName))
                    continue;
                TaskState state = step.IsCompleted ? TaskState.Done : step.IsActive ? TaskState.InProgress : TaskState.ToDo;
                tasks.Add(new Task { step = step, state = state });
            }
        }
    }
}
