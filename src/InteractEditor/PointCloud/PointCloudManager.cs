using UnityEngine;

namespace InteractEditor.PointCloud
{
    /// <summary>
    /// Marks a point-cloud object made by INTERACT's import and database menus (the callers only add it).
    /// </summary>
    [DisallowMultipleComponent]
    public class PointCloudManager : MonoBehaviour
    {
    }
}
