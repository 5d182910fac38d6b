using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Interact.RuntimeTools
{
    [RequireComponent(typeof(Image))]
    public class CameraFlash : MonoBehaviour
    {
        private Image m_image;

        // Start is called before the first frame update
        private void Start()
        {
            m_image = GetComponent<Image>();
        }

        // Start the coroutine
        public void Flash()
        {
            // Calling Flash again while a flash is running starts a parallel routine; both write
            // the image colour.
            StartCoroutine(FlashRoutine());
        }

        // Flash routine
        private IEnumerator FlashRoutine()
        {
            // Set our opacity to full
            Color l_c = new(1.0f, 1.0f, 1.0f, 1.0f);
            m_image.color = l_c;

            // Bring it down to zero
            while (l_c.a > 0.0f) {
                // Decrement it
                l_c.a -= Time.deltaTime;
                m_image.color = l_c;

                // Pass to the next frame
                yield return null;
            }

            // Make sure that our alpha is zero
            l_c.a = 0.0f;
            m_image.color = l_c;
        }
    }
}
