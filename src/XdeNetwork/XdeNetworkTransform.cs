using UnityEngine;

namespace XdeNetwork
{
    /// <summary>
    /// Keeps the local position and rotation of an object the same on every client: the client
    /// owning the identity publishes them, the others follow.
    /// </summary>
    [RequireComponent(typeof(XdeIdentity))]
    [AddComponentMenu("XDE/Network/Xde Network Transform")]
    public class XdeNetworkTransform : MonoBehaviour
    {
        [XdeSyncVar, HideInInspector] public float px, py, pz;
        [XdeSyncVar, HideInInspector] public float rx, ry, rz, rw = 1f;

        private XdeIdentity m_identity;

        private void Awake()
        {
            m_identity = GetComponent<XdeIdentity>();
            Store();
        }

        private void Store()
        {
            Vector3 p = transform.localPosition;
            Quaternion r = transform.localRotation;
            px = p.x; py = p.y; pz = p.z;
            rx = r.x; ry = r.y; rz = r.z; rw = r.w;
        }

        // Before the identity's LateUpdate, which publishes the changed fields.
        private void Update()
        {
            if (m_identity != null && m_identity.HasPermission())
                Store();
            else
            {
                transform.localPosition = new Vector3(px, py, pz);
                transform.localRotation = new Quaternion(rx, ry, rz, rw);
            }
        }
    }
}
