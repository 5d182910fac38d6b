/*
 * Abstract base that exposes a gripper's GripperController together with its opened and closed
 * gripper values.
 */
using UnityEngine;
using xde.client.core;

namespace RalmeTor.Core
{
    [AddComponentMenu("")]
    public abstract class XdeGripperController : XdeBehaviour
    {
        public abstract GripperController Component { get; }
        public abstract double OpenedGripperValue { get; set; }
        public abstract double ClosedGripperValue { get; set; }
    }
}
