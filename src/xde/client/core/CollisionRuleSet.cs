
/*
 * Client-side mirror of a collision rule set component that holds a rule list, group names and a
 * flat interaction matrix. It writes them in the same five-key layout as the other components,
 * with empty parent, references and sub_components maps and a three-entry parameters map. It
 * refers to no other component and receives no published state, so setup_references does nothing
 * and update_state consumes no bytes. Four remote operations go through the client's XsmClient,
 * using keys built from the id in the constructor.
 */
namespace xde.client.core
{
/// <summary>
    /// Component to specify a set of rules used to exclude permanent pairs when checking for collisions with
    /// an InterferenceCheckers.
    /// </summary>
    public class CollisionRuleSet : IClientComponent
    {
        public long getId() { return m_id; }

        /// <summary>
        /// Fixed in the constructor, where the four operation keys are built from it.
        /// </summary>
        protected long m_id;
        protected xde.client.XdeClient m_client;
        protected int m_client_id; // an ID representing the client

        /// <summary>
        /// Map keys shared by size and serialize, so renaming one changes the byte count and the
        /// output together.
        /// </summary>
        private static string _constantComponentData = "component_data";
        private static string _constantParent = "parent";
        private static string _constantReferences = "references";
        private static string _constantSubComponents = "sub_components";
        private static string _constantParameters = "parameters";
        private static string _constantRules = "rules";
        private static string _constantGroupNames = "group_names";
        private static string _constantInteractionMatrix = "interaction_matrix";

        public int getClientId()
        {
            return this.m_client_id;
        }

        public void setClientId(int id)
        {
            this.m_client_id = id;
        }

        /// <summary>
        /// The type of the component.
        /// </summary>            
        public static string Type { get { return "core/CollisionRuleSet"; } }

        /// <summary>
        /// Virtual so a subclass may report a different type; here it returns the static Type
        /// string.
        /// </summary>
        public virtual string getType()
        {            
            return Type;
        }

        /// <summary>
        /// Manually set the component data of the component. Useful for component creation.
        /// </summary>
        /// <param name="data"> the component data </param>
        public void FillComponentData(xde_types.component_data data)
        {
            (this.m_xsm_component_data) = data;
        }

        /// <summary>
        /// First of the three parameter entries, written under "rules" ahead of group_names and
        /// interaction_matrix.
        /// </summary>
        public xde_types.core.monitoring_rule_list p_rules = xde_types.core.xde_monitoring_rule_list.default_value();

        /// <summary>
        /// The collision groups by index, and the interaction of each pair of them (a collision_mode, row after
        /// row: n x n for n groups). Sent with rules in the parameters map.
        /// </summary>
        public xde_types.vector_string p_group_names = xde_types.xde_vector_string.default_value();
        /// <summary>
        /// Nothing in this class checks this vector's length against the number of group names; it
        /// is sent and read as given.
        /// </summary>
        public xde_types.vector_int p_interaction_matrix = xde_types.xde_vector_int.default_value();

        /// <summary>
        /// Each key is "xsm.core.CollisionRuleSet.&lt;id&gt;.operation.&lt;name&gt;", set in the
        /// constructor.
        /// </summary>
        private string op_key_setInteraction;
        private string op_key_addBody;
        private string op_key_removeBody;
        private string op_key_updateCollisions;

		/// <summary>
		/// Written first, under "component_data"; it is replaced by FillComponentData or by
		/// deserialize.
		/// </summary>
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        public CollisionRuleSet(xde.client.XdeClient client, long id)
        {
            this.m_client = client;
            this.m_id = id;
            // For id 7 this gives "xsm.core.CollisionRuleSet.7.operation.setInteraction".
            op_key_setInteraction = "xsm.core.CollisionRuleSet." + getId().ToString() + ".operation.setInteraction";
            op_key_addBody = "xsm.core.CollisionRuleSet." + getId().ToString() + ".operation.addBody";
            op_key_removeBody = "xsm.core.CollisionRuleSet." + getId().ToString() + ".operation.removeBody";
            op_key_updateCollisions = "xsm.core.CollisionRuleSet." + getId().ToString() + ".operation.updateCollisions";
        }

		/// <summary>
		/// No children, so it returns a new empty list each time.
		/// </summary>
		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents()
		{
			return new System.Collections.Generic.List<IClientComponent>();
		}

		public virtual System.Collections.Generic.List<string> getSubComponentsEntities()
		{
			
			return new System.Collections.Generic.List<string>();
		}

