using UnityEngine;

namespace Interact.Immersion.Navigation
{
    public class FlyController : MoveController
    {
        /// <summary>
        /// Fly with the direction where you are looking
        /// </summary>
        /// <param name="p_direction">Move direction</param>
        /// <param name="p_rate">Scale move</param>
        private void Fly(Vector3 p_direction, float p_rate)
        {
            // Moves along the full 3D direction in world space, scaled per frame so speed does not
            // depend on frame rate.
            m_user.transform.Translate(p_direction * p_rate * Time.deltaTime, Space.World);
        }

        protected override void Move(Vector3 p_direction, float p_rate)
        {
            Fly(p_direction, p_rate);
        }
    }
}
