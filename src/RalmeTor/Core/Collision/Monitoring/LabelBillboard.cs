using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// A text label (a TextMesh on the object or below it) that keeps facing the main camera.
    /// </summary>
    [AddComponentMenu("XDE/Collision/Label Billboard")]
    public class LabelBillboard : MonoBehaviour
    {
        [SerializeField] private string m_text = "";

        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value;
                TextMesh mesh = GetComponentInChildren<TextMesh>();
                if (mesh != null)
                    mesh.text = value;
            }
        }

        private void LateUpdate()
        {
            Camera cam = Camera.main;
            if (cam != null)
                transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position, cam.transform.up);
        }
    }
}
