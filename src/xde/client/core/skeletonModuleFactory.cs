/*
 * Creates skeleton-related client components from their type strings. Before this class is first
 * used, its static constructor registers the skeleton_tracker_state serializer with Registry.
 */
using xsm.serialization.msgpack;
using xdeint = xde_types;

using xde.unity.math;
using xdevec3 = xde.unity.math.Vector3d;
using xdequat = xde.unity.math.Quaterniond;
using xdedisplacement = xde.unity.math.Displacementd;
using TransformEventArgs = xde.client.core.TransformEventArgs;

namespace xde.client.core
{
    public class skeletonModuleFactory : IModuleFactory
    {
        static skeletonModuleFactory()
        {
            Registry.Register<xdeint.core.skeleton_tracker_state>(new xdeint.core.xde_skeleton_tracker_state());
        }
        /// <summary>
        /// Exact, case-sensitive string matches, each returning a new instance; any other type
        /// string yields null.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if(type == "core/Skeleton") { return new Skeleton(client, id); }
            if(type == "core/Humanoid") { return new Humanoid(client, id); }
            if(type == "core/SkeletonDevice") { return new SkeletonDevice(client, id); }
            if(type == "core/TransformSkeletonDevice") { return new TransformSkeletonDevice(client, id); }
            if(type == "core/FusionSkeletonDevice") { return new FusionSkeletonDevice(client, id); }
            if(type == "core/SkeletonTracker") { return new SkeletonTracker(client, id); }

            return null;
        }
    }
}
