namespace InteractEditor
{
    /// <summary>
    /// Status flags for an object as it appears in the hierarchy
    /// </summary>
    internal struct HierarchyObjectStatus
    {
        /// <summary>
        /// Is object selected in the editor
        /// </summary>
        public bool IsSelected;

        /// <summary>
        /// Is this object hovered in the editor
        /// </summary>
        public bool IsHovered;

        /// <summary>
        /// Set when the pointer is over the object's dropdown control in its hierarchy row.
        /// </summary>
        public bool IsDropDownHovered;
    }
}
