using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Component;
using RalmeTor.Core.Proxy;
using Zenject;

namespace RalmeTor.Core.Collision
{
    [AddComponentMenu("XDE/Bodies/Xde Group Query Type")]
    public class XdeGroupQueryType: XdeBehaviour
    {
        /// <summary>
        /// Filled by Zenject, so it is null until injection. HasComponent guards against that.
        /// </summary>
        [Inject]
        private UCGroupQueryType m_component;

        /// <summary>
        /// This enum defines different flags used to configure intersection query.
        ///   Default value is INTERSECT_BOOL_MESH_QUERY.
        /// INTERSECT_BOOL_QUERY : Boolean query between composites.
        /// INTERSECT_BOOL_MESH_QUERY : Boolean query between triMeshes associated
        /// with composites.
        /// INTERSECT_EXACT_QUERY : All intersections between primitives are computed.
        /// INTERSECT_BOOL_OFFSET_QUERY : Boolean query between composites with dilated primitives.
        /// INTERSECT_BOOL_MESH_OFFSET_QUERY : Boolean query between triMeshes associated
        /// with composites with dilated primitives.
        /// INTERSECT_EXACT_OFFSET_QUERY : All intersections between dilated primitives
        /// are computed.
        /// INTERSECT_NO_QUERY : Empty type.
        /// </summary>
        [Tooltip(@"This enum defines different flags used to configure intersection query.
Default value is INTERSECT_BOOL_MESH_QUERY.
INTERSECT_BOOL_QUERY : Boolean query between composites.
INTERSECT_BOOL_MESH_QUERY : Boolean query between triMeshes associated with composites.
INTERSECT_EXACT_QUERY : All intersections between primitives are computed.
INTERSECT_BOOL_OFFSET_QUERY : Boolean query between composites with dilated primitives.
INTERSECT_BOOL_MESH_OFFSET_QUERY : Boolean query between triMeshes associated with composites with dilated primitives.
INTERSECT_EXACT_OFFSET_QUERY : All intersections between dilated primitives are computed.
INTERSECT_NO_QUERY : Empty type.")]
        public xde_types.core.intersect_query_type queryType = xde_types.core.intersect_query_type.INTERSECT_BOOL_MESH_QUERY;

        public XdeCollisionGroup group;
        
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent => m_component;

        [Inject]
        void Register()
        {
            // Disabled objects do not register with the component.
            if (XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// Both the injected component and its client must exist before any call can reach the
        /// simulation.
        /// </summary>
        bool HasComponent => m_component != null && m_component.ClientComponent != null;

        /// <summary>
        /// Fire-and-forget: the result and any exception are not seen by the caller.
        /// </summary>
        public async void UpdateQueryType()
        {
            await UpdateQueryTypeAsync();
        }

        public async Task<bool> UpdateQueryTypeAsync()
        {
            // Gives false without calling anything when there is no component. Otherwise it
            // returns the result of the call.
            return HasComponent && await m_component.ClientComponent.call_setQueryTypeAsync(this.queryType);
        }

    }
}
