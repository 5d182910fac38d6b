/*
 * Holds the client-side description of a component with one rigid-body reference and a
 * wrench-valued input. It encodes and decodes that description as a msgpack map, resolves the
 * reference, sends wrench values under a subscription key, and calls the enable, disable and
 * enabled operations. The map uses the same five-entry layout as CartesianSlidingModeControl but
 * has one reference and five parameters, and size, serialize and deserialize must stay in step.
 * deserialize keeps only the body id, so setup_references must turn it into a RigidBody
 * afterwards.
 */
using System;
using xsm.serialization.msgpack;
using xde_types;
using System.Threading.Tasks;
using System.Collections.Generic;
using xde.unity.math;

using UnityEngine;

namespace xde.client.core
{
	public class ExternalWrench : IClientComponent
	{
		/// <summary>
		/// Filled by setup_references from m_target_body_id; while it is null, encoding writes id
		/// -1.
		/// </summary>
		public RigidBody target_body;


		protected long m_id;

		public long getId()
		{
			return m_id;
		}

		protected XdeClient m_client;
		/// <summary>
		/// Set only through setClientId and not used in encoding.
		/// </summary>
		protected int m_client_id;

		public int getClientId()
		{
			return m_client_id;
		}

		public void setClientId(int id)
		{
			m_client_id = id;
		}

		public static string Type { get { return "core/ExternalWrench"; } }

		public virtual string getType()
		{
			return Type;
		}

		/// <summary>
		/// Replaces the component_data entry that is encoded first; a later deserialize overwrites
		/// it.
		/// </summary>
		public void FillComponentData(component_data data)
		{
			m_xsm_component_data = data;
		}

		public string p_name = xde_string.default_value();
		public Wrench p_initial_wrench = xde_wrenchd.default_value();
		public bool p_enabled_at_startup = xde_bool.default_value();
		public bool p_use_koenig_frame = xde_bool.default_value();
		public bool p_use_implicit_integration = xde_bool.default_value();
		/// <summary>
		/// Stays -1 until deserialize reads the referenced id.
		/// </summary>
		public long m_target_body_id = -1;
		protected component_data m_xsm_component_data = xde_component_data.default_value();

		private string subscription_key_wrench;

		private string op_key_disable;
		private string op_key_enable;
		private string op_key_enabled;

		public ExternalWrench(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			target_body = null;

			// For id 7 the wrench key is "xsm.core.ExternalWrench.7.subscribe.wrench"; the
			// operation keys end in .operation.disable, .operation.enable and .operation.enabled.
			subscription_key_wrench = "xsm.core.ExternalWrench." + m_id.ToString() + ".subscribe.wrench";
			op_key_disable = "xsm.core.ExternalWrench." + getId().ToString() + ".operation.disable";
			op_key_enable = "xsm.core.ExternalWrench." + getId().ToString() + ".operation.enable";
			op_key_enabled = "xsm.core.ExternalWrench." + getId().ToString() + ".operation.enabled";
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
		/// Mirrors serialize entry for entry: five top-level entries, one reference and five
		/// parameters. Counts and order must stay identical to serialize, or the size no longer
		/// matches the bytes written.
		/// </summary>
		public virtual int size()
		{
			int s = 0;
			s += xsm_headers.headerSize3(5);
			{
				string n = "component_data";
				s += xde_string.size(ref n);
				s += xde_component_data.size(ref m_xsm_component_data);

				n = "parent";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(0);
			}
			{
				string n = "references";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(1);
			}
			{
				string n = "target_body";
				s += xde_string.size(ref n);
				// A null target is measured as id -1, as serialize writes it.
				long h = (target_body != null ? target_body.getId() : -1);
				s += xde_ref.size(ref h);
			}
			{
				string n = "sub_components";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(0);
			}
			{
				string n = "parameters";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(5);
			}
			{
				string n = "name";
				s += xde_string.size(ref n);
				s += xde_string.size(ref p_name);
			}
			{
				string n = "initial_wrench";
				s += xde_string.size(ref n);
				s += xde_wrenchd.size(ref p_initial_wrench);
			}
			{
				string n = "enabled_at_startup";
				s += xde_string.size(ref n);
				s += xde_bool.size(ref p_enabled_at_startup);
			}
			{
				string n = "use_koenig_frame";
				s += xde_string.size(ref n);
				s += xde_bool.size(ref p_use_koenig_frame);
			}
			{
				string n = "use_implicit_integration";
				s += xde_string.size(ref n);
				s += xde_bool.size(ref p_use_implicit_integration);
			}
			return s;
		}

		/// <summary>
		/// Returns the number of bytes written from offset; dest needs room for size() bytes there.
		/// </summary>
		public virtual int serialize(Byte[] dest, int offset)
		{
			int cursor = offset;
			cursor += xsm_headers.serializeMapHeader(dest, 5, cursor);
			{
				string n = "component_data";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_component_data.serialize(dest, m_xsm_component_data, cursor);

				n = "parent";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);
			}
			{
				string n = "references";
				cursor += xde_string.serialize(dest, n, cursor);
				// There is one reference entry, so the header count is 1.
				cursor += xsm_headers.serializeMapHeader(dest, 1, cursor);

				n = "target_body";
				cursor += xde_string.serialize(dest, n, cursor);
				long h = (target_body != null ? target_body.getId() : -1);
				cursor += xde_ref.serialize(dest, h, cursor);
			}
			{
				string n = "sub_components";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);
			}
			{
				string n = "parameters";
				cursor += xde_string.serialize(dest, n, cursor);
				// Five parameter pairs follow, and this count must match them.
				cursor += xsm_headers.serializeMapHeader(dest, 5, cursor);

				n = "name";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_string.serialize(dest, p_name, cursor);

				n = "initial_wrench";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_wrenchd.serialize(dest, p_initial_wrench, cursor);

				n = "enabled_at_startup";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_bool.serialize(dest, p_enabled_at_startup, cursor);

				n = "use_koenig_frame";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_bool.serialize(dest, p_use_koenig_frame, cursor);

				n = "use_implicit_integration";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_bool.serialize(dest, p_use_implicit_integration, cursor);
			}
			return cursor - offset;
		}

