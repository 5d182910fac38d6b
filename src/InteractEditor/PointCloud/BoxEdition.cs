using UnityEngine;
using xde.unity;

namespace InteractEditor.PointCloud
{
    /// <summary>
    /// The edit box of one point cloud in PointCloudTools: an oriented box in world space (position, rotation, size)
    /// kept in the cloud's OctopclBoxCrop and OctopclBoxRemove, which crop, cut and vacuum the database.
    /// </summary>
    public class BoxEdition
    {
        private readonly OctopclTreeServer m_cloud;
        private readonly OctopclBoxCrop m_crop;
        private readonly OctopclBoxRemove m_remove;
        private readonly bool m_addedCrop;
        private readonly bool m_addedRemove;
        private Vector3 m_position;
        private Vector3 m_scale;
        private Quaternion m_rotation;

        /// <summary>The box starts around the whole cloud, aligned with it.</summary>
        public BoxEdition(OctopclTreeServer p_cloud)
        {
            m_cloud = p_cloud;
            m_crop = p_cloud.GetComponent<OctopclBoxCrop>();
            if (m_crop == null)
            {
                m_crop = p_cloud.gameObject.AddComponent<OctopclBoxCrop>();
                m_addedCrop = true;
            }
            m_remove = p_cloud.GetComponent<OctopclBoxRemove>();
            if (m_remove == null)
            {
                m_remove = p_cloud.gameObject.AddComponent<OctopclBoxRemove>();
                m_addedRemove = true;
            }
            Transform t = p_cloud.transform;
            m_rotation = t.rotation;
            m_position = t.TransformPoint((p_cloud.pc_origin + p_cloud.pc_top) / 2f);
            m_scale = Vector3.Scale(p_cloud.pc_extend, t.lossyScale);
            if (m_scale == Vector3.zero)
                m_scale = Vector3.one;
        }

        public Vector3 Position { get => m_position; set { m_position = value; UpdateBox(); } }
        public Vector3 Scale { get => m_scale; set { m_scale = value; UpdateBox(); } }
        public Quaternion Rotation { get => m_rotation; set { m_rotation = value; UpdateBox(); } }

        public Vector3 Up => m_rotation * Vector3.up;

        public Plane RightPlane => Face(Vector3.right, m_scale.x);
        public Plane LeftPlane => Face(Vector3.left, m_scale.x);
        public Plane UpPlane => Face(Vector3.up, m_scale.y);
        public Plane DownPlane => Face(Vector3.down, m_scale.y);
        public Plane ForwardPlane => Face(Vector3.forward, m_scale.z);
        public Plane BackwardPlane => Face(Vector3.back, m_scale.z);

        private Plane Face(Vector3 p_localNormal, float p_size)
        {
            Vector3 normal = m_rotation * p_localNormal;
            return new Plane(normal, m_position + normal * p_size / 2f);
        }

        /// <summary>Copies the box into the cloud's crop and remove components.</summary>
        public void UpdateBox()
        {
            m_crop.center = m_remove.center = m_position;
            m_crop.size = m_remove.size = m_scale;
            m_crop.rotation = m_remove.rotation = m_rotation;
        }

        /// <summary>Removes the box components this edition added to the cloud.</summary>
        public void Clear()
        {
            if (m_addedCrop && m_crop != null)
                Object.DestroyImmediate(m_crop);
            if (m_addedRemove && m_remove != null)
                Object.DestroyImmediate(m_remove);
        }

        /// <summary>Where the ray enters the box, with the normal of the face it enters through.</summary>
        public bool Raycast(Ray p_ray, out Vector3 p_position, out Vector3 p_normal)
        {
            p_position = Vector3.zero;
            p_normal = Vector3.zero;
            Quaternion inverse = Quaternion.Inverse(m_rotation);
            Vector3 origin = inverse * (p_ray.origin - m_position);
            Vector3 direction = inverse * p_ray.direction;
            Vector3 half = m_scale / 2f;
            float tNear = float.MinValue, tFar = float.MaxValue;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(direction[i]) < 1e-8f)
                {
                    if (Mathf.Abs(origin[i]) > half[i])
                        return false;
                    continue;
                }
                float t1 = (-half[i] - origin[i]) / direction[i];
                float t2 = (half[i] - origin[i]) / direction[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tNear) { tNear = t1; axis = i; }
                tFar = Mathf.Min(tFar, t2);
                if (tNear > tFar)
                    return false;
            }
            if (tNear < 0 || axis < 0)
                return false;
            Vector3 local = Vector3.zero;
            local[axis] = -Mathf.Sign(direction[axis]);
            p_normal = m_rotation * local;
            p_position = p_ray.origin + p_ray.direction * tNear;
            return true;
        }

        /// <summary>Writes the points inside the box to a new database at p_path, shown as a new scene object.</summary>
        public bool Crop(string p_path)
        {
            UpdateBox();
            return m_crop.Export(p_path);
        }

        /// <summary>Cuts the points inside the box out of the cloud.</summary>
        public void Remove()
        {
            UpdateBox();
            m_remove.Remove();
        }

        /// <summary>Rewrites the cloud's database without the cut points.</summary>
        public void Vacuum()
        {
            m_remove.Vacuum();
        }
    }
}
