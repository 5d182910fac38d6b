/*
 * When activated, runs the base activation, passes the desired position and velocity to the
 * controller's Write if one is set, then completes immediately.
 */
using UnityEngine;
using Zenject;

using Xde;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    public class XdeAsbJointControllerStep : XdeAsbStep
    {
        public XdeUnitJointPDController controller;
        public double desiredPosition;
        public double desiredVelocity;


        public override void Activate(bool delayed = false)
        {
            base.Activate(delayed);

            if (controller != null)
                controller.Write(desiredPosition, desiredVelocity);
            // Runs whether or not a controller is assigned.
            Complete();
        }
    }

}
