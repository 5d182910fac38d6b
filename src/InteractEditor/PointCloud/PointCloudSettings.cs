namespace InteractEditor.PointCloud
{
    /// <summary>
    /// Kind of object an import makes. The loader builds one kind, a scene object streaming the cloud from its
    /// database.
    /// </summary>
    public enum PclType
    {
        GameObject,
    }

    /// <summary>
    /// What PointCloudLoader imports: the source file, the kind of object made and the streaming budgets given to
    /// the OctopclTreeServer.
    /// </summary>
    public class PointCloudSettings
    {
        public string m_filePath = "";
        public PclType m_type = PclType.GameObject;
        /// <summary>Points kept on screen by the streaming.</summary>
        public int m_pointBudget = 5000000;
        /// <summary>Memory the streaming may use, in MB.</summary>
        public int m_pointBudgetMem = 1024;
    }
}
