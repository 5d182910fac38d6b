
/*
 * Client-side mirror of a contact law set component, holding a single parameter, the contact law
 * vector. It reads and writes it in the same five-key map layout as the other components, with
 * empty parent, references and sub_components maps and a one-entry parameters map. It refers to no
 * other component and receives no published state. One remote operation, setLawMode, goes through
 * the client's XsmClient using a key built from the id.
 */
namespace xde.client.core
{
/// <summary>
    /// To specifyy and configure how the collisions will be resolved.
    /// </summary>
    public class ContactLawSet : IClientComponent
    {
        public long getId() { return m_id; }

        /// <summary>
        /// Fixed in the constructor, where the setLawMode key is built from it.
        /// </summary>
        protected long m_id;
        protected xde.client.XdeClient m_client;
        protected int m_client_id; // an ID representing the client

        /// <summary>
        /// Keys shared by size and serialize, so renaming one changes both the byte count and the
        /// output.
        /// </summary>
        private static string _constantComponentData = "component_data";
        private static string _constantParent = "parent";
        private static string _constantReferences = "references";
        private static string _constantSubComponents = "sub_components";
        private static string _constantParameters = "parameters";
        private static string _constantContactLawVector = "contact_law_vector";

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
        public static string Type { get { return "core/ContactLawSet"; } }

        /// <summary>
        /// Virtual so a subclass can override it; here it returns the static Type.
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
        /// Parameters to design the contact law vector
        /// </summary>
        public xde_types.core.contact_law_vector p_contact_law_vector = xde_types.core.xde_contact_law_vector.default_value();

		/// <summary>
		/// Written first, under "component_data"; it is replaced by FillComponentData or by
		/// deserialize.
		/// </summary>
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        public ContactLawSet(xde.client.XdeClient client, long id)
        {
            this.m_client = client;
            this.m_id = id;

            // 
            // Declare all function needed to call operations 
            //

            this.op_key_setLawMode = "xsm.core.ContactLawSet." + getId().ToString() + ".operation.setLawMode";
        }

		/// <summary>
		/// No children, so it returns a new empty list.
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
            // Counts an outer 5-entry map, three empty maps and a 1-entry parameters map. It must
            // match serialize item for item, or a buffer sized from it will be wrong.
            return 0 + xsm.serialization.msgpack.xsm_headers.headerSize3(5) + xde_types.xde_string.size(ref _constantComponentData) + xde_types.xde_component_data.size(ref this.m_xsm_component_data) + xde_types.xde_string.size(ref _constantParent) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantReferences) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantSubComponents) + xsm.serialization.msgpack.xsm_headers.headerSize3(0) + xde_types.xde_string.size(ref _constantParameters) + xsm.serialization.msgpack.xsm_headers.headerSize3(1) + xde_types.xde_string.size(ref _constantContactLawVector) + xde_types.core.xde_contact_law_vector.size(ref this.p_contact_law_vector);
        }

        public  virtual int serialize(byte[] dest, int offset)
        {
        	int current_offset = offset;            
        
            // Five outer entries in fixed order: component_data, parent, references,
            // sub_components, parameters.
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
            // One parameter entry, the contact law vector.
            current_offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, current_offset);
            current_offset += xde_types.xde_string.serialize(dest, _constantContactLawVector, current_offset);
            current_offset += xde_types.core.xde_contact_law_vector.serialize(dest, this.p_contact_law_vector, current_offset);
            // Returns bytes written, not the end offset.
            return current_offset - offset;
        }

        public virtual int deserialize(byte[] src, int offset)
        {
            // Header counts and keys are read into scratch variables and ignored; the data is read
            // by position, so it must follow serialize's order.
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
            // The only parameter value, read straight into the public field.
            current_offset += xde_types.core.xde_contact_law_vector.deserialize(src, ref this.p_contact_law_vector, current_offset);
            return current_offset - offset;
        }

        /// <summary>
        /// Nothing to resolve, since no references are written.
        /// </summary>
        public virtual void setup_references()
        {
            
        }

        public virtual int update_state(byte[] buffer, int offset)
        {
            // Consumes no bytes of published state.
            return 0;
        }
        
        
        /// <summary>
        /// Not set by this class; outside code reads and writes it through Published.
        /// </summary>
        private bool new_published = false;        
        public bool Published { get => new_published; set => new_published = value; }
        
        /// <summary>
        /// Holds "xsm.core.ContactLawSet.&lt;id&gt;.operation.setLawMode", set in the constructor.
        /// </summary>
        private string op_key_setLawMode;
        
        /// <summary>
        /// Notifies start, awaits the remote bool result and notifies end; if the call throws, the
        /// end notification is skipped. p_contact_law_vector is not changed here.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_setLawModeAsync(xde_types.core.advanced_contact_law arg_1)
        {
            m_client.onOperationStarted("setLawMode");
            var r = await this.m_client.XsmClient.call_operation<bool, xde_types.core.advanced_contact_law>(op_key_setLawMode, arg_1);
            m_client.onOperationEnded("setLawMode");
            return r;
        }
        
    }
}