		/// <summary>
		/// Reads by position only: keys go into key or tkey unchecked, and map sizes are read but
		/// not used. Any change to the written order or count has to be repeated here. Returns the
		/// number of bytes consumed.
		/// </summary>
		public virtual int deserialize(Byte[] src, int offset)
		{
			int cursor = offset;
			int map_size = 0;
			string key = "";
			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xde_component_data.deserialize(src, ref m_xsm_component_data, cursor);

				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);
			}
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);

				string tkey = "";
				cursor += xde_string.deserialize(src, ref tkey, cursor);
				// Stores the id only; target_body keeps its old object until setup_references.
				cursor += xde_ref.deserialize(src, ref m_target_body_id, cursor);
			}
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);
			}
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);

				string tkey = "";
				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_string.deserialize(src, ref p_name, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_wrenchd.deserialize(src, ref p_initial_wrench, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_bool.deserialize(src, ref p_enabled_at_startup, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_bool.deserialize(src, ref p_use_koenig_frame, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_bool.deserialize(src, ref p_use_implicit_integration, cursor);
			}
			return cursor - offset;
		}

		/// <summary>
		/// Call after deserialize. The cast throws if the id resolves to a component that is not a
		/// RigidBody, while a null result stays null.
		/// </summary>
		public virtual void setup_references()
		{
			target_body = (RigidBody)m_client.getComponent(m_target_body_id);
		}

		public virtual int update_state(Byte[] buffer, int offset)
		{
			// Consumes no bytes of state.
			return 0;
		}

		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}

		private bool new_published;

		//xde_wrenchd: wrench

		private bool wrench_first_write = true;
		/// <summary>
		/// Last wrench sent, compared with != to skip repeats. The first-write flag forces the
		/// first registered write even when it equals this default.
		/// </summary>
		private Wrench previous_value_wrench = xde_wrenchd.default_value();

		/// <summary>
		/// Grows to xde_wrenchd.size when that exceeds 255, and never shrinks.
		/// </summary>
		private byte[] clone_wrench = new byte[255];

		/// <summary>
		/// Returns without sending, and keeps the first-write flag set, until components are
		/// registered. After that it sends on force, on the first write, or on a changed value.
		/// </summary>
		public void write_wrench(Wrench value, bool force = false)
		{
			if (!m_client.ComponentsRegistered)
				return;
			if (force || value != previous_value_wrench || wrench_first_write)
			{
				wrench_first_write = false;
				int alloc_size = xde_wrenchd.size(ref value);
				if (clone_wrench.Length < alloc_size)
					clone_wrench = new byte[alloc_size];
				xde_wrenchd.serialize(clone_wrench, value, 0);
				// Decoding the freshly encoded bytes sets the baseline for the next comparison.
				xde_wrenchd.deserialize(clone_wrench, ref previous_value_wrench, 0);

				m_client.XsmClient.send_subscribe(subscription_key_wrench, value);
			}
		}

		//bool: disable
		public async Task<bool> call_disableAsync()
		{
			// Started and ended events bracket the await. If call_operation throws,
			// onOperationEnded is not raised.
			m_client.onOperationStarted.Invoke("disable");
			var retval = await m_client.XsmClient.call_operation<bool>(op_key_disable);
			m_client.onOperationEnded.Invoke("disable");
			return retval;
		}

		//bool: enable
		public async Task<bool> call_enableAsync()
		{
			m_client.onOperationStarted.Invoke("enable");
			// Unlike CartesianSlidingModeControl's enable, this call sends no argument; disabling
			// goes through the separate disable key.
			var retval = await m_client.XsmClient.call_operation<bool>(op_key_enable);
			m_client.onOperationEnded.Invoke("enable");
			return retval;
		}

		//bool: enabled
		public async Task<bool> call_enabledAsync()
		{
			m_client.onOperationStarted.Invoke("enabled");
			var retval = await m_client.XsmClient.call_operation<bool>(op_key_enabled);
			m_client.onOperationEnded.Invoke("enabled");
			return retval;
		}

	}
}
