/*
 * Outlines the "Mark" child of each part and keypoint in a placing step until that part is placed
 * or that keypoint is used, then removes the outline. Clear strips the outline from every mark in
 * the step. Both methods compare the exact runtime type, so any other step, including a subclass
 * of XdeAsbPlacing, is ignored.
 */
using UnityEngine;
using RalmeTor.Components;
using RalmeTor.Helpers;


namespace RalmeTor.Assembly
{
	/// <summary>
	/// This <see cref="XdeAsbVisualGuide"/> lets you add decoration objects on parts and keypoints (usually magenta cones).
	/// </summary>
	[AddComponentMenu("XDE/Assembly/Guide/Xde Asb Mark")]
	public class AsbMark : XdeAsbOutline
	{
		public override void UpdateVisualGuide(XdeAsbStep step)
		{
			if (step.GetType() == typeof(XdeAsbPlacing))
			{
				XdeAsbPlacing placingsStep = step as XdeAsbPlacing;
				// A part with no child named "Mark" is skipped. Otherwise the outline follows
				// isPlaced on each update, so a part that is unplaced again gets its outline back.
				for (int i = 0; i < placingsStep.Parts.Count; i++)
				{
					Transform part = placingsStep.Parts[i].transform.Find("Mark");
					if (part != null && (!placingsStep.Parts[i].isPlaced))
						outlineRenderer.AddOutline(part.gameObject);
					else if (part != null && placingsStep.Parts[i].isPlaced)
						outlineRenderer.RemoveOutline(part.gameObject);

				}
				// Keypoints follow the same rule, keyed on isUsed instead of isPlaced.
				for (int j = 0; j < placingsStep.keypoints.Count; j++)
				{
					Transform part = placingsStep.keypoints[j].transform.Find("Mark");
					if (part != null && (!placingsStep.keypoints[j].isUsed))
						outlineRenderer.AddOutline(part.gameObject);
					else if (part != null && placingsStep.keypoints[j].isUsed)
						outlineRenderer.RemoveOutline(part.gameObject);
				}
			}
		}

		public override void Clear(XdeAsbStep step)
		{
			if (step.GetType() == typeof(XdeAsbPlacing))
			{
				XdeAsbPlacing placingsStep = step as XdeAsbPlacing;
				// Removal ignores placement state, so no mark in the step is left outlined.
				for (int i = 0; i < placingsStep.Parts.Count; i++)
				{
					Transform part = placingsStep.Parts[i].transform.Find("Mark");
					if (part != null)
						outlineRenderer.RemoveOutline(part.gameObject);
				}
				for (int j = 0; j < placingsStep.keypoints.Count; j++)
				{
					Transform part = placingsStep.keypoints[j].transform.Find("Mark");
					if (part != null)
						outlineRenderer.RemoveOutline(part.gameObject);
				}
			}
		}
	}
}
