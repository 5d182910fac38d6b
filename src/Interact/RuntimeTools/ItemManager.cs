/*
 * Keeps a list of Items, each a header plus an ordered list of label and value pairs. Every change
 * is reported both to an optional XdeModeManager and to four events. CreateItem, FetchItem,
 * FinishItem and DeleteItem change the stored list where they need to, call the mode manager first
 * and raise the event last. The Active methods only raise the event, leaving the list and the mode
 * manager untouched. Stored items are matched by header equality when fetched but by Item equality
 * when deleted.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.RuntimeTools
{
	//============================================================================================================
	//============================================================================================================

	internal class Item : IEnumerable<DataItem>, System.Collections.IEnumerable
	{
        //////////////////////////////////////////////////
        // Attributes
        public HeaderItem Header
        {
            get;
            // Only subclasses can swap the header or the data list. The list returned by
            // DataSegment can still be edited directly, outside SetData's one-entry-per-label
            // rule.
            protected set;
        }

        public List<DataItem> DataSegment
        {
            get;
            protected set;
        }

        //////////////////////////////////////////////////
        // Methods
        public Item(int p_id, int p_author, int p_type)
        {
            Header = new HeaderItem
            {
                m_id = p_id,
                m_author = p_author,
                m_type = p_type
            };

            DataSegment = new List<DataItem>();
        }

        /// <summary>
        /// The given header is stored as is; the data list always starts empty.
        /// </summary>
        public Item(HeaderItem p_header)
        {
            Header = p_header;
            DataSegment = new List<DataItem>();
        }

        /// <summary>
        /// Labels are unique within the segment: an existing label has its value replaced,
        /// otherwise a new entry is appended. A null label throws inside the lookup.
        /// </summary>
        public void SetData(string p_label, object p_obj)
        {
            // A null p_label matches nothing, since Equals on a stored string returns false for
            // null. Each such call therefore appends a new entry with a null label, and later
            // lookups that reach that entry throw NullReferenceException.
            DataItem l_data = DataSegment.FirstOrDefault(p_d => p_d.m_label.Equals(p_label));

            if (l_data == null)
            {
                l_data = new DataItem();
                DataSegment.Add(l_data);
            }

            l_data.m_label = p_label;
            l_data.m_obj = p_obj;
        }

        /// <summary>
        /// Removes only the first entry with that label and reports whether one existed; false
        /// leaves the list unchanged.
        /// </summary>
        public bool RemoveData(string p_label)
        {
            DataItem l_data = DataSegment.FirstOrDefault(p_d => p_d.m_label.Equals(p_label));

            if (l_data != null)
            {
                DataSegment.Remove(l_data);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Overwrites the values of labels that already exist here. Labels present only in p_item
        /// are added only when p_force is true.
        /// </summary>
        public void Copy(Item p_item, bool p_force = false)
        {
            // For example, this item holds a=1, b=2 and p_item holds b=5, c=7. Without p_force the
            // result is a=1, b=5; with it, a=1, b=5, c=7. Values are assigned as object
            // references, so both items then hold the same objects.
            foreach (DataItem i_data in p_item)
            {
                DataItem l_data = DataSegment.FirstOrDefault(d => d.m_label.Equals(i_data.m_label));

                if (l_data == null)
                {
                    if (p_force)
                    {
                        l_data = new DataItem{m_label = i_data.m_label, m_obj = i_data.m_obj};
                        DataSegment.Add(l_data);
                    }
                }
                else
                {
                    l_data.m_obj = i_data.m_obj;
                }
            }
        }

        /// <summary>
        /// Enumerates DataSegment directly. A SetData or RemoveData call that adds or removes an
        /// entry inside a foreach over this item throws InvalidOperationException.
        /// </summary>
        public IEnumerator<DataItem> GetEnumerator()
        {
            return DataSegment.GetEnumerator();
        }
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public DataItem FindData(string p_label)
        {
            return DataSegment.FirstOrDefault(d => d.m_label.Equals(p_label));
        }
    }

    //************************************************************************************************************
    //************************************************************************************************************

    internal class DataItem
    {
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Attributes
        public string m_label;
        public object m_obj;
    }

    internal class ItemManager
    {
        //////////////////////////////////////////////////
        // Attributes
        protected List<Item> m_items;

        /// <summary>
        /// Null after the parameterless constructor. Every forwarding call checks for it, so the
        /// manager then reports through events alone.
        /// </summary>
        public XdeModeManager ModeManager
        {
            get;
            protected set;
        }

        //////////////////////////////////////////////////
        // Events
        public event ItemEventHandler ItemCreated;

        public event ItemEventHandler ItemUpdated;

        public event ItemEventHandler ItemFinished;

        public event ItemEventHandler ItemDeleted;

        //////////////////////////////////////////////////
        // Methods
        public ItemManager()
        {
            ModeManager = null;
            m_items = new List<Item>();
        }

        public ItemManager(XdeModeManager p_modeManager)
        {
            ModeManager = p_modeManager;
            m_items = new List<Item>();
        }

        /// <summary>
        /// There is no duplicate check: adding the same item twice stores two entries, and
        /// DeleteItem must then be called once per entry.
        /// </summary>
        public virtual void CreateItem(Item p_item)
        {
            if (ModeManager != null)
            {
                ModeManager.RegisterItem(p_item);
            }
            m_items.Add(p_item);
            ItemCreated?.Invoke(this, new ItemEvent(p_item));
        }

        /// <summary>
        /// Raises ItemCreated for an item that is neither added to the list nor registered, so
        /// listeners can see items the manager does not hold.
        /// </summary>
        public virtual void ActiveCreateItem(Item p_item)
        {
            ItemCreated?.Invoke(this, new ItemEvent(p_item));
        }

        public virtual void ActiveUpdateItem(Item p_item)
        {
            ItemUpdated?.Invoke(this, new ItemEvent(p_item));
        }

        public virtual void ActiveFinishItem(Item p_item)
        {
            ItemFinished?.Invoke(this, new ItemEvent(p_item));
        }

        public virtual void ActiveDeleteItem(Item p_item)
        {
            ItemDeleted?.Invoke(this, new ItemEvent(p_item));
        }

        /// <summary>
        /// The stored item is found by header equality, not by reference. Its data is merged with
        /// force, and the mode manager is given every label of the merged item. The event carries
        /// the incoming item, not the stored one.
        /// </summary>
        public virtual Item FetchItem(Item p_item)
        {
            // For example, the stored item has labels a, b and the incoming one has b, c. After
            // the forced copy the stored item holds a, b, c, and that full list goes to UpdateItem
            // along with the incoming item.
            Item l_item = m_items.FirstOrDefault(p_i => p_i.Header.Equals(p_item.Header));

            if (l_item != null)
            {
                l_item.Copy(p_item, p_force: true);

                List<string> l_labels = new List<string>();

                foreach (DataItem l_data in l_item.DataSegment)
                {
                    l_labels.Add(l_data.m_label);
                }

                if (ModeManager != null)
                {
                    ModeManager.UpdateItem(p_item, l_labels);
                }

                ItemUpdated?.Invoke(this, new ItemEvent(p_item));

                return l_item;
            }

            // With no match, nothing is merged, the mode manager is not called and no event fires.
            return null;
        }

        /// <summary>
        /// Unlike DeleteItem, this does not check that the item is stored; any item, even one never
        /// created, is passed on and announced.
        /// </summary>
        public virtual void FinishItem(Item p_item)
        {
            if (ModeManager != null)
            {
                ModeManager.FinishedItem(p_item);
            }
            ItemFinished?.Invoke(this, new ItemEvent(p_item));
        }

        /// <summary>
        /// Removal goes through Item's Equals, which Item leaves as reference equality. A different
        /// object with an equal header is not found here, even though FetchItem would match it.
        /// </summary>
        public virtual void DeleteItem(Item p_item)
        {
            // The mode manager and the listeners are notified only when the item was actually in
            // the list.
            if ((p_item != null) && (m_items.Remove(p_item) == true))
            {
                if (ModeManager != null)
                {
                    ModeManager.DeletedItem(p_item);
                }

                ItemDeleted?.Invoke(this, new ItemEvent(p_item));
            }
        }

        public virtual void DeleteAllItems()
        {
            // Both constructors set m_items, so this only guards a subclass that has cleared the
            // field.
            if (m_items == null)
            {
                return;
            }

            // Iterates backwards because DeleteItem removes entries from m_items.
            for (int l_i = (m_items.Count - 1); l_i >= 0; --l_i)
            {
                // For stored items A, B, C the deletion events fire for C, then B, then A.
                DeleteItem(p_item: m_items[l_i]);
            }
        }

        //////////////////////////////////////////////////
        // Inner classes

        public class ItemEvent : System.EventArgs
        {
            //////////////////////////////////////////////
            // Attributes
            public Item Item
            {
                // Get-only and set by the constructor, so a handler cannot swap the item the event
                // carries.
                get;
            }

            //////////////////////////////////////////////
            // Methods
            public ItemEvent(Item p_item)
            {
                this.Item = p_item;
            }
        }

        /// <summary>
        /// Handlers receive the raising manager as p_sender.
        /// </summary>
        public delegate void ItemEventHandler(object p_sender, ItemEvent p_args);
    }
}
