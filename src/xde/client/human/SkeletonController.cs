/*
 * Client-side proxy for one remote "human/SkeletonController" component that holds a single
 * reference to a Humanoid. That reference is stored as a component id in the serialized map and
 * turned back into an object by setup_references. Two values, base_frame and targets, are pushed
 * to the remote side through send_subscribe, but only after the client reports its components
 * registered, and then only on the first write, when forced, or when the value changed. Sixteen
 * call_*Async methods forward remote operations under per-id keys built in the constructor, each
 * bracketed by the client's started and ended notifications.
 */
using System;
using System.Collections.Generic;
using xde_types;
using xsm.serialization.msgpack;


namespace xde.client.human
{
	public class SkeletonController : IClientComponent
	{
		/**
		* reference to humanoid
		*/
		public xde.client.core.Humanoid humanoid = null;
		
		protected long m_id;
		
		protected XdeClient m_client;
		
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
				return "human/SkeletonController";
			}
		}
		public virtual string getType()
		{
			return Type;
		}
		
		public void FillComponentData(component_data data) {
			m_xsm_component_data = data;
		}
		
		// references for serialization
		public long m_humanoid_id = -1;
		
		protected component_data m_xsm_component_data = xde_component_data.default_value();
		
		// subscriptions
		private string subscription_key_base_frame;
		
		private string subscription_key_targets;
		
		// operations
		private string op_key_addTarget;
		
		private string op_key_addTargetAtSkeletonPos;
		
		private string op_key_getAllTargetPos;
		
		private string op_key_getTargetModes;
		
		private string op_key_getTargetPos;
		
		private string op_key_getTargetWeights;
		
		private string op_key_loadTargets;
		
		private string op_key_removeTarget;
		
		private string op_key_saveTargets;
		
		private string op_key_setAllTargetPosAtSkeletonPos;
		
		private string op_key_setSkeletonPosAsTargets;
		
		private string op_key_setTargetMode;
		
		private string op_key_setTargetModes;
		
		private string op_key_setTargetPosAtSkeletonPos;
		
		private string op_key_setTargetWeight;
		
		private string op_key_setTargetWeights;		
		
		/// <summary>
		/// Keys embed the id; for example, id 7 gives
		/// "xsm.human.SkeletonController.7.subscribe.targets" and
		/// "xsm.human.SkeletonController.7.operation.addTarget". humanoid stays null until
		/// setup_references runs.
		/// </summary>
		public SkeletonController(XdeClient client, long id) {
			m_client = client;
			m_id = id;
			humanoid  = null;

			subscription_key_base_frame = "xsm.human.SkeletonController." + m_id + ".subscribe.base_frame";
			subscription_key_targets = "xsm.human.SkeletonController." + m_id + ".subscribe.targets";

			op_key_addTarget = "xsm.human.SkeletonController."
				+ getId() + ".operation.addTarget";
			op_key_addTargetAtSkeletonPos = "xsm.human.SkeletonController."
				+ getId() + ".operation.addTargetAtSkeletonPos";
			op_key_getAllTargetPos = "xsm.human.SkeletonController."
				+ getId() + ".operation.getAllTargetPos";
			op_key_getTargetModes = "xsm.human.SkeletonController."
				+ getId() + ".operation.getTargetModes";
			op_key_getTargetPos = "xsm.human.SkeletonController."
				+ getId() + ".operation.getTargetPos";
			op_key_getTargetWeights = "xsm.human.SkeletonController."
				+ getId() + ".operation.getTargetWeights";
			op_key_loadTargets = "xsm.human.SkeletonController."
				+ getId() + ".operation.loadTargets";
			op_key_removeTarget = "xsm.human.SkeletonController."
				+ getId() + ".operation.removeTarget";
			op_key_saveTargets = "xsm.human.SkeletonController."
				+ getId() + ".operation.saveTargets";
			op_key_setAllTargetPosAtSkeletonPos = "xsm.human.SkeletonController."
				+ getId() + ".operation.setAllTargetPosAtSkeletonPos";
			op_key_setSkeletonPosAsTargets = "xsm.human.SkeletonController."
				+ getId() + ".operation.setSkeletonPosAsTargets";
			op_key_setTargetMode = "xsm.human.SkeletonController."
				+ getId() + ".operation.setTargetMode";
			op_key_setTargetModes = "xsm.human.SkeletonController."
				+ getId() + ".operation.setTargetModes";
			op_key_setTargetPosAtSkeletonPos = "xsm.human.SkeletonController."
				+ getId() + ".operation.setTargetPosAtSkeletonPos";
			op_key_setTargetWeight = "xsm.human.SkeletonController."
				+ getId() + ".operation.setTargetWeight";
			op_key_setTargetWeights = "xsm.human.SkeletonController."
				+ getId() + ".operation.setTargetWeights";


		}
		
		public virtual List<IClientComponent> getSubComponents()
		{
			
			return new List<IClientComponent>();

		}
		public virtual List<string> getSubComponentsEntities()
		{
			

			return new List<string>();
		}		

		/// <summary>
		/// Mirrors serialize: the references map has one entry, humanoid, and the parameters map is
		/// empty, so apart from component_data the humanoid id is the only data.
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
			_size += xsm_headers.headerSize3(1);
			string _humanoid = "humanoid";
			_size += xde_string.size(ref _humanoid);
			// Uses the same null-to-minus-one rule as serialize so the counted size matches the
			// bytes written.
			long _ref_humanoid = humanoid != null ? humanoid.getId() : -1;
			_size += xde_ref.size(ref _ref_humanoid);
			string _sub_components = "sub_components";
			_size += xde_string.size(ref _sub_components);
			_size += xsm_headers.headerSize3(0);
			string _parameters = "parameters";
			_size += xde_string.size(ref _parameters);
			_size += xsm_headers.headerSize3(0);
			return _size;
		}

		/// <summary>
		/// Writes the fixed five-entry map and returns the bytes written; dest needs size() free
		/// bytes from offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset) {
			int _offset = offset;
			_offset += xsm_headers.serializeMapHeader(dest, 5, _offset);
			_offset += xde_string.serialize(dest, "component_data", _offset);
			_offset += xde_component_data.serialize(dest, m_xsm_component_data, _offset);
			_offset += xde_string.serialize(dest, "parent", _offset);
			_offset += xsm_headers.serializeMapHeader(dest, 0, _offset);
			_offset += xde_string.serialize(dest, "references", _offset);
			_offset += xsm_headers.serializeMapHeader(dest, 1, _offset);

			_offset += xde_string.serialize(dest, "humanoid", _offset);

			// The id comes from the live humanoid object, not from m_humanoid_id, so an id that
			// was deserialized but not yet resolved by setup_references is written as -1.
			long ref_humanoid = humanoid != null ? humanoid.getId() : -1;
			_offset += xde_ref.serialize(dest, ref_humanoid, _offset);
			_offset += xde_string.serialize(dest, "sub_components", _offset);
			_offset += xsm_headers.serializeMapHeader(dest, 0, _offset);
			_offset += xde_string.serialize(dest, "parameters", _offset);
			_offset += xsm_headers.serializeMapHeader(dest, 0, _offset);
			return _offset - offset;
		}
		
		/// <summary>
		/// Reads by position, discarding keys and map counts. It assumes exactly one reference
		/// entry: the key goes into _refType and the id into m_humanoid_id. The humanoid field is
		/// left untouched until setup_references.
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

			string _refType = "";
			_offset += xde_string.deserialize(src, ref _refType, _offset);
			_offset += xde_ref.deserialize(src, ref m_humanoid_id, _offset);
			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset, ref _item_count);
			_offset += xde_string.deserialize(src, ref _key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset, ref _item_count);

			return _offset - offset;
		}
		
		/// <summary>
		/// Looks up m_humanoid_id on the client and casts the result, so it has to run after
		/// deserialize. A null lookup stays null through the cast; an object of another type makes
		/// the cast throw InvalidCastException.
		/// </summary>
		public virtual void setup_references()
		{
			humanoid = (xde.client.core.Humanoid) m_client.getComponent(m_humanoid_id);
		}

		/// <summary>
		/// Reads nothing and reports 0 bytes consumed.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			return 0;
		}
		/// <summary>
		/// Only stored and returned by Published.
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
		/// The flag forces the first send, previous_value_base_frame holds the last value sent, and
		/// clone_base_frame is a reusable scratch buffer that starts at 255 bytes.
		/// </summary>
		private bool base_frame_first_write = true;
		private xde.unity.math.Displacementd previous_value_base_frame = xde_displacementd.default_value();			
		private byte[] clone_base_frame = new byte[255];
		/// <summary>
		/// Returns at once until m_client.ComponentsRegistered; such calls are dropped, not queued,
		/// and leave the first-write flag set.
		/// </summary>
		public void write_base_frame(xde.unity.math.Displacementd value, bool force = false)
		{
			if (!m_client.ComponentsRegistered)
				return;
			// Sends when forced, on the first write, or when value is not == the last value sent.
			// For example, writing the same displacement twice sends once, and passing force as
			// true sends it again.
			if (force || !(value == previous_value_base_frame) || base_frame_first_write)
			{
				base_frame_first_write = false;
				int _size_value = xde_displacementd.size(ref value);
				// The scratch buffer grows to exactly the needed size and never shrinks: a
				// 300-byte value replaces the 255-byte buffer with a 300-byte one, which smaller
				// values later reuse.
				if (clone_base_frame.Length < _size_value)
				{
					clone_base_frame = new byte[_size_value];
				}
				// The last-sent snapshot is rebuilt by serializing value and deserializing the
				// bytes back, instead of assigning value, so later comparisons are made against
				// what the serializer produced.
				xde_displacementd.serialize(clone_base_frame, value, 0);
				xde_displacementd.deserialize(clone_base_frame, ref previous_value_base_frame, 0);
				// Sends value itself, not the snapshot, under the base_frame subscription key.
				m_client.XsmClient.send_subscribe(subscription_key_base_frame, value);
			}
		}




		private bool targets_first_write = true;
		private xde_types.vector_pair_int_Displacementd previous_value_targets = xde_vector_pair_int_Displacementd.default_value();			
		private byte[] clone_targets = new byte[255];
		/// <summary>
		/// Same pattern as write_base_frame, applied to the targets vector.
		/// </summary>
		public void write_targets(xde_types.vector_pair_int_Displacementd value, bool force = false)
		{
			if (!m_client.ComponentsRegistered)
				return;
			// After the first write a null value never sends, even with force set; an unchanged
			// value sends only with force; a changed value always sends. The first call enters
			// whatever value is.
			if (((value != null) && (force || !(value == previous_value_targets))) || targets_first_write)
			{
				targets_first_write = false;
				int _size_value = xde_vector_pair_int_Displacementd.size(ref value);
				if (clone_targets.Length < _size_value)
				{
					// Grows the scratch buffer the same way as for base_frame.
					clone_targets = new byte[_size_value];
				}
				xde_vector_pair_int_Displacementd.serialize(clone_targets, value, 0);
				// Snapshot rebuilt from the serialized bytes, as for base_frame.
				xde_vector_pair_int_Displacementd.deserialize(clone_targets, ref previous_value_targets, 0);
				m_client.XsmClient.send_subscribe(subscription_key_targets, value);
			}
		}

		/// <summary>
		/// Every operation below has the same shape: notify the client that the named operation
		/// started, await call_operation under this component's key (first generic argument is the
		/// result type, the rest are argument types), notify that it ended, then return the result.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_addTargetAsync(int arg_1, xde.unity.math.Displacementd arg_2, int arg_3) {
			m_client.onOperationStarted("addTarget");
			int _ret = await m_client.XsmClient.call_operation<int, int, xde.unity.math.Displacementd, int>(op_key_addTarget, arg_1, arg_2, arg_3);
			m_client.onOperationEnded("addTarget");
			return _ret;
		}






		/// <summary>
		/// Two int arguments and an int result.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_addTargetAtSkeletonPosAsync(int arg_1, int arg_2) {
			m_client.onOperationStarted("addTargetAtSkeletonPos");
			int _ret = await m_client.XsmClient.call_operation<int, int, int>(op_key_addTargetAtSkeletonPos, arg_1, arg_2);
			m_client.onOperationEnded("addTargetAtSkeletonPos");
			return _ret;
		}







		/// <summary>
		/// No arguments; returns the targets vector of int and Displacementd pairs.
		/// </summary>
		public async System.Threading.Tasks.Task<xde_types.vector_pair_int_Displacementd> call_getAllTargetPosAsync() {
			m_client.onOperationStarted("getAllTargetPos");
			xde_types.vector_pair_int_Displacementd _ret = await m_client.XsmClient.call_operation<xde_types.vector_pair_int_Displacementd>(op_key_getAllTargetPos);
			m_client.onOperationEnded("getAllTargetPos");
			return _ret;
		}




		public async System.Threading.Tasks.Task<xde_types.vector_pair_int_int> call_getTargetModesAsync() {
			m_client.onOperationStarted("getTargetModes");
			xde_types.vector_pair_int_int _ret = await m_client.XsmClient.call_operation<xde_types.vector_pair_int_int>(op_key_getTargetModes);
			m_client.onOperationEnded("getTargetModes");
			return _ret;
		}





		/// <summary>
		/// One int argument; returns a Displacementd.
		/// </summary>
		public async System.Threading.Tasks.Task<xde.unity.math.Displacementd> call_getTargetPosAsync(int arg_1) {
			m_client.onOperationStarted("getTargetPos");
			xde.unity.math.Displacementd _ret = await m_client.XsmClient.call_operation<xde.unity.math.Displacementd, int>(op_key_getTargetPos, arg_1);
			m_client.onOperationEnded("getTargetPos");
			return _ret;
		}




		public async System.Threading.Tasks.Task<xde_types.vector_pair_int_double> call_getTargetWeightsAsync() {
			m_client.onOperationStarted("getTargetWeights");
			xde_types.vector_pair_int_double _ret = await m_client.XsmClient.call_operation<xde_types.vector_pair_int_double>(op_key_getTargetWeights);
			m_client.onOperationEnded("getTargetWeights");
			return _ret;
		}





		/// <summary>
		/// Returns bool, whereas saveTargets takes the same string and double arguments and returns
		/// int.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> call_loadTargetsAsync(string arg_1, double arg_2) {
			m_client.onOperationStarted("loadTargets");
			bool _ret = await m_client.XsmClient.call_operation<bool, string, double>(op_key_loadTargets, arg_1, arg_2);
			m_client.onOperationEnded("loadTargets");
			return _ret;
		}



		public async System.Threading.Tasks.Task<int> call_removeTargetAsync(int arg_1) {
			m_client.onOperationStarted("removeTarget");
			int _ret = await m_client.XsmClient.call_operation<int, int>(op_key_removeTarget, arg_1);
			m_client.onOperationEnded("removeTarget");
			return _ret;
		}




		public async System.Threading.Tasks.Task<int> call_saveTargetsAsync(string arg_1, double arg_2) {
			m_client.onOperationStarted("saveTargets");
			int _ret = await m_client.XsmClient.call_operation<int, string, double>(op_key_saveTargets, arg_1, arg_2);
			m_client.onOperationEnded("saveTargets");
			return _ret;
		}



		/// <summary>
		/// No arguments; returns int.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_setAllTargetPosAtSkeletonPosAsync() {
			m_client.onOperationStarted("setAllTargetPosAtSkeletonPos");
			int _ret = await m_client.XsmClient.call_operation<int>(op_key_setAllTargetPosAtSkeletonPos);
			m_client.onOperationEnded("setAllTargetPosAtSkeletonPos");
			return _ret;
		}



		public async System.Threading.Tasks.Task<int> call_setSkeletonPosAsTargetsAsync() {
			m_client.onOperationStarted("setSkeletonPosAsTargets");
			int _ret = await m_client.XsmClient.call_operation<int>(op_key_setSkeletonPosAsTargets);
			m_client.onOperationEnded("setSkeletonPosAsTargets");
			return _ret;
		}




		public async System.Threading.Tasks.Task<int> call_setTargetModeAsync(int arg_1, int arg_2) {
			m_client.onOperationStarted("setTargetMode");
			int _ret = await m_client.XsmClient.call_operation<int, int, int>(op_key_setTargetMode, arg_1, arg_2);
			m_client.onOperationEnded("setTargetMode");
			return _ret;
		}




		/// <summary>
		/// Sends a whole vector of int pairs in one call, whereas setTargetMode sends a single
		/// pair.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_setTargetModesAsync(xde_types.vector_pair_int_int arg_1) {
			m_client.onOperationStarted("setTargetModes");
			int _ret = await m_client.XsmClient.call_operation<int, xde_types.vector_pair_int_int>(op_key_setTargetModes, arg_1);
			m_client.onOperationEnded("setTargetModes");
			return _ret;
		}



		public async System.Threading.Tasks.Task<int> call_setTargetPosAtSkeletonPosAsync(int arg_1) {
			m_client.onOperationStarted("setTargetPosAtSkeletonPos");
			int _ret = await m_client.XsmClient.call_operation<int, int>(op_key_setTargetPosAtSkeletonPos, arg_1);
			m_client.onOperationEnded("setTargetPosAtSkeletonPos");
			return _ret;
		}



		public async System.Threading.Tasks.Task<int> call_setTargetWeightAsync(int arg_1, double arg_2) {
			m_client.onOperationStarted("setTargetWeight");
			int _ret = await m_client.XsmClient.call_operation<int, int, double>(op_key_setTargetWeight, arg_1, arg_2);
			m_client.onOperationEnded("setTargetWeight");
			return _ret;
		}




		/// <summary>
		/// Sends a whole vector of int and double pairs, whereas setTargetWeight sends a single
		/// pair.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_setTargetWeightsAsync(xde_types.vector_pair_int_double arg_1) {
			m_client.onOperationStarted("setTargetWeights");
			int _ret = await m_client.XsmClient.call_operation<int, xde_types.vector_pair_int_double>(op_key_setTargetWeights, arg_1);
			m_client.onOperationEnded("setTargetWeights");
			return _ret;
		}
	}
}
