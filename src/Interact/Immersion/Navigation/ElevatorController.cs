using UnityEngine;

namespace Interact.Immersion.Navigation
{
    public class ElevatorController : MoveController
    {
        /// <summary>
        /// Elevator to lift/descend with vertical axis
        /// </summary>
        /// <param name="p_direction">Move direction (vertical)</param>
        /// <param name="p_rate">Scale move</param>
        private void Elevator(Vector3 p_direction, float p_rate)
        {
            // Horizontal components are discarded, so only the controller's vertical tilt moves
            // the user; a level controller gives no motion.
            p_direction.x = 0;
            p_direction.z = 0;
            m_user.transform.Translate(p_direction * p_rate * Time.deltaTime, Space.World);
        }

        protected override void Move(Vector3 p_direction, float p_rate)
        {
            Elevator(p_direction, p_rate);
        }
    }
}
