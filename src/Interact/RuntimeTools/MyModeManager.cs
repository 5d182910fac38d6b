/*
 * Items are copied between peers over RPC. The sender announces an item's header, sends each
 * labeled value through an RPC chosen by the value's runtime type, and then sends a completion
 * call. The receiver keeps an Item per header, fills it as values arrive, and on completion passes
 * it to the ItemManager registered for that item's type. The handlers are bound only once the RPC
 * API reports Ready. A receiver must get LS_SendItem for a header before any data, finish or
 * delete call for it, because those handlers drop calls whose header is unknown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XdeNetwork;

namespace Interact.RuntimeTools
{
	public class MyModeManager : MonoBehaviour
	{
		/// <summary>
		/// Fetched in Start. The client methods call through it, so they must not run before Start.
		/// </summary>
		private XdeRPCApi m_rpcApi;

		/// <summary>
		/// Items received from peers. Every handler builds a new HeaderItem from the three ints, so
		/// lookups depend on how HeaderItem compares equal.
		/// </summary>
		private Dictionary<HeaderItem, Item> m_items;

		/// <summary>
		/// Managers keyed by item type. RegisterManager keeps the first manager given for a type.
		/// </summary>
		private Dictionary<int, ItemManager> m_managers;

		private void Awake()
		{
			if (m_items == null)
				m_items = new Dictionary<HeaderItem, Item>();
			
			if (m_managers == null)
				m_managers = new Dictionary<int, ItemManager>();
		}
		
		private void Start()
		{
			m_rpcApi = GetComponent<XdeRPCApi>();

			StartCoroutine(WaitAndBind());
		}

		/// <summary>
		/// Yields one frame at a time until Ready is true, and only then binds the handlers.
		/// </summary>
		private IEnumerator WaitAndBind()
		{
			while (!m_rpcApi.Ready)
				yield return null;
		
			BindModeManager();
		}

		/// <summary>
		/// Each bind is awaited before the next one starts. The RPC names must match the strings
		/// passed to CallRPC, and the generic arguments must match each handler's parameter types.
		/// </summary>
		private async void BindModeManager()
		{
			await m_rpcApi.BindRPCAsync<int, int, int>("LS_SendItem", SendItem);
			
			await m_rpcApi.BindRPCAsync<int, int, int, string, int>("LS_SendInt", SendInt);
			await m_rpcApi.BindRPCAsync<int, int, int, string, float>("LS_SendFloat", SendFloat);
			await m_rpcApi.BindRPCAsync<int, int, int, string, string>("LS_SendString", SendString);
			await m_rpcApi.BindRPCAsync<int, int, int, string, Vector2>("LS_SendVector2", SendVector2);
			await m_rpcApi.BindRPCAsync<int, int, int, string, Vector3>("LS_SendVector3", SendVector3);
			
			await m_rpcApi.BindRPCAsync<int, int, int, int>("LS_FinishedItem", FinishedItem);
			await m_rpcApi.BindRPCAsync<int, int, int, int>("LS_DeletedItem", DeletedItem);
		}

		#region CLIENT METHODS

		/// <summary>
		/// The header goes first so the receiver creates the Item. Then one typed call is sent per
		/// DataItem, and then a finish call with selector 0, so the receiver's manager runs its
		/// create step.
		/// </summary>
		internal void RegisterItem(Item p_item)
		{
			m_rpcApi.CallRPC("LS_SendItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type);
			
			foreach (DataItem d in p_item)
				SendGenData(p_item.Header, d);

			m_rpcApi.CallRPC("LS_FinishedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 0);
		}

		/// <summary>
		/// Resends only the values whose label is in p_attrs, followed by finish selector 1. For
		/// example, with labels "color" and "size" and p_attrs {"color"}, only "color" is sent. No
		/// header is sent, so the receiver must already hold the item.
		/// </summary>
		internal void UpdateItem(Item p_item, IEnumerable<string> p_attrs) 
		{
			foreach (DataItem d in p_item.DataSegment.Where(p_d => p_attrs.Contains(p_d.m_label)))
				SendGenData(p_item.Header, d);

			m_rpcApi.CallRPC("LS_FinishedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 1);
		}

		/// <summary>
		/// Issues a single call. The receiving DeletedItem reads only the first three ints.
		/// </summary>
		internal void DeletedItem(Item p_item) 
		{
			m_rpcApi.CallRPC("LS_DeletedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 1);
		}

		#endregion

		#region SERVER METHODS

		public bool HasManager(int p_type)
		{
			return m_managers.ContainsKey(p_type);
		}

		/// <summary>
		/// A second registration for a type that is already present is ignored without notice.
		/// </summary>
		internal void RegisterManager(ItemManager p_manager, int p_type)
		{
			if (!HasManager(p_type))
				m_managers.Add(p_type, p_manager);
		}

		/// <summary>
		/// Returns null for an unknown type. The RPC handlers use that null to skip the call.
		/// </summary>
		internal ItemManager GetManager(int p_type)
		{
			if (m_managers.ContainsKey(p_type))
				return m_managers[p_type];
			return null;
		}

		/// <summary>
		/// Returns early when the header was never announced or no manager handles the type.
		/// Otherwise p_wichone selects the manager step: 0 create, 1 update, 2 finish. Any other
		/// value does nothing.
		/// </summary>
		[XdeRPC]
		public void FinishedItem(int p_id, int p_author, int p_type, int p_wichone) 
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			Item item = FindItem(header);

			ItemManager manager = GetManager(p_type);
			if (manager == null || item == null)
				return;
			
			if (p_wichone == 0)
				manager.ActiveCreateItem(item);
			else if (p_wichone == 1)
				manager.ActiveUpdateItem(item);
			else if (p_wichone == 2)
				manager.ActiveFinishItem(item);
		}

		/// <summary>
		/// Hands the item to its manager. The item is not removed from m_items.
		/// </summary>
		[XdeRPC]
		public void DeletedItem(int p_id, int p_author, int p_type, int p_wichone) 
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			Item item = FindItem(header);

			ItemManager manager = GetManager(p_type);
			if (manager == null || item == null)
				return;

			manager.ActiveDeleteItem(item);
		}

		/// <summary>
		/// Dispatch uses the exact runtime type of m_obj, so a derived or unlisted type such as
		/// double is logged and not sent. m_obj must be non-null because GetType is called on it.
		/// </summary>
		internal void SendGenData(HeaderItem p_item, DataItem p_datas)
		{
			System.Type t = p_datas.m_obj.GetType(); 
			if (t == typeof(int))
				m_rpcApi.CallRPC("LS_SendInt", true, p_item.m_id, p_item.m_author, p_item.m_type, 
				                 p_datas.m_label, (int) p_datas.m_obj);

			else if (t == typeof(float))
				m_rpcApi.CallRPC("LS_SendFloat", true, p_item.m_id, p_item.m_author, p_item.m_type, 
				                 p_datas.m_label, (float) p_datas.m_obj);

			else if (t == typeof(string))
				m_rpcApi.CallRPC("LS_SendString", true, p_item.m_id, p_item.m_author, p_item.m_type, 
				                 p_datas.m_label, (string) p_datas.m_obj);

			else if (t == typeof(Vector2))
				m_rpcApi.CallRPC("LS_SendVector2", true, p_item.m_id, p_item.m_author, p_item.m_type, 
				                 p_datas.m_label, (Vector2) p_datas.m_obj);

			else if (t == typeof(Vector3))
				m_rpcApi.CallRPC("LS_SendVector3", true, p_item.m_id, p_item.m_author, p_item.m_type,
				                 p_datas.m_label, (Vector3) p_datas.m_obj);

			else
				Debug.LogError("Can't serialize data type : " + t);
		}

		/// <summary>
		/// Creates an empty Item once per header. A repeated announcement keeps the existing item
		/// and its data.
		/// </summary>
		[XdeRPC]
		public void SendItem(int p_id, int p_author, int p_type)
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			if (!m_items.ContainsKey(header))
				m_items.Add(header, new Item(header));
		}

		[XdeRPC]
		public void SendData(int p_id, int p_author, int p_type, string p_label, object p_obj)
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			
			Item item = FindItem(header);
			if (item != null)
				item.SetData(p_label, p_obj);
		}

		/// <summary>
		/// Each typed handler is the target of the matching LS_Send RPC. Values for a header that
		/// was never announced are dropped.
		/// </summary>
		[XdeRPC]
		public void SendInt(int p_id, int p_author, int p_type, string p_label, int p_obj)
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			
			Item item = FindItem(header);
			if (item != null)
				item.SetData(p_label, p_obj);
		}

		[XdeRPC]
		public void SendFloat(int p_id, int p_author, int p_type, string p_label, float p_obj)
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			
			Item item = FindItem(header);
			if (item != null)
				item.SetData(p_label, p_obj);
		}

		[XdeRPC]
		public void SendString(int p_id, int p_author, int p_type, string p_label, string p_obj)
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			
			Item item = FindItem(header);
			if (item != null)
				item.SetData(p_label, p_obj);
		}

		[XdeRPC]
		public void SendVector2(int p_id, int p_author, int p_type, string p_label, Vector2 p_obj)
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			
			Item item = FindItem(header);
			if (item != null)
				item.SetData(p_label, p_obj);
		}

		[XdeRPC]
		public void SendVector3(int p_id, int p_author, int p_type, string p_label, Vector3 p_obj)
		{
			HeaderItem header = CreateHeader(p_id, p_author, p_type);
			
			Item item = FindItem(header);
			if (item != null)
				item.SetData(p_label, p_obj);
		}
		#endregion

		#region COMMON METHODS

		internal HeaderItem CreateHeader(int p_id, int p_author, int p_type)
		{
			return new HeaderItem {
				m_id = p_id,
				m_author = p_author,
				m_type = p_type
			};
		}
		
		/// <summary>
		/// TryGetValue leaves item as null when the header is absent, and that is what the handlers
		/// test for.
		/// </summary>
		internal Item FindItem(HeaderItem p_header)
		{
			m_items.TryGetValue(p_header, out var item);
			return item;
		}
		#endregion
	}
}
