/*
 * Turns the player in fixed angular steps each time a turn-left or turn-right input action is
 * performed. The player's transform rotates about a vertical axis through the head, so the
 * viewpoint turns in place instead of swinging around the rig origin. Handlers are attached in
 * OnEnable and detached in OnDisable, so turning works only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.Navigation
{

// Rotate the XR Origin according to angle (in degree)
public class RotationController: MonoBehaviour
{
    [Header("User")] 
    [SerializeField] 
    Transform m_head;

    [SerializeField] 
    PlayerInfo m_player;

    [Header("Settings")] 
    [SerializeField] 
    float m_rotationStep;

    [Header("Inputs")] 
    [SerializeField] 
    InputActionReference m_turnLeftInput;

    [SerializeField] 
    InputActionReference m_turnRightInput;

    void OnEnable()
    {
        m_turnRightInput.action.performed += RotateRight;
        m_turnLeftInput.action.performed += RotateLeft;
    }

    void OnDisable()
    {
        m_turnRightInput.action.performed -= RotateRight;
        m_turnLeftInput.action.performed -= RotateLeft;
    }

    void RotateRight(InputAction.CallbackContext p_callbackContext)
    {
        Rotate(m_rotationStep);
    }

    void RotateLeft(InputAction.CallbackContext p_callbackContext)
    {
        Rotate(-m_rotationStep);
    }

    void Rotate(float p_angleDeg)
    {
        // The pivot is the head position, not the player's origin, so the head keeps its world
        // position and only its facing changes.
        m_player.transform.RotateAround(m_head.position, Vector3.up, p_angleDeg);
    }
}

}
