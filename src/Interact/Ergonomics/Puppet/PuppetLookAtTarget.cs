/*
 * Runs on the look-at object. When a manipulator attaches to its rigid body, the puppet head
 * manipulator is attached and turned toward this object every frame, and a line with a scrolling
 * texture is drawn from the head to this object. On detach the head is released. If this object is
 * more than 1 unit away, it slides over 0.2 s to 1 unit from the head along the same direction,
 * and its weldable joint is then set to the new transform.
 */
using System.Collections;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;

namespace Interact.Ergonomics.Puppet
{
    internal class PuppetLookAtTarget : MonoBehaviour
    {
        [SerializeField] private XdePositionBasedManipulator m_puppetHeadManipulator;
        [SerializeField] private XdeRigidBody m_lookAtTarget;

        private LineRenderer m_lineRenderer;
        [SerializeField] private Material m_lineMaterial;

        private float m_textureOffset = 0f;

        readonly float m_lookAtDefaultDistance = 1f;
        private bool m_isAttached = false;

        /// <summary>
        /// m_isAttached is reset on every enable, so the head only tracks this object after a fresh
        /// attach event.
        /// </summary>
        private void OnEnable()
        {
            m_isAttached = false;
            // Create the line renderer if it is not already created
            if (m_lineRenderer == null)
            {
                // The LineRenderer is added once and kept across disable and enable.
                m_lineRenderer = this.gameObject.AddComponent<LineRenderer>();

                // Assign the material with the shader and texture
                m_lineRenderer.material = m_lineMaterial;

                // Set the width of the line
                m_lineRenderer.startWidth = 0.02f;
                m_lineRenderer.endWidth = 0.02f;

                // Set the number of points in the line
                m_lineRenderer.positionCount = 2; // Just two points: start and end

                m_lineRenderer.enabled = false;


                // Reading Renderer.material returns the renderer's own material instance; keeping
                // that instance in m_lineMaterial makes AnimateTexture scroll the line that is
                // actually drawn.
                m_lineMaterial = m_lineRenderer.material;
            }

            if (m_lookAtTarget != null)
            {
                m_lookAtTarget.AttachedEvent += AttachRBTarget;
                m_lookAtTarget.DetachedEvent += DetachRBTarget;
            }
        }
        private void OnDestroy()
        {
            m_lookAtTarget.AttachedEvent -= AttachRBTarget;
            m_lookAtTarget.DetachedEvent -= DetachRBTarget;
        }
        /// <summary>
        /// Attaching the head manipulator and setting m_isAttached hand the head's orientation over
        /// to Update; the up vector comes from this object's grandparent, so both the parent and
        /// grandparent must exist.
        /// </summary>
        private void AttachRBTarget(XdeManipulator p_xdeManipulator)
        {
            m_puppetHeadManipulator.Attach();
            m_isAttached = true;
            m_puppetHeadManipulator.transform.LookAt(this.transform.position, this.transform.parent.parent.up);
            m_lineRenderer.enabled = true;
        }
        private void DetachRBTarget(XdeManipulator p_xdeManipulator)
        {

            // The direction is taken before detaching. Only when this object is farther than 1
            // unit from the head is it pulled back to 1 unit along that line: 3 units away ends 1
            // unit away, while 0.8 units away stays put.
            Vector3 l_direction = (this.transform.position - m_puppetHeadManipulator.transform.position);
            Vector3 l_directionNormalized = l_direction.normalized;

            m_lineRenderer.enabled = false;
            m_puppetHeadManipulator.Detach();
            m_isAttached = false;
            if (l_direction.magnitude > m_lookAtDefaultDistance)
            {
                StartCoroutine(MoveSmoothly(m_puppetHeadManipulator.transform.position + l_directionNormalized * m_lookAtDefaultDistance, 0.2f));
            }
        }

        /// <summary>
        /// Moves linearly over p_time seconds; Vector3.Lerp clamps t values above 1. After the
        /// loop, the weldable joint on the look-at body is given this transform's final world
        /// displacement.
        /// </summary>
        private IEnumerator MoveSmoothly(Vector3 p_target, float p_time)
        {
            Vector3 start = transform.position;
            float elapsed = 0f;

            while (elapsed < p_time)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / p_time;
                transform.position = Vector3.Lerp(start, p_target, t); // Smooth interpolation
                yield return null; // Wait for the next frame
            }
            transform.position = p_target; // Ensure it lands exactly on target
            m_lookAtTarget.GetComponent<XdeWeldableJoint>().SetPosition(Displacement.FromTransformWorld(transform));
        }

        private void Update()
        {
            if (m_isAttached)
            {
                m_puppetHeadManipulator.transform.LookAt(this.transform.position, this.transform.parent.parent.up);
                UpdateLinePosition();
                AnimateTexture();
            }
        }

        private void UpdateLinePosition()
        {
            if (m_lineRenderer != null)
            {
                // The line starts 0.1 units along the head's up axis rather than at its centre.
                Vector3 start = m_puppetHeadManipulator.transform.position + m_puppetHeadManipulator.transform.up * 0.1f;
                m_lineRenderer.SetPosition(0, start);
                m_lineRenderer.SetPosition(1, this.transform.position);
            }
        }
        private void AnimateTexture()
        {
            if (m_lineMaterial != null)
            {
                // Offset the texture from left to right by modifying the mainTextureOffset
                m_textureOffset -= Time.deltaTime;

                // Apply the texture offset to simulate movement from left to right
                m_lineMaterial.mainTextureOffset = new Vector2(m_textureOffset, 0f);
            }
        }

    }
}
