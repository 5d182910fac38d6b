/*
 * Client-side proxy for one remote component of type "human/MorphologicalParameters", identified
 * by a numeric id. Seven public parameter fields are written and read as a msgpack map nested
 * under a fixed five-entry outer map, always in one key order, by size, serialize and deserialize.
 * The three call_*Async methods forward remote operations through m_client.XsmClient using per-id
 * keys built once in the constructor, and each call is bracketed by the client's started and ended
 * notifications. Parent, references and sub-components are always empty for this type, so
 * setup_references and update_state do nothing.
 */
using System;
using System.Collections.Generic;
using xde_types;
using xsm.serialization.msgpack;


namespace xde.client.human
{
	public class MorphologicalParameters : IClientComponent
	{
		/// <summary>
		/// Remote component id, set at construction and embedded in every operation key.
		/// </summary>
		protected long m_id;
		
		protected XdeClient m_client;
		
		/// <summary>
		/// Separate id assigned through setClientId; it appears neither in the serialized data nor
		/// in the operation keys.
		/// </summary>
		protected int m_client_id;
		
		public long getId() {
			return m_id;
		}
		
		public int getClientId() {
			return m_client_id;
		}
		
		public void setClientId(int id) {
			m_client_id = id;
		}
		public static string Type {
			get {
				return "human/MorphologicalParameters";
			}
		}
		public virtual string getType()
		{
			return Type;
		}
		
		/// <summary>
		/// Replaces the component_data block that size and serialize handle first; deserialize also
		/// overwrites it.
		/// </summary>
		public void FillComponentData(component_data data) {
			m_xsm_component_data = data;
		}
		
		// parameters for serialization
		public string p_name = xde_string.default_value();
		/// <summary>
		/// p_name and the fields from here down form the parameters map, in the same order as the
		/// keys in serialize and deserialize; adding or reordering one means changing size,
		/// serialize, deserialize and the header count 7 together.
		/// </summary>
		public xde_types.human.morpho_parameters_generator p_generator_mode = xde_types.human.xde_morpho_parameters_generator.default_value();
		public double p_mass = xde_double.default_value();
		public double p_stature = xde_double.default_value();
		public string p_xml_file = xde_string.default_value();
		public xde_types.human.morphological_parameters p_internal_params = xde_types.human.xde_morphological_parameters.default_value();
		public double p_internal_mass = xde_double.default_value();
		
		/// <summary>
		/// Holds the library default until FillComponentData or deserialize sets it.
		/// </summary>
		protected component_data m_xsm_component_data = xde_component_data.default_value();
		
		// operations
		private string op_key_generateXmlFile;
		
		private string op_key_getTotalMass;
		
		private string op_key_updateParams;		
		
		/// <summary>
		/// Builds the three operation keys once; for example, id 42 gives
		/// "xsm.human.MorphologicalParameters.42.operation.getTotalMass". getId already returns the
		/// new id here because m_id is assigned first.
		/// </summary>
		public MorphologicalParameters(XdeClient client, long id) {
			m_client = client;
			m_id = id;

			op_key_generateXmlFile = "xsm.human.MorphologicalParameters."
				+ getId() + ".operation.generateXmlFile";
			op_key_getTotalMass = "xsm.human.MorphologicalParameters."
				+ getId() + ".operation.getTotalMass";
			op_key_updateParams = "xsm.human.MorphologicalParameters."
				+ getId() + ".operation.updateParams";


		}
		
		/// <summary>
		/// Returns a new empty list on each call.
		/// </summary>
		public virtual List<IClientComponent> getSubComponents()
		{
			
			return new List<IClientComponent>();

		}
		public virtual List<string> getSubComponentsEntities()
		{
			

			return new List<string>();
		}		

		/// <summary>
		/// Byte count that serialize will write, mirroring it item by item: every key string plus
		/// its value, and headerSize3 for each map header with its entry count (5 for the outer
		/// map, 0 for the three empty maps, 7 for parameters). Any change to serialize must be
		/// repeated here so a buffer sized from this still fits.
		/// </summary>
		public virtual int size()
		{
			int _size = 0;
			_size += xsm_headers.headerSize3(5);
			string _component_data = "component_data";
			_size += xde_string.size(ref _component_data);
			_size += xde_component_data.size(ref m_xsm_component_data);
			string _parent = "parent";
			_size += xde_string.size(ref _parent);
			_size += xsm_headers.headerSize3(0);
			string _references = "references";
			_size += xde_string.size(ref _references);
			_size += xsm_headers.headerSize3(0);
			string _sub_components = "sub_components";
			_size += xde_string.size(ref _sub_components);
			_size += xsm_headers.headerSize3(0);
			string _parameters = "parameters";
			_size += xde_string.size(ref _parameters);
			_size += xsm_headers.headerSize3(7);
			string _p_name = "name";
			_size += xde_string.size(ref _p_name);
			_size += xde_string.size(ref p_name);
			string _p_generator_mode = "generator_mode";
			_size += xde_string.size(ref _p_generator_mode);
			_size += xde_types.human.xde_morpho_parameters_generator.size(ref p_generator_mode);
			string _p_mass = "mass";
			_size += xde_string.size(ref _p_mass);
			_size += xde_double.size(ref p_mass);
			string _p_stature = "stature";
			_size += xde_string.size(ref _p_stature);
			_size += xde_double.size(ref p_stature);
			string _p_xml_file = "xml_file";
			_size += xde_string.size(ref _p_xml_file);
			_size += xde_string.size(ref p_xml_file);
			string _p_internal_params = "internal_params";
			_size += xde_string.size(ref _p_internal_params);
			_size += xde_types.human.xde_morphological_parameters.size(ref p_internal_params);
			string _p_internal_mass = "internal_mass";
			_size += xde_string.size(ref _p_internal_mass);
			_size += xde_double.size(ref p_internal_mass);
			return _size;
		}

