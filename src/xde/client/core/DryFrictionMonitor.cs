/*
 * Mirrors a remote dry-friction monitor on the client. It encodes and decodes a keyed map that
 * holds its component data and a reference to a DryFrictionController, and it keeps the latest
 * applied effort published by the remote side. deserialize stores the controller id,
 * setup_references resolves it to the controller object, and update_state decodes each published
 * update so that read_applied_effort can return it. The map carries no parameters and no
 * sub-components.
 */
using System.Collections.Generic;
using xde.client;
using xde.client.utils;
using xde_types;
using xsm.serialization.msgpack;

namespace xde.client.core
{
	public class DryFrictionMonitor : IClientComponent
	{
		
		// references
		public 	DryFrictionController	controller;

		protected long m_id;
		
		protected XdeClient m_client;
		protected int m_client_id;

	    public long getId()
	    {
	        return m_id;
	    }
	    public int getClientId()
	    {
	        return m_client_id;
	    }
	    public void setClientId(int id)
	    {
	        m_client_id = id;
	    }
	    public static string Type
	    {
	        get
	        {
	            return "core/DryFrictionMonitor";
	        }
	    }
	    public virtual string getType()
	    {
	        return Type;
	    }
	    public void FillComponentData(xde_types.component_data data)
	    {
	        m_xsm_component_data = data;
	    }

		/// <summary>
		/// Controller id stored by deserialize, -1 until set. serialize writes the id of controller
		/// instead, so it writes -1 until setup_references has run.
		/// </summary>
		public long m_controller_id = -1;
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
	    public DryFrictionMonitor(XdeClient client, long id)
	    {
	        m_client = client;
	        m_id = id;

	        controller = null;
	    }
	    
	    public virtual List<IClientComponent> getSubComponents()
	    {
	        return new List<IClientComponent>();
	    }
	    public virtual List<string> getSubComponentsEntities() {
	        return new List<string>();
	    }

	    /// <summary>
	    /// Sums the same five top-level entries that serialize writes, ending with an empty
	    /// parameters map; keep it in step with serialize and deserialize.
	    /// </summary>
	    public virtual int size()
	    {
			var size = 0;
			
			size += xsm_headers.headerSize3(5);

			string _key = "component_data";
			size += xde_string.size(ref _key);
			size += xde_component_data.size(ref this.m_xsm_component_data);

			_key = "parent";
			size += xde_string.size(ref _key);
			size += xsm_headers.headerSize3(0);

			_key = "references";
			size += xde_string.size(ref _key);
			size += xsm_headers.headerSize3(1);

			_key = "controller";
			size += xde_string.size(ref _key);
			long _controller_id = this.controller == null ? -1 : this.controller.getId();
			size += xde_ref.size(ref _controller_id);

			_key = "sub_components";
			size += xde_string.size(ref _key);
			size += xsm_headers.headerSize3(0);

			_key = "parameters";
			size += xde_string.size(ref _key);
			size += xsm_headers.headerSize3(0);

	        return size;
		}
		/// <summary>
		/// Returns the bytes written from offset; dest must have room for size() bytes there.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
	    {
			var size = offset;

			size += xsm_headers.serializeMapHeader(dest, 5, size);

			size += xde_string.serialize(dest, "component_data", size);
			size += xde_component_data.serialize(dest, this.m_xsm_component_data, size);

			size += xde_string.serialize(dest, "parent", size);
			size += xsm_headers.serializeMapHeader(dest, 0, size);

			size += xde_string.serialize(dest, "references", size);
			size += xsm_headers.serializeMapHeader(dest, 1, size);

			size += xde_string.serialize(dest, "controller", size);
			long _controller_id = this.controller == null ? -1 : this.controller.getId();
			size += xde_ref.serialize(dest, _controller_id, size);

			size += xde_string.serialize(dest, "sub_components", size);
			size += xsm_headers.serializeMapHeader(dest, 0, size);

			size += xde_string.serialize(dest, "parameters", size);
			size += xsm_headers.serializeMapHeader(dest, 0, size);

	        return size - offset;
		}
	    /// <summary>
	    /// Reads entries in serialize's fixed order without checking keys or counts, and returns
	    /// the bytes consumed from offset.
	    /// </summary>
	    public virtual int deserialize(byte[] src, int offset)
	    {
			var size = offset;
			int _header_size = 0;

			string _key = "";

			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);

			// component_data
			size += xde_string.deserialize(src, ref _key, size);
			size += xde_component_data.deserialize(src, ref this.m_xsm_component_data, size);

			// parent
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);

			// references
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);
			string _xsm_key = "";

			size += xde_string.deserialize(src, ref _xsm_key, size);
			// Only the id is stored; controller keeps its current value until setup_references
			// runs.
			size += xde_ref.deserialize(src, ref this.m_controller_id, size);

			// sub_components
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);

			// parameters
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);

	        return size - offset;
	    }
	    /// <summary>
	    /// Call after deserialize; the cast throws if the component found for m_controller_id is
	    /// not a DryFrictionController.
	    /// </summary>
	    public virtual void setup_references()
	    {
			this.controller = (DryFrictionController)m_client.getComponent(this.m_controller_id);
	    }

	    /// <summary>
	    /// Decodes one update at offset: an array header, whose count is discarded, followed by a
	    /// double that becomes the applied effort. Returns the bytes consumed.
	    /// </summary>
	    public virtual int update_state(byte[] buffer, int offset)
	    {
			var size = 0;
			int _header_size = 0;
			size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref _header_size);

			size += xde_double.deserialize(buffer, ref this.m_published_applied_effort, offset + size);

			return size;
	    }

		private bool new_published = false;
		public bool Published
		{
			get
			{
				return new_published;
			}
			set
			{
				new_published = value;
			}
		}
	    // publisher methods
	    private double m_published_applied_effort = xde_double.default_value();
		/// <summary>
		/// Copies the effort from the last update_state, or the library default if no update has
		/// arrived yet.
		/// </summary>
		public void read_applied_effort(ref double value)
		{
			value = m_published_applied_effort;
		}
		

	}
}
