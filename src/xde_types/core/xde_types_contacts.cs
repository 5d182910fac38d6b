namespace xde_types.core
{
    /// <summary>
    /// The contact points between two bodies, as a contacts monitor reports them.
    /// </summary>
    public class contact_bodypair
    {
        /// <summary>Id of the second body of the pair.</summary>
        public long body_j;
        public XSMList<contact_point> points = new XSMList<contact_point>();
    }

    /// <summary>
    /// One contact point: the gap between the bodies there, the point on the second body and the normal there.
    /// </summary>
    public class contact_point
    {
        public double gap;
        public xde.unity.math.Vector3d a_j;
        public xde.unity.math.Vector3d n_j;
    }
}