		/// <summary>
		/// Writes into dest starting at offset and returns the bytes written, the final offset
		/// minus the start. dest must have at least size() bytes free from offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset) {
			int _offset = offset;
			_offset += xsm_headers.serializeMapHeader(dest, 5, _offset);
			_offset += xde_string.serialize(dest, "component_data", _offset);
			_offset += xde_component_data.serialize(dest, m_xsm_component_data, _offset);
			_offset += xde_string.serialize(dest, "parent", _offset);
			// parent, references and sub_components are written as empty maps so the outer map
			// keeps its five entries.
			_offset += xsm_headers.serializeMapHeader(dest, 0, _offset);
			_offset += xde_string.serialize(dest, "references", _offset);
			_offset += xsm_headers.serializeMapHeader(dest, 0, _offset);
			_offset += xde_string.serialize(dest, "sub_components", _offset);
			_offset += xsm_headers.serializeMapHeader(dest, 0, _offset);
			_offset += xde_string.serialize(dest, "parameters", _offset);
			_offset += xsm_headers.serializeMapHeader(dest, 7, _offset);

			_offset += xde_string.serialize(dest, "name", _offset);

			_offset += xde_string.serialize(dest, p_name, _offset);

			_offset += xde_string.serialize(dest, "generator_mode", _offset);

			_offset += xde_types.human.xde_morpho_parameters_generator.serialize(dest, p_generator_mode, _offset);

			_offset += xde_string.serialize(dest, "mass", _offset);

			_offset += xde_double.serialize(dest, p_mass, _offset);

			_offset += xde_string.serialize(dest, "stature", _offset);

			_offset += xde_double.serialize(dest, p_stature, _offset);

			_offset += xde_string.serialize(dest, "xml_file", _offset);

			_offset += xde_string.serialize(dest, p_xml_file, _offset);

			_offset += xde_string.serialize(dest, "internal_params", _offset);

			_offset += xde_types.human.xde_morphological_parameters.serialize(dest, p_internal_params, _offset);

			_offset += xde_string.serialize(dest, "internal_mass", _offset);

			_offset += xde_double.serialize(dest, p_internal_mass, _offset);
			return _offset - offset;
		}
		
		/// <summary>
		/// Reads strictly by position what serialize writes. Each key goes into _key and is
		/// discarded, and the map counts in _item_count are not checked, so the input must have
		/// exactly this order and these entries. Returns the bytes consumed.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int _offset = offset;
			int _item_count = 0;
			string _key = "";
			_offset += xsm_headers.deserializeMapHeader(src, _offset, ref _item_count);
			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, _offset);
			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset, ref _item_count);
			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset, ref _item_count);
			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset, ref _item_count);
			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset, ref _item_count);

			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_string.deserialize(src, ref p_name, _offset);

			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_types.human.xde_morpho_parameters_generator.deserialize(src, ref p_generator_mode, _offset);

			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_double.deserialize(src, ref p_mass, _offset);

			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_double.deserialize(src, ref p_stature, _offset);

			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_string.deserialize(src, ref p_xml_file, _offset);

			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_types.human.xde_morphological_parameters.deserialize(src, ref p_internal_params, _offset);

			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xde_double.deserialize(src, ref p_internal_mass, _offset);
			return _offset - offset;
		}
		
		/// <summary>
		/// No references to resolve for this component.
		/// </summary>
		public virtual void setup_references()
		{
		}

		/// <summary>
		/// Reads nothing from buffer and reports 0 bytes consumed.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			return 0;
		}
		/// <summary>
		/// Only stored and returned by Published; nothing else in this class reads it.
		/// </summary>
		private bool new_published = false;

		public bool Published {
			get {
				return new_published;
			}
			set {
				new_published = value;				
			}
		}
		/// <summary>
		/// Notifies the client that the named operation started, awaits the remote result under
		/// this component's key, then notifies that it ended before returning. In call_operation
		/// the first generic argument is the result type and the rest are argument types.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_generateXmlFileAsync(string arg_1) {
			m_client.onOperationStarted("generateXmlFile");
			int _ret = await m_client.XsmClient.call_operation<int, string>(op_key_generateXmlFile, arg_1);
			m_client.onOperationEnded("generateXmlFile");
			return _ret;
		}




		/// <summary>
		/// Takes no arguments, so call_operation receives only the result type.
		/// </summary>
		public async System.Threading.Tasks.Task<double> call_getTotalMassAsync() {
			m_client.onOperationStarted("getTotalMass");
			double _ret = await m_client.XsmClient.call_operation<double>(op_key_getTotalMass);
			m_client.onOperationEnded("getTotalMass");
			return _ret;
		}





		/// <summary>
		/// Sends the generator mode, two doubles, a string and a morphological_parameters value in
		/// that order, and returns what the remote side sends back; the result is not written into
		/// the p_ fields.
		/// </summary>
		public async System.Threading.Tasks.Task<xde_types.human.morphological_parameters> call_updateParamsAsync(xde_types.human.morpho_parameters_generator arg_1, double arg_2, double arg_3, string arg_4, xde_types.human.morphological_parameters arg_5) {
			m_client.onOperationStarted("updateParams");
			xde_types.human.morphological_parameters _ret = await m_client.XsmClient.call_operation<xde_types.human.morphological_parameters, xde_types.human.morpho_parameters_generator, double, double, string, xde_types.human.morphological_parameters>(op_key_updateParams, arg_1, arg_2, arg_3, arg_4, arg_5);
			m_client.onOperationEnded("updateParams");
			return _ret;
		}
	}
}
