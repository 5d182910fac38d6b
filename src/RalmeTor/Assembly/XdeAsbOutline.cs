using UnityEngine;
using RalmeTor.Components;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// This <see cref="XdeAsbVisualGuide"/> outlines the parts still to be placed by the active
    /// placing steps ("Show objects to grasp").
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Outline")]
    public class XdeAsbOutline : XdeAsbVisualGuide
    {
        [SerializeField]
        protected Color outlineColor = XdeAsbVisualGuide.defaultVisualGuideColor;

        protected OutlineRenderer outlineRenderer;

        protected virtual void Awake()
        {
            outlineRenderer = new OutlineRenderer(outlineColor);
        }

        protected override void OnEnable()
        {
            if (outlineRenderer == null)
                Awake();
            base.OnEnable();
        }

        /// <summary>
        /// Outlines each unplaced part of a placing step and removes the outline of placed ones.
        /// </summary>
        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            XdeAsbPlacing placing = step as XdeAsbPlacing;
            if (placing == null)
                return;
            foreach (XdeAsbPart part in placing.Parts)
            {
                if (!part.isPlaced)
                    outlineRenderer.AddOutline(part.gameObject);
                else
                    outlineRenderer.RemoveOutline(part.gameObject);
            }
        }

        public override void Clear(XdeAsbStep step)
        {
            XdeAsbPlacing placing = step as XdeAsbPlacing;
            if (placing == null || outlineRenderer == null)
                return;
            foreach (XdeAsbPart part in placing.Parts)
                outlineRenderer.RemoveOutline(part.gameObject);
        }

        public override void Clear()
        {
            if (outlineRenderer != null)
                outlineRenderer.Clear();
        }
    }
}
