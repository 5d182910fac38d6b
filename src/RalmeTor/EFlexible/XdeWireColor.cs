/*
 * Each frame tints the renderer's material from colorRamp at force divided by safe working load:
 * 500 N on a 1000 N load evaluates the gradient at 0.5.
 */
using UnityEngine;

namespace RalmeTor.EFlexible
{
    [RequireComponent(typeof(XdeWireInteraction))]
    [DisallowMultipleComponent]
    public class XdeWireColor : MonoBehaviour
    {
        public Gradient colorRamp;

        private XdeWireInteraction wire;

        void Start()
        {
            wire = GetComponent<XdeWireInteraction>();
        }

        void Update()
        {
            double lambda = wire.force / wire.safeWorkingLoad;
            var v = (float)lambda;
            GetComponent<Renderer>().material.color = colorRamp.Evaluate(v);
        }
    }
}
