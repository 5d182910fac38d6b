/*
 * Positions an arrow tip along a normalized direction and stretches a line toward it. Setting
 * Direction normalizes the vector and immediately places the tip child at direction × intensity ×
 * length in local space. The tip is then flattened according to the parent NavigationController's
 * active strategy name, turned to face the sphere, and used as the end of the line. Start sorts
 * the child renderers into head renderers, under the target, and body renderers, which are all the
 * rest.
 */
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.Navigation
{

internal class NormalizedArrow : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Normalized size for the arrow")]
    [Range(0, 1)]
    float m_intensity;

    [SerializeField]
    [Tooltip("Maximum length for the arrow (intensity = 1)")]
    float m_length;

    [Header("Configuration")]
    [SerializeField]
    Transform m_sphere;

    [SerializeField]
    Transform m_target;

    [SerializeField]
    LineRenderer m_line;

    [SerializeField]
    float m_lineOffset;

    /// <summary>
    /// Kept normalized. Unity normalizes a near-zero vector to zero, which puts the tip at the
    /// local origin.
    /// </summary>
    Vector3 m_direction;

    Renderer[] m_body;
    Renderer[] m_head;

    public bool Display
    {
        get => gameObject.activeSelf;

        set => gameObject.SetActive(value);
    }

    public Vector3 Direction
    {
        get => m_direction;

        set
        {
            m_direction = value.normalized;
            UpdateDirection();
        }
    }

    void Start()
    {
        m_body = gameObject.GetComponentsInChildren<Renderer>();
        m_head = m_target.GetComponentsInChildren<Renderer>();
        // GetComponentsInChildren on the arrow also returns the renderers under the target, so
        // Except removes them to leave only the body.
        m_body = m_body.Except(m_head).ToArray();
    }

    void UpdateDirection()
    {
        // Set intensity
        m_target.localPosition = m_direction * m_intensity * m_length;

        // Looks the controller up on every update and throws if no parent has one. Under "Walk",
        // the tip's y is pinned to the sphere's y, so the tip moves only in the horizontal plane.
        if (GetComponentInParent<NavigationController>().ActiveNavigationStrategy.Equals("Walk"))
        {
            // Stick to ground
            var targetRound = m_target.localPosition;
            // Example: direction (0.6, 0.8, 0) with intensity 0.5 and length 2 gives (0.6, 0.8,
            // 0); under Walk, 0.8 is replaced by the sphere's y.
            targetRound.y = m_sphere.localPosition.y;

            m_target.localPosition = targetRound;
        }
        else if (GetComponentInParent<NavigationController>().ActiveNavigationStrategy.Equals("Elevator"))
        {
            var targetRound = m_target.localPosition;
            targetRound.x = m_sphere.localPosition.x;
            // Under "Elevator", x and y both come from the sphere, so only the z offset of the tip
            // remains free.
            targetRound.y = m_sphere.localPosition.y;

            m_target.localPosition = targetRound;
        }

        // Update arrow angle
        m_target.LookAt(m_sphere.position);

        // Update line position
        var globalForward = transform.InverseTransformDirection(m_target.forward);
        // The tip's forward is converted into this object's local space so it can be added to the
        // local tip position; the line's point 1 is pushed m_lineOffset along it.
        m_line.SetPosition(1, m_target.localPosition + globalForward * m_lineOffset);
    }
}

}
