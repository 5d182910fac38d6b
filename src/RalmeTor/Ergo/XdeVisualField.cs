using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Computes, while playing, the objects inside the visual field of this transform (the eyes
    /// of a manikin): the renderers whose bounds centre lies within maxDistance and within half of
    /// fieldOfView degrees of the forward axis. Driven by the Start/Stop buttons of its inspector.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Visual Field")]
    public class XdeVisualField : MonoBehaviour
    {
        [Tooltip("Aperture of the visual field cone, in degrees")]
        public float fieldOfView = 120f;
        [Tooltip("Farthest distance seen, in meters")]
        public float maxDistance = 10f;

        /// <summary>
        /// Objects seen at the last computed frame.
        /// </summary>
        public List<GameObject> visibleObjects = new List<GameObject>();

        bool isComputing = false;

        public bool IsComputing => isComputing;

        public void StartComputing()
        {
            isComputing = true;
        }

        public void StopComputing()
        {
            isComputing = false;
        }

        void Update()
        {
            if (isComputing)
                ComputeVisibleObjects();
        }

        void ComputeVisibleObjects()
        {
            visibleObjects.Clear();
            Vector3 eye = transform.position;
            Vector3 forward = transform.forward;
            foreach (Renderer r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            {
                if (r.transform.IsChildOf(transform))
                    continue;
                Vector3 toObject = r.bounds.center - eye;
                if (toObject.magnitude <= maxDistance && Vector3.Angle(forward, toObject) <= fieldOfView * 0.5f)
                    visibleObjects.Add(r.gameObject);
            }
        }
    }
}
