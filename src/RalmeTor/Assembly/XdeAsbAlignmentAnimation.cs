/*
 * After a part is placed in a placing step, shows a copy of it sliding from where it was released
 * to its adjusted keypoint pose. StartAnimation first restores whatever the previous run hid or
 * built. It then hides the part's renderers, builds a renderer-only copy with Duplicate and awaits
 * the target transform. Update then lerps the copy over duration seconds. The copy stays at its
 * end pose until the next update or clear call replaces it.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Components;


namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Alignment Animation")]
    public class XdeAsbAlignmentAnimation : XdeAsbVisualGuide
    {
        private GameObject graphics;
        private XdeAsbPlacing placing;
        /// <summary>
        /// Animation length in seconds. With 0.5, t reaches 1 half a second after startTime.
        /// </summary>
        public float duration = 0.5f;
        private float startTime;
        private bool startAnimation;
        private Transform animationTarget;
        private XdeAsbPart animatedPart;
        /// <summary>
        /// Original renderers disabled by Duplicate and DuplicateChildreen, re-enabled on the next
        /// run or cleanup.
        /// </summary>
        private List<MeshRenderer> renderersToEnable;
        /// <summary>
        /// World pose of the part when the animation starts, used as the lerp origin.
        /// </summary>
        private Vector3 originPosition;
        private Quaternion originRotation;


        private void Start()
        {
            placing = new XdeAsbPlacing();
            startAnimation = false;
            renderersToEnable = new List<MeshRenderer>();

        }
        public override void UpdateVisualGuide(XdeAsbStep component)
        {
            // Update and clear both restart the animation, so each call first undoes the previous
            // run.
            StartAnimation(component);
        }
        public override void Clear(XdeAsbStep component)
        {
            StartAnimation(component);
        }
        /// <summary>
        /// async void: the target transform arrives after an await; the animation runs only once
        /// it is there.
        /// </summary>
        public async void StartAnimation(XdeAsbStep step)
        {
            // startTime is taken before the await, so time spent waiting for the target counts
            // against duration and shortens the visible slide.
            startTime = Time.time;

            // Cleanup runs while animatedPart still refers to the previous part, because it is
            // reassigned only further down.
            if (graphics != null)
            {
                Destroy(graphics);
                foreach (var render in renderersToEnable)
                {
                    if (render)
                        render.enabled = true;
                }
                renderersToEnable.Clear();
                // Renderers hidden directly on the previous part, which are not in
                // renderersToEnable, are turned back on here.
                if (animatedPart.GetComponent<MeshRenderer>())
                    animatedPart.GetComponent<MeshRenderer>().enabled = true;
                foreach (var childMeshRenderer in animatedPart.GetComponentsInChildren<MeshRenderer>())
                {
                    childMeshRenderer.enabled = true;
                }
            }
            if(animationTarget != null)
            {
                Destroy(animationTarget.gameObject);
            }

            if (step.GetType() == typeof(XdeAsbPlacing))
            {
                placing = step as XdeAsbPlacing;
                // Without both a last placed part and a last used keypoint there is nothing to
                // animate, and the previous run has already been cleared.
                if (placing.lastPlacedPart != null && placing.lastUsedKeypoint != null)
                {
                    animatedPart = placing.lastPlacedPart;
                    originPosition = animatedPart.transform.position;
                    originRotation = animatedPart.transform.rotation;
                    // Duplicate disables and records each enabled renderer it copies. The loops
                    // below also hide the part's renderers that it did not copy.
                    Duplicate(animatedPart);

                    if (animatedPart.GetComponent<MeshRenderer>())
                    {
                        animatedPart.GetComponent<MeshRenderer>().enabled = false;
                    }
                    foreach (var meshRenderer in animatedPart.GetComponentsInChildren<MeshRenderer>())
                    {
                        meshRenderer.enabled = false;
                    }

                    // Keeps Update from lerping while the new target is awaited. The old target
                    // was destroyed above.
                    startAnimation = false;
                    animationTarget = await XdeAsbPlacing.GetAjustedKeyTransformAsync(placing.lastPlacedPart, placing.lastUsedKeypoint);
                    startAnimation = true;

                }                    
            }    
        }

        private void Update()
        {
            if (startAnimation == true)
            {
                if (graphics != null)
                {
                    // Normalized progress. Example: 0.25 s after start with duration 0.5, t = 0.5
                    // and the copy sits halfway in position and rotation.
                    float t = (Time.time - startTime) / duration;
                    // Past t = 1 no more writes happen, so the copy rests at the target.
                    if (t <= 1.0f)
                    {
                        graphics.transform.position = Vector3.Lerp(originPosition, animationTarget.position, t);
                        graphics.transform.rotation = Quaternion.Lerp(originRotation, animationTarget.rotation, t);
                    }
                }
                else
                {
                    // When the copy is gone, the flag is reset, the target is destroyed and the
                    // recorded renderers are re-enabled.
                    startAnimation = false;
                    if (animationTarget)
                        Destroy(graphics);
                    if (animationTarget)
                        Destroy(animationTarget.gameObject);
                    foreach (var render in renderersToEnable)
                    {
                        if (render)
                            render.enabled = true;
                    }
                    renderersToEnable.Clear();
                }
            }
        }
        /// <summary>
        /// Builds a renderer-only copy of a part and its childrenParts. The top-level copy becomes
        /// graphics; each copy takes its part's world scale, which parenting keeps.
        /// </summary>
        private void Duplicate(XdeAsbPart part, Transform parentGraph = null)
        {
            // Each copy holds only a MeshRenderer and MeshFilter, and only if the source has an
            // enabled MeshRenderer. Other components are not carried over.
            GameObject partGraph = new GameObject("Alignment Animation");
            if (part.GetComponent<MeshRenderer>() != null && part.GetComponent<MeshRenderer>().enabled)
            {
                partGraph.AddComponent<MeshRenderer>();
                partGraph.AddComponent<MeshFilter>();

                partGraph.GetComponent<MeshFilter>().mesh = part.GetComponent<MeshFilter>().mesh;
                partGraph.GetComponent<MeshRenderer>().materials = part.GetComponent<MeshRenderer>().materials;

                // Hides the original so that only the moving copy is seen. It is recorded for
                // later restore.
                part.GetComponent<MeshRenderer>().enabled = false;
                renderersToEnable.Add(part.GetComponent<MeshRenderer>());
            }

            partGraph.transform.position = part.transform.position;
            partGraph.transform.rotation = part.transform.rotation;
            // The top-level call has no parent. Its copy becomes graphics and the parent for every
            // nested part copy.
            if (parentGraph == null)
            {
                partGraph.transform.localScale = animatedPart.transform.lossyScale;
                graphics = partGraph;
                parentGraph = partGraph.transform;
            }
            else
            {
                partGraph.transform.localScale = part.transform.lossyScale;
                // Parenting after the world position and rotation are set keeps the copy's world
                // pose under the moving root.
                partGraph.transform.parent = parentGraph;
            }

            // Transform children are always attached to graphics, the top-level copy, not to this
            // part's own copy.
            DuplicateChildreen(part.transform, graphics.transform);
            
            // Parts listed in childrenParts are copied recursively under the same root.
            foreach (XdeAsbPart child in part.childrenParts)
            {
                Duplicate(child, parentGraph);
            }
            

        }

        /// <summary>
        /// Mirrors a transform hierarchy: each child gets a copy under parentGraph, with its mesh
        /// copied only when its renderer is enabled.
        /// </summary>
        private void DuplicateChildreen(Transform parentPart, Transform parentGraph)
        {

            for (int i = 0; i < parentPart.childCount; i++)
            {
                // Get child
                Transform child = parentPart.GetChild(i);
                GameObject childGraph = new GameObject("Alignment Child");

                if (child.GetComponent<MeshRenderer>() != null && child.GetComponent<MeshRenderer>().enabled)
                {
                    childGraph.AddComponent<MeshRenderer>();
                    childGraph.AddComponent<MeshFilter>();

                    childGraph.GetComponent<MeshFilter>().mesh = child.GetComponent<MeshFilter>().mesh;
                    childGraph.GetComponent<MeshRenderer>().materials = child.GetComponent<MeshRenderer>().materials;

                    child.GetComponent<MeshRenderer>().enabled = false;
                    renderersToEnable.Add(child.GetComponent<MeshRenderer>());
                }
                // The parent is set before the world pose, and localScale is then copied as the
                // child's local scale relative to its new parent.
                childGraph.transform.parent = parentGraph;
                childGraph.transform.position = child.position;
                childGraph.transform.rotation = child.rotation;
                childGraph.transform.localScale = child.localScale;

                // Recursively duplicate child's children
                DuplicateChildreen(child, childGraph.transform);
            }
        }
    }
}
