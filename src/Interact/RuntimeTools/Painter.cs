/*
 * Turns local brush input into network items and redraws strokes that other clients author.
 * CreateLine opens a stroke in PaintingService and announces it with its first point. AddToLine
 * stores points and sends them in batches of ten. EndLine sends the remaining points and a finish
 * item, then closes the stroke. Events from the ItemManager are filtered by author id, so only
 * strokes from other clients are drawn here, through the same PaintingService. Calls must run in
 * the order CreateLine, AddToLine, EndLine, because the service holds only one open line at a
 * time.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using XdeNetwork;

namespace Interact.RuntimeTools
{
    public class Painter
    {
        private readonly ItemManager m_itemManager;
        private readonly PaintingService m_paintingService;
        /// <summary>
        /// True from CreateLine until EndLine; a finished stroke from another client also sets it
        /// back to false.
        /// </summary>
        public bool IsPainting {
            get; private set;
        }

        public Painter(XdeModeManager p_modeManager, PaintingService p_paintingService)
        {
            IsPainting = false;
            m_paintingService = p_paintingService;
            m_itemManager = new ItemManager(p_modeManager);
            m_itemManager.ModeManager.RegisterManager(m_itemManager, 1);
            // These handlers are subscribed once and never removed; the deleted handler does
            // nothing.
            m_itemManager.ItemCreated += OnLineCreated;
            m_itemManager.ItemUpdated += OnLineUpdated;
            m_itemManager.ItemDeleted += OnLineDeleted;
            m_itemManager.ItemFinished += OnLineFinished;
        }
        
        public void CreateLine(Vector3 p_startingPoint)
        {
            IsPainting = true;
            m_paintingService.CreateLine(p_startingPoint);
            // The item takes the current line number; "pos0" holds the starting point, which
            // OnLineCreated reads back as DataSegment[0] on the receiving side.
            Item l_item = GenerateItem(m_paintingService.LineNumber);
            l_item.SetData("pos0", m_paintingService.GetLinePoint(0));
            m_itemManager.CreateItem(l_item);
        }
        
        public void AddToLine(Vector3 p_point)
        {
            try
            {
                // TryAddPoint returns false for a point that comes too soon or lies too close. It
                // throws for a point that lies too far, and the catch below turns that into
                // EndLine.
                if (m_paintingService.TryAddPoint(p_point))
                {
                    // LineSize counts the starting point, so at LineSize 10 the loop sends indices
                    // 0 to 9 (index 0 is sent again), and at 20 it sends 10 to 19.
                    if (m_paintingService.LineSize % 10 == 0)
                    {
                        int l_i = 0;

                        Item l_item = GenerateItem(m_paintingService.LineNumber);
                        for (; l_i < 10; l_i++)
                        {
                            int l_index = m_paintingService.LineSize - 10 + l_i;
                            Vector3 l_pos = m_paintingService.GetLinePoint(l_index);
                            l_item.SetData("pos" + l_index, l_pos);
                        }
                        
                        // Points added after the last multiple of ten are sent by EndLine.
                        m_itemManager.FetchItem(l_item);
                    }
                }
            }
            catch (Exception)
            {
                EndLine(); //Points are out of threshold.
            }
        }
        
        public void EndLine()
        {
            // Example: at LineSize 23 this sends indices 20 to 22.
            if (m_paintingService.LineSize % 10 != 0)
            {
                Item l_points = GenerateItem(m_paintingService.LineNumber);
                for (int l_i = m_paintingService.LineSize - m_paintingService.LineSize % 10; l_i < m_paintingService.LineSize; l_i++)
                {
                    l_points.SetData("pos" + l_i, m_paintingService.GetLinePoint(l_i));
                }
                m_itemManager.FetchItem(l_points);
            }
            // The finish item carries no points; receivers close their copy of the stroke on it in
            // OnLineFinished.
            Item l_item = GenerateItem(m_paintingService.LineNumber);
            m_itemManager.FinishItem(l_item);
            // This advances LineNumber, so it must come after both items above, which are keyed by
            // the current number.
            m_paintingService.EndLine();
            IsPainting = false;
        }
        
        public void CleanAllPaintings()
        {
            m_itemManager.DeleteAllItems();
            m_paintingService.DeleteAllLines();
        }

        /// <summary>
        /// Builds an item header from the current line number and this client's author id.
        /// </summary>
        private Item GenerateItem(int p_id)
        {
            int l_id = -1;
            var l_settings = ClientSettings.getClientSettings();
            // The author id is the number the client id ends with (player_12 gives 12). TryParse
            // leaves it at 0 when the id does not end with a digit.
            int.TryParse(Regex.Match(l_settings.desc.id, @"\d+$").Value, out l_id);
            return new Item(m_paintingService.LineNumber, l_id , 1);
        }
        
        private void OnLineCreated(object p_sender, ItemManager.ItemEvent p_args)
        {
            var l_settings = ClientSettings.getClientSettings();
            // Events are echoed back to their sender, so strokes authored by this client are
            // skipped to avoid drawing them twice. int.Parse throws here when the id does not end
            // with a digit.
            int l_id = int.Parse(Regex.Match(l_settings.desc.id, @"\d+$").Value);

            if (p_args.Item.Header.m_author != l_id)
            {
                // The first data entry is the starting point sent by CreateLine.
                m_paintingService.CreateLine((Vector3)p_args.Item.DataSegment[0].m_obj);
            }
        }
        private void OnLineUpdated(object p_sender, ItemManager.ItemEvent p_args)
        {
            var l_settings = ClientSettings.getClientSettings();
            int l_id = int.Parse(Regex.Match(l_settings.desc.id, @"\d+$").Value);

            if (p_args.Item.Header.m_author != l_id)
            {
                // Each update carries one batch; UpdatePoints sets the remote line to exactly
                // these points, starting at index 0.
                Vector3[] l_points = new Vector3[p_args.Item.DataSegment.Count];
                for (int i = 0; i < p_args.Item.DataSegment.Count; i++)
                {
                    l_points[i] = (Vector3)p_args.Item.DataSegment[i].m_obj;
                }
                m_paintingService.UpdatePoints(l_points);
            }
        }
        private void OnLineFinished(object p_sender, ItemManager.ItemEvent p_args)
        {
            var l_settings = ClientSettings.getClientSettings();
            int l_id = int.Parse(Regex.Match(l_settings.desc.id, @"\d+$").Value);

            if (p_args.Item.Header.m_author != l_id)
            {
                // Closes the remote line and advances the shared line number, keeping it in step
                // with the sender.
                m_paintingService.EndLine();
                IsPainting = false;
            }
        }
        
        private void OnLineDeleted(object p_sender, ItemManager.ItemEvent p_args)
        {
        }
    }
}
