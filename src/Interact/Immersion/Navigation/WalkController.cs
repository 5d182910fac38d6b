/*
 * Walks the user horizontally along the given direction at p_rate per second and, if enabled,
 * eases the user's height to the ground found below the head. Each Move translates in world space
 * scaled by Time.deltaTime. It first raycasts down from m_head against m_groundLayerMask, and if
 * the hit height differs from the user's, a 0.15 s interpolation starts and runs across frames via
 * Task.Yield.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Interact.Immersion.Navigation
{
    public class WalkController : MoveController
    {
        [SerializeField] private bool m_followGroundLevel = true;
        [SerializeField] private LayerMask m_groundLayerMask;

        protected override void Move(Vector3 p_direction, float p_rate)
        {
            Walk(p_direction, p_rate);
        }

        private void Walk(Vector3 p_direction, float p_rate)
        {
            if (m_followGroundLevel)
            {
                CheckGroundLevel();
            }
            
            // The vertical input is dropped, so only the ground follow changes the user's height.
            p_direction.y = 0;
            m_user.transform.Translate(p_direction * p_rate * Time.deltaTime, Space.World);
        }
        
        /// <summary>
        /// Walk does not wait for this, so the horizontal move happens in the same call and each
        /// Move can start another transition.
        /// </summary>
        private async void CheckGroundLevel()
        {
            if (Physics.Raycast(m_head.position, Vector3.down, out var l_hitInfo, Mathf.Infinity, m_groundLayerMask, QueryTriggerInteraction.Ignore)
                && m_user.position.y != l_hitInfo.point.y)
            {
                await FollowGroundLevel(l_hitInfo.point.y);
            }
        }

        private async Task FollowGroundLevel(float p_groundLevelHeight)
        {
            float l_transitionDuration = 0.15f;
            float l_elapsedTime = 0f;
            float l_startingUserHeight = m_user.position.y;
            float l_groundLevelHeight = p_groundLevelHeight;
            
            while (l_elapsedTime < l_transitionDuration)
            {
                // The height eases linearly from the starting height; for example, at 0.075 s of
                // 0.15 it is halfway. The current x and z are re-read each step, so walking during
                // the transition is kept.
                float newY = Mathf.Lerp(l_startingUserHeight, l_groundLevelHeight, l_elapsedTime / l_transitionDuration);
                m_user.position = new Vector3(m_user.position.x, newY, m_user.position.z);
                
                l_elapsedTime += Time.deltaTime;
                await Task.Yield();
            }
            
            // The loop stops before the fraction reaches 1, so the final height is set exactly
            // here.
            m_user.position = new Vector3(m_user.position.x, l_groundLevelHeight, m_user.position.z);
        }
    }
}
