
/*
 * Client-side mirror of one collision monitor component. It holds the monitor's settings and reads
 * and writes them as a nested map: component_data, an empty parent map, a references map holding
 * the rule set, an empty sub_components map, and a parameters map. After deserialize stores the
 * rule set id, setup_references turns that id into a CollisionRuleSet object through the client,
 * and serialize writes the reference back from that object. update_state replaces the published
 * contact points and interference list, which the read_ methods hand out. Each call_…Async method
 * forwards one remote operation through the client's XsmClient, using a key built from the
 * component id in the constructor.
 */
namespace xde.client.core
{
/// <summary>
    /// monitoring the collision / contact status between one pair of bodies or two group of bodies within 3D space.
    /// </summary>
    public class CollisionMonitor : IClientComponent
    {
        public long getId() { return m_id; }

        /// <summary>
        /// Set once in the constructor, where every operation key is built from it, so changing it
        /// later leaves the keys pointing at the old id.
        /// </summary>
        protected long m_id;
        /// <summary>
        /// Used both to resolve the rule set reference in setup_references and to reach XsmClient
        /// and the operation start/end notifications.
        /// </summary>
        protected xde.client.XdeClient m_client;
        protected int m_client_id; // an ID representing the client

        // The CollisionRuleSet associated to the CollisionMonitor.
        //
        public CollisionRuleSet rules; 

        /// <summary>
        /// Map keys shared by size and serialize; size measures these same strings, so a renamed
        /// key changes both the byte count and the output together.
        /// </summary>
        private static string _constantComponentData = "component_data";
        private static string _constantParent = "parent";
        private static string _constantReferences = "references";
        private static string _constantRules = "rules";
        private static string _constantSubComponents = "sub_components";
        private static string _constantParameters = "parameters";
        private static string _constantMtype = "mtype";
        private static string _constantMfilter = "mfilter";
        private static string _constantElements = "elements";
        private static string _constantMonitoringEnabled = "monitoring_enabled";
        private static string _constantTolerance = "tolerance";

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
        public static string Type { get { return "core/CollisionMonitor"; } }

        /// <summary>
        /// Virtual so a subclass can report its own type; here it returns the static Type string.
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
        /// The type of monitoring requested.
        /// </summary>
        public xde_types.core.monitoring_type p_mtype = xde_types.core.xde_monitoring_type.default_value();

        /// <summary>
        /// The filter on the contact detection that the policy applies.
        /// </summary>
        public xde_types.core.monitoring_filter p_mfilter = xde_types.core.xde_monitoring_filter.default_value();

        /// <summary>
        /// The list of elements reported in the grouping monitoring.
        /// 
        /// </summary>
        public xde_types.core.monitored_elements p_elements = xde_types.core.xde_monitored_elements.default_value();

        /// <summary>
        /// The flag to enable or disable the monitoring.
        /// </summary>
        public bool p_monitoring_enabled = xde_types.xde_bool.default_value();

        /// <summary>
        /// The tolerance applied on the shapes in the monitoring. The monitored shape is the raw shape inflated with this tolerance.
        /// </summary>
        public float p_tolerance = xde_types.xde_float.default_value();

        /// <summary>
        /// A reference to a collision rule set that defines permanent exclusion of 
        /// element pairs from the list of collisions checked.
        /// </summary>
        public long m_rules_id = -1;

		/// <summary>
		/// Written first, under "component_data"; it is replaced either by FillComponentData or by
		/// deserialize.
		/// </summary>
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        public CollisionMonitor(xde.client.XdeClient client, long id)
        {
            this.m_client = client;
            this.m_id = id;

            // While this is null, size and serialize encode the rules reference as -1, even if
            // deserialize has stored a real id in m_rules_id.
            rules = null;

            // 
            // Declare all function needed to call operations 
            //

            this.op_key_enable_body_monitoring = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.enable_body_monitoring";
            // Every key has the form "xsm.core.CollisionMonitor.<id>.operation.<name>"; for id 42
            // this line gives "xsm.core.CollisionMonitor.42.operation.enable_bodybody_monitoring".
            this.op_key_enable_bodybody_monitoring = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.enable_bodybody_monitoring";
            this.op_key_enable_group_monitoring = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.enable_group_monitoring";
            this.op_key_enable_groupgroup_monitoring = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.enable_groupgroup_monitoring";
            this.op_key_enable_monitoring = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.enable_monitoring";
            this.op_key_set_filter = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.set_filter";
            this.op_key_set_tolerance = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.set_tolerance";
            this.op_key_set_type = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.set_type";
            this.op_key_update_monitored_elements = "xsm.core.CollisionMonitor." + getId().ToString() + ".operation.update_monitored_elements";
        }

