namespace InteractEditor.SceneChecker
{
    /// <summary>
    /// Represent the different categories of scene component issues
    /// </summary>
    public enum SceneIssueLevel
    {
        /// <summary>
        /// Members have the default values 0 to 3 in the order listed, so inserting a new member
        /// shifts the values of the ones after it.
        /// </summary>
        Deprecation,
        Error,
        Warning,
        Info
    }
}
