/*
 * Keeps items in sync with remote peers over an RPC API. A local change is pushed as a header
 * call, one typed call per data field and a closing call; incoming calls rebuild the items in a
 * dictionary keyed by header. Items are identified by id, author and type, and the type also picks
 * which registered ItemManager is told an item was created, updated, finished or deleted. Binding
 * waits in a coroutine until the API is ready; data for a header that SendItem has not stored yet
 * is dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using XdeNetwork;

namespace Interact.RuntimeTools
{
    public class XdeModeManager : MonoBehaviour
    {
        // =========================================================================================
        #region INTERFACE ===========================================================================

        [SerializeField] private XdeNetwork.XdeRPCApi m_rpcApi = null;

        /// <summary>
        /// Items received from peers, keyed by header; filled only by SendItem.
        /// </summary>
        Dictionary<HeaderItem, Item> m_items = null;
        /// <summary>
        /// One manager per item type; the first registration for a type wins and later ones are
        /// ignored.
        /// </summary>
        Dictionary<int, ItemManager> m_managers = null;

        #endregion Interface ========================================================================
        // =========================================================================================
        #region MONO ================================================================================

        void Awake()
        {
            // Null checks keep any dictionary already assigned before Awake.
            if (m_items == null)
            {
                m_items = new Dictionary<HeaderItem, Item>();
            }

            if (m_managers == null)
            {
                m_managers = new Dictionary<int, ItemManager>();
            }
        }

        void Start()
        {
            StartCoroutine(WaitAndBind());
        }

        #endregion Mono =============================================================================
        // =========================================================================================
        #region PROCESS =============================================================================

        private IEnumerator WaitAndBind()
        {
            // Polls once per frame until the API reports Ready, so no bind call is made before
            // that.
            while (!m_rpcApi.Ready)
            {
                yield return null;
            }

            BindModeManager();
        }

        /// <summary>
        /// async void lets the coroutine start it without awaiting; each handler is bound in turn,
        /// the next only after the previous bind completes.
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

        internal void RegisterItem(Item p_item)
        {
            // Order matters on the receiving side: the header call creates the item, the data
            // calls fill it, and the closing call with code 0 tells the manager it was created.
            m_rpcApi.CallRPC<int, int, int>("LS_SendItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type);
            foreach (DataItem l_data in p_item)
            {
                SendGenData(p_item.Header, l_data);
            }
            m_rpcApi.CallRPC<int, int, int, int>("LS_FinishedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 0);
        }

        internal void UpdateItem(Item p_item, IEnumerable<string> p_attrs)
        {
            // Only fields whose label is in p_attrs are sent; e.g. with labels pos, color and size
            // and p_attrs holding only color, just color goes out, followed by code 1 for update.
            var l_data = from d in p_item.DataSegment where p_attrs.Contains(d.m_label) select d;
            foreach (DataItem d in l_data)
            {
                SendGenData(p_item.Header, d);
            }
            m_rpcApi.CallRPC<int, int, int, int>("LS_FinishedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 1);
        }

        internal void FinishedItem(Item p_item)
        {
            // Sends no data, only code 2, so peers mark the item finished with whatever data they
            // already hold.
            m_rpcApi.CallRPC<int, int, int, int>("LS_FinishedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 2);
        }

        internal void DeletedItem(Item p_item)
        {
            // The trailing 1 is not read by the receiving DeletedItem handler.
            m_rpcApi.CallRPC<int, int, int, int>("LS_DeletedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 1);
        }

        public bool HasManager(int p_type)
        {
            return m_managers.ContainsKey(p_type);
        }

        internal void RegisterManager(ItemManager p_manager, int p_type)
        {
            if (!HasManager(p_type))
            {
                m_managers.Add(p_type, p_manager);
            }
        }

        internal ItemManager GetManager(int p_type)
        {
            // Returns null for an unregistered type, which the handlers below treat as nothing to
            // notify.
            return m_managers.ContainsKey(p_type) ? m_managers[p_type] : null;
        }

        [XdeRPC]
        public void FinishedItem(int p_id, int p_author, int p_type, int p_wichone)
        {
            // A new header is built from the three values and used as the lookup key into m_items.
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            ItemManager l_manager = GetManager(p_type);
            // Without a manager for this type the notification is ignored; l_item itself may be
            // null here when no matching SendItem arrived first.
            if (l_manager == null)
            {
                return;
            }
            // 0, 1 and 2 match the codes sent by RegisterItem, UpdateItem and FinishedItem; any
            // other value does nothing.
            if (p_wichone == 0)
            {
                l_manager.ActiveCreateItem(l_item);
            }
            else if (p_wichone == 1)
            {
                l_manager.ActiveUpdateItem(l_item);
            }
            else if (p_wichone == 2)
            {
                l_manager.ActiveFinishItem(l_item);
            }
        }

        [XdeRPC]
        public void DeletedItem(int p_id, int p_author, int p_type, int p_wichone)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            ItemManager l_manager = GetManager(p_type);
            l_manager?.ActiveDeleteItem(l_item);
        }

        internal void SendGenData(HeaderItem p_item, DataItem p_datas)
        {
            // The runtime type must equal one of five types exactly; e.g. a double or a Color
            // falls through to the error log and that field is not sent, while the other fields
            // and the closing call still go out.
            var l_type = p_datas.m_obj.GetType();
            if (l_type == typeof(int))
            {
                m_rpcApi.CallRPC<int, int, int, string, int>("LS_SendInt", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (int)p_datas.m_obj);
            }
            else if (l_type == typeof(float))
            {
                m_rpcApi.CallRPC<int, int, int, string, float>("LS_SendFloat", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (float)p_datas.m_obj);
            }
            else if (l_type == typeof(string))
            {
                m_rpcApi.CallRPC<int, int, int, string, string>("LS_SendString", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (string)p_datas.m_obj);
            }
            else if (l_type == typeof(Vector2))
            {
                m_rpcApi.CallRPC<int, int, int, string, Vector2>("LS_SendVector2", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (Vector2)p_datas.m_obj);
            }
            else if (l_type == typeof(Vector3))
            {
                m_rpcApi.CallRPC<int, int, int, string, Vector3>("LS_SendVector3", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (Vector3)p_datas.m_obj);
            }
            else
            {
                Debug.LogError("Can't serialize data type : " + l_type);
            }
        }

        [XdeRPC]
        public void SendItem(int p_id, int p_author, int p_type)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            // Dictionary.Add throws ArgumentException if an item with an equal header is already
            // stored.
            m_items.Add(l_header, new Item(l_header));
        }

        [XdeRPC]
        public void SendData(int p_id, int p_author, int p_type, string p_label, object p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            // Data for a header with no stored item is silently dropped.
            l_item?.SetData(p_label, p_obj);
        }

        [XdeRPC]
        public void SendInt(int p_id, int p_author, int p_type, string p_label, int p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            l_item?.SetData(p_label, p_obj);
        }

        [XdeRPC]
        public void SendFloat(int p_id, int p_author, int p_type, string p_label, float p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            l_item?.SetData(p_label, p_obj);
        }

        [XdeRPC]
        public void SendString(int p_id, int p_author, int p_type, string p_label, string p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            l_item?.SetData(p_label, p_obj);
        }

        [XdeRPC]
        public void SendVector2(int p_id, int p_author, int p_type, string p_label, Vector2 p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            l_item?.SetData(p_label, p_obj);
        }

        [XdeRPC]
        public void SendVector3(int p_id, int p_author, int p_type, string p_label, Vector3 p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            l_item?.SetData(p_label, p_obj);
        }

        internal HeaderItem CreateHeader(int p_id, int p_author, int p_type)
        {
            return new HeaderItem()
            {
                m_id = p_id,
                m_author = p_author,
                m_type = p_type
            };
        }

        internal Item FindItem(HeaderItem p_header)
        {
            // TryGetValue leaves l_item null when the header is not found.
            m_items.TryGetValue(p_header, out Item  l_item);
            return l_item;
        }

        #endregion Process ==========================================================================
    }
}