		/// <summary>
		/// Has no children, so it returns a new empty list on each call.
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
            // Computed into a local first because xde_ref.size takes its argument by ref; it uses
            // the same -1 fallback as serialize, so both count the same value.
            long rules_ref = (this.rules==null ? -1 : rules.getId());
            // Sums the same items serialize writes, in the same order: an outer 5-entry map, an
            // empty parent map, a 1-entry references map, an empty sub_components map and a
            // 5-entry parameters map with their keys and values. A change to either method must be
            // made in the other too, or the buffer sized from this will not match the bytes
            // written.
            return 0 + xsm.serialization.msgpack.xsm_headers.headerSize3(5) + xde_types.xde_string.size(ref _constantComponentData) + xde_types.xde_component_data.size(ref this.m_xsm_component_data) + xde_types.xde_string.size(ref _constantParent) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantReferences) + xsm.serialization.msgpack.xsm_headers.headerSize3(1) + xde_types.xde_string.size(ref _constantRules) + xde_types.xde_ref.size(ref rules_ref) + xde_types.xde_string.size(ref _constantSubComponents) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantParameters) + xsm.serialization.msgpack.xsm_headers.headerSize3(5) + xde_types.xde_string.size(ref _constantMtype) + xde_types.core.xde_monitoring_type.size(ref this.p_mtype) + xde_types.xde_string.size(ref _constantMfilter) + xde_types.core.xde_monitoring_filter.size(ref this.p_mfilter) + xde_types.xde_string.size(ref _constantElements) + xde_types.core.xde_monitored_elements.size(ref this.p_elements) + xde_types.xde_string.size(ref _constantMonitoringEnabled) + xde_types.xde_bool.size(ref this.p_monitoring_enabled) + xde_types.xde_string.size(ref _constantTolerance) + xde_types.xde_float.size(ref this.p_tolerance);
        }

        public  virtual int serialize(byte[] dest, int offset)
        {
        	int current_offset = offset;            
        
            // The outer map has exactly five entries: component_data, parent, references,
            // sub_components, parameters.
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantComponentData, current_offset);
            current_offset += xde_types.xde_component_data.serialize(dest, this.m_xsm_component_data, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantParent, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantReferences, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantRules, current_offset);
            // Encodes the id of the linked object, not m_rules_id, so an id read by deserialize is
            // written back only once rules has been resolved or assigned.
            current_offset += xde_types.xde_ref.serialize(dest, (this.rules==null ? -1 : rules.getId()), current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantSubComponents, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantParameters, current_offset);
            // The five parameters go out in a fixed order: mtype, mfilter, elements,
            // monitoring_enabled, tolerance; deserialize depends on this order.
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantMtype, current_offset);
            current_offset += xde_types.core.xde_monitoring_type.serialize(dest, this.p_mtype, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantMfilter, current_offset);
            current_offset += xde_types.core.xde_monitoring_filter.serialize(dest, this.p_mfilter, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantElements, current_offset);
            current_offset += xde_types.core.xde_monitored_elements.serialize(dest, this.p_elements, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantMonitoringEnabled, current_offset);
            current_offset += xde_types.xde_bool.serialize(dest, this.p_monitoring_enabled, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantTolerance, current_offset);
            current_offset += xde_types.xde_float.serialize(dest, this.p_tolerance, current_offset);
            // Returns the number of bytes written, not the end offset.
            return current_offset - offset;
        }

        public virtual int deserialize(byte[] src, int offset)
        {
            // Map header counts land in __hash and keys in __key/__key_0/__key_1, and none of them
            // is checked. Fields are read by position, so the input must follow exactly the order
            // serialize writes.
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
            string __key_0 = "";
            current_offset += xde_types.xde_string.deserialize(src, ref __key_0, current_offset);
            // Only the id is stored here; the rules object stays as it was until setup_references
            // runs.
            current_offset += xde_types.xde_ref.deserialize(src, ref this.m_rules_id, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref __hash);
            current_offset += xde_types.xde_string.deserialize(src, ref __key, current_offset);
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref __hash);
            string __key_1 = "";
            current_offset += xde_types.xde_string.deserialize(src, ref __key_1, current_offset);
            // Read in the same fixed order serialize writes them.
            current_offset += xde_types.core.xde_monitoring_type.deserialize(src, ref this.p_mtype, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key_1, current_offset);
            current_offset += xde_types.core.xde_monitoring_filter.deserialize(src, ref this.p_mfilter, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key_1, current_offset);
            current_offset += xde_types.core.xde_monitored_elements.deserialize(src, ref this.p_elements, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key_1, current_offset);
            current_offset += xde_types.xde_bool.deserialize(src, ref this.p_monitoring_enabled, current_offset);
            current_offset += xde_types.xde_string.deserialize(src, ref __key_1, current_offset);
            current_offset += xde_types.xde_float.deserialize(src, ref this.p_tolerance, current_offset);
            return current_offset - offset;
        }

        public virtual void setup_references()
        {
            // Must run after deserialize, because it reads the id that deserialize stored. The
            // hard cast throws if the component found for that id is of another type.
            rules = (CollisionRuleSet) m_client.getComponent(m_rules_id);
            
        }

        public virtual int update_state(byte[] buffer, int offset)
        {
            // Counting starts at zero and every read uses offset + current_offset, so the method
            // returns the bytes consumed, not an end offset.
            int current_offset = 0;
            int __size = 0;
        
            // The array length read into __size is not used; exactly two items are read, the
            // contact events and then the interference list.
            current_offset += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + current_offset, ref __size);            
            {
                
                current_offset += xde_types.core.xde_group_contact_events.deserialize(buffer, ref this.m_published_contactPoints, offset + current_offset);
                
            }            
            {
                
                current_offset += xde_types.core.xde_interference_list.deserialize(buffer, ref this.m_published_interferenceResult, offset + current_offset);
                
            }            
            return current_offset;
        }
        
        /// <summary>
        /// The latest published contact events, replaced by each update_state call.
        /// </summary>
        xde_types.core.group_contact_events m_published_contactPoints = xde_types.core.xde_group_contact_events.default_value();
        
        xde_types.core.interference_list m_published_interferenceResult = xde_types.core.xde_interference_list.default_value();
        
        /// <summary>
        /// Nothing in this class sets the flag; outside code reads and writes it through Published.
        /// </summary>
        private bool new_published = false;        
        public bool Published { get => new_published; set => new_published = value; }
        
        /// <summary>
        /// Returns whatever the last update_state stored, or the default value if none has run.
        /// </summary>
        public  void read_contactPoints(ref xde_types.core.group_contact_events value)
        {
            value = this.m_published_contactPoints;
        }

        public  void read_interferenceResult(ref xde_types.core.interference_list value)
        {
            value = this.m_published_interferenceResult;
        }
        


        private string op_key_enable_body_monitoring;
        
        /// <summary>
        /// Every call_ method follows the same pattern: notify start, await the remote call, notify
        /// end, return its bool result. If the awaited call throws, the end notification is not
        /// reached. None of these methods changes the local p_ fields.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_enable_body_monitoringAsync(long arg_1, bool arg_2)
        {
            m_client.onOperationStarted("enable_body_monitoring");
            var r = await this.m_client.XsmClient.call_operation<bool, long, bool>(op_key_enable_body_monitoring, arg_1, arg_2);
            m_client.onOperationEnded("enable_body_monitoring");
            return r;
        }
        
        private string op_key_enable_bodybody_monitoring;
        
        /// <summary>
        /// Takes two long arguments and a bool, against one long for the single-body form.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_enable_bodybody_monitoringAsync(long arg_1, long arg_2, bool arg_3)
        {
            m_client.onOperationStarted("enable_bodybody_monitoring");
            var r = await this.m_client.XsmClient.call_operation<bool, long, long, bool>(op_key_enable_bodybody_monitoring, arg_1, arg_2, arg_3);
            m_client.onOperationEnded("enable_bodybody_monitoring");
            return r;
        }
        
        private string op_key_enable_group_monitoring;
        
        /// <summary>
        /// Takes an int first argument, where the body forms take a long.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_enable_group_monitoringAsync(int arg_1, bool arg_2)
        {
            m_client.onOperationStarted("enable_group_monitoring");
            var r = await this.m_client.XsmClient.call_operation<bool, int, bool>(op_key_enable_group_monitoring, arg_1, arg_2);
            m_client.onOperationEnded("enable_group_monitoring");
            return r;
        }
        
        private string op_key_enable_groupgroup_monitoring;
        
        public async System.Threading.Tasks.Task<bool> call_enable_groupgroup_monitoringAsync(int arg_1, int arg_2, bool arg_3)
        {
            m_client.onOperationStarted("enable_groupgroup_monitoring");
            var r = await this.m_client.XsmClient.call_operation<bool, int, int, bool>(op_key_enable_groupgroup_monitoring, arg_1, arg_2, arg_3);
            m_client.onOperationEnded("enable_groupgroup_monitoring");
            return r;
        }
        
        private string op_key_enable_monitoring;
        
        /// <summary>
        /// Sends only the flag; p_monitoring_enabled changes locally only through deserialize or
        /// direct assignment.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_enable_monitoringAsync(bool arg_1)
        {
            m_client.onOperationStarted("enable_monitoring");
            var r = await this.m_client.XsmClient.call_operation<bool, bool>(op_key_enable_monitoring, arg_1);
            m_client.onOperationEnded("enable_monitoring");
            return r;
        }
        
        private string op_key_set_filter;
        
        public async System.Threading.Tasks.Task<bool> call_set_filterAsync(xde_types.core.monitoring_filter arg_1)
        {
            m_client.onOperationStarted("set_filter");
            var r = await this.m_client.XsmClient.call_operation<bool, xde_types.core.monitoring_filter>(op_key_set_filter, arg_1);
            m_client.onOperationEnded("set_filter");
            return r;
        }
        
        private string op_key_set_tolerance;
        
        /// <summary>
        /// The new tolerance is sent to the remote side only; p_tolerance stays unchanged here.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_set_toleranceAsync(float arg_1)
        {
            m_client.onOperationStarted("set_tolerance");
            var r = await this.m_client.XsmClient.call_operation<bool, float>(op_key_set_tolerance, arg_1);
            m_client.onOperationEnded("set_tolerance");
            return r;
        }
        
        private string op_key_set_type;
        
        public async System.Threading.Tasks.Task<bool> call_set_typeAsync(xde_types.core.monitoring_type arg_1)
        {
            m_client.onOperationStarted("set_type");
            var r = await this.m_client.XsmClient.call_operation<bool, xde_types.core.monitoring_type>(op_key_set_type, arg_1);
            m_client.onOperationEnded("set_type");
            return r;
        }
        
        private string op_key_update_monitored_elements;
        
        /// <summary>
        /// Sends a whole monitored_elements value; p_elements is left as it was.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_update_monitored_elementsAsync(xde_types.core.monitored_elements arg_1)
        {
            m_client.onOperationStarted("update_monitored_elements");
            var r = await this.m_client.XsmClient.call_operation<bool, xde_types.core.monitored_elements>(op_key_update_monitored_elements, arg_1);
            m_client.onOperationEnded("update_monitored_elements");
            return r;
        }
        
    }
}