        public virtual int size()
        {
            // Counts an outer 5-entry map, three empty maps for parent, references and
            // sub_components, and a 3-entry parameters map. It must follow serialize item for
            // item, or a buffer sized from it will not fit the bytes written.
            int size = 0 + xsm.serialization.msgpack.xsm_headers.headerSize3(5) + xde_types.xde_string.size(ref _constantComponentData) + xde_types.xde_component_data.size(ref this.m_xsm_component_data) + xde_types.xde_string.size(ref _constantParent) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantReferences) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantSubComponents) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantParameters) + xsm.serialization.msgpack.xsm_headers.headerSize3(3) + xde_types.xde_string.size(ref _constantRules) + xde_types.core.xde_monitoring_rule_list.size(ref this.p_rules)
                + xde_types.xde_string.size(ref _constantGroupNames) + xde_types.xde_vector_string.size(ref this.p_group_names)
                + xde_types.xde_string.size(ref _constantInteractionMatrix) + xde_types.xde_vector_int.size(ref this.p_interaction_matrix);
            return size;
        }

        public  virtual int serialize(byte[] dest, int offset)
        {
        	int current_offset = offset;            
        
            // The same five outer keys as the other components; references is empty here because a
            // rule set links to no component.
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantComponentData, current_offset);
            current_offset += xde_types.xde_component_data.serialize(dest, this.m_xsm_component_data, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantParent, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantReferences, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantSubComponents, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantParameters, current_offset);
            // Three parameters, in the order rules, group_names, interaction_matrix.
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantRules, current_offset);
            current_offset += xde_types.core.xde_monitoring_rule_list.serialize(dest, this.p_rules, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantGroupNames, current_offset);
            current_offset += xde_types.xde_vector_string.serialize(dest, this.p_group_names, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantInteractionMatrix, current_offset);
            current_offset += xde_types.xde_vector_int.serialize(dest, this.p_interaction_matrix, current_offset);
            // Returns bytes written, not the end offset.
            return current_offset - offset;
        }

        public virtual int deserialize(byte[] src, int offset)
        {
            // Header counts and keys are read and discarded, so the input must match serialize's
            // order exactly.
            int __hash = 0;
            string __key = "";
            int current_offset = offset;
            
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref __hash);
            current_offset += xde_types.xde_string.deserialize(src, ref __key, current_offset);
            current_offset += xde_types.xde_component_data.deserialize(src, ref this.m_xsm_component_data, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref __hash);
            current_offset += xde_types.xde_string.deserialize(src, ref __key, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref __hash);
            current_offset += xde_types.xde_string.deserialize(src, ref __key, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref __hash);
            current_offset += xde_types.xde_string.deserialize(src, ref __key, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref __hash);
            string __key_0 = "";
            current_offset += xde_types.xde_string.deserialize(src, ref __key_0, current_offset);
            // Parameters are filled by position: rules, then group names, then the matrix.
            current_offset += xde_types.core.xde_monitoring_rule_list.deserialize(src, ref this.p_rules, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key_0, current_offset);
            current_offset += xde_types.xde_vector_string.deserialize(src, ref this.p_group_names, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key_0, current_offset);
            current_offset += xde_types.xde_vector_int.deserialize(src, ref this.p_interaction_matrix, current_offset);
            return current_offset - offset;
        }

        /// <summary>
        /// Nothing to resolve, since serialize writes an empty references map.
        /// </summary>
        public virtual void setup_references()
        {
            
        }

        public virtual int update_state(byte[] buffer, int offset)
        {
            // Consumes no bytes, so a caller that adds the result to its offset stays where it
            // was.
            return 0;
        }
        
        
        /// <summary>
        /// Not set by this class; outside code uses it through Published.
        /// </summary>
        private bool new_published = false;        
        public bool Published { get => new_published; set => new_published = value; }

        /// <summary>Sets the interaction of the groups of indices a and b (both ways).</summary>
        public async System.Threading.Tasks.Task<bool> call_setInteractionAsync(int arg_1, int arg_2, xde_types.core.collision_mode arg_3)
        {
            // Same pattern for all four operations: notify start, await the remote bool, notify
            // end. A throw from the call skips the end notification.
            m_client.onOperationStarted.Invoke("setInteraction");
            var ret = await m_client.XsmClient.call_operation<bool, int, int, xde_types.core.collision_mode>(op_key_setInteraction, arg_1, arg_2, arg_3);
            m_client.onOperationEnded.Invoke("setInteraction");
            return ret;
        }

        /// <summary>Puts the body of id arg_2 into the group of index arg_1 (applied by updateCollisions).</summary>
        public async System.Threading.Tasks.Task<bool> call_addBodyAsync(int arg_1, long arg_2)
        {
            m_client.onOperationStarted.Invoke("addBody");
            var ret = await m_client.XsmClient.call_operation<bool, int, long>(op_key_addBody, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("addBody");
            return ret;
        }

        /// <summary>Takes the body of id arg_2 out of the group of index arg_1 (applied by updateCollisions).</summary>
        public async System.Threading.Tasks.Task<bool> call_removeBodyAsync(int arg_1, long arg_2)
        {
            m_client.onOperationStarted.Invoke("removeBody");
            var ret = await m_client.XsmClient.call_operation<bool, int, long>(op_key_removeBody, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("removeBody");
            return ret;
        }

        /// <summary>Applies the group changes made since the last update.</summary>
        public async System.Threading.Tasks.Task<bool> call_updateCollisionsAsync()
        {
            m_client.onOperationStarted.Invoke("updateCollisions");
            // Sends the key with no arguments.
            var ret = await m_client.XsmClient.call_operation<bool>(op_key_updateCollisions);
            m_client.onOperationEnded.Invoke("updateCollisions");
            return ret;
        }
        
    }
}
