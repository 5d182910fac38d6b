/*
 * Keeps an arrow just in front of the camera that points at the next part to place. The arrow
 * fades in while no step part is on screen and fades out once one is. UpdateVisualGuide stores the
 * placing step's parts and keypoints, and Update reads them every frame. Update hides the arrow
 * while a step part is grasped, picks the unplaced part nearest any keypoint, aims the arrow and
 * updates its alpha. Start creates the arrow; until then both Update and UpdateVisualGuide return
 * early.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Arrow Indication")]
    public class XdeAsbArrowIndication : XdeAsbVisualGuide
    {
        [SerializeField]
        protected Color arrowColor = XdeAsbVisualGuide.defaultVisualGuideColor;
        [SerializeField]
        protected float fadeSpeed = 0.6f;
        [HideInInspector]
        public GameObject arrow;
        [SerializeField]
        public Camera mainCamera;
        [SerializeField]
        protected XdeAsbOperatorGraspManipulator operatorGraspManipulator;
        [HideInInspector]
        public bool fadeArrow = true;

        List<XdeAsbPart> parts;
        List<XdeAsbKeypoint> keypoints;
        XdeAsbPart indicatedPart;
        Plane[] cameraFrustum;
        Renderer partRenderer;
        Material arrowMaterial;
        private bool isVisible = true;
        /// <summary>
        /// Current arrow alpha, kept within 0 to 1 by the clamps in Update.
        /// </summary>
        private float currentAlpha = 1f;

    
        public void Start()
        {
            // Falls back to Camera.main, then to any camera found in the scene.
            if (mainCamera == null)
            {
                if (Camera.main != null)
                {
                    mainCamera = Camera.main;
                }
                else
                {
                    mainCamera = FindFirstObjectByType<Camera>();
                }
            }
            // The arrow prefab comes from a Resources asset named "ArrowIndication".
            arrow = Instantiate((GameObject)Resources.Load("ArrowIndication"));
            // Color and alpha are written to the shared material, so every renderer using that
            // material changes with the arrow.
            arrowMaterial = arrow.GetComponentInChildren<Renderer>().sharedMaterial;
            arrowMaterial.color = arrowColor;
        }

        public void Update()
        {
            if (arrow == null || mainCamera == null)
                return;

            // Grasping any part of the current step hides the arrow; otherwise it is shown again.
            if (parts != null && isGraspedPart(parts))
            {
                arrow.SetActive(false);
            }
            else if (parts != null && !isGraspedPart(parts))
            {
                arrow.SetActive(true);
            }
            if (parts != null)
            {
                XdeAsbPart closestPart = FindClosestPart(parts, keypoints);

                // With no keypoints, or with every part placed, FindClosestPart returns null. The
                // first unplaced part is then used, and if there is none the previous
                // indicatedPart is kept.
                if (closestPart != null)
                {                   
                    indicatedPart = closestPart;                                      
                }
                else
                {
                    // If all parts are placed, loop is broken and theres no new indication part, do nothing
                    foreach (XdeAsbPart part in parts)
                    {
                        if (!part.isPlaced)
                        {
                            indicatedPart = part;
                            break;
                        }
                    }
                }
            }
            if (parts != null)
            {        
                isVisible = IsPartsVisible(parts);
            }

            

            if (indicatedPart != null)
            {
                ArrowIndication(indicatedPart.transform, mainCamera, arrow);
            }

            // Visible parts lower alpha and hidden ones raise it, so the arrow fades in only while
            // the player cannot see the parts. Example: at 60 fps alpha changes by 0.6 × 0.0167 ≈
            // 0.01 per frame.
            if (isVisible)
            {
                currentAlpha -= fadeSpeed * Time.deltaTime;
                currentAlpha = Mathf.Clamp01(currentAlpha);
            }
            else
            {
                currentAlpha += fadeSpeed * Time.deltaTime;
                currentAlpha = Mathf.Clamp01(currentAlpha);
            }

            // With fadeArrow off, alpha keeps being tracked but is not applied.
            if (fadeArrow)
            {
                SetAlpha(currentAlpha);
            }
        }


        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            if (arrow == null || mainCamera == null)
                return;
            // Only an exact XdeAsbPlacing step replaces the lists. Other steps leave the previous
            // step's lists in place.
            if (step.GetType() == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing placingsStep = step as XdeAsbPlacing;
                parts = placingsStep.Parts;                              
                keypoints = placingsStep.keypoints;
            }
        }

        public bool isGraspedPart(List<XdeAsbPart> parts)
        {
            // A missing manipulator, a missing hand, or no part held in either hand counts as not
            // grasped.
            if (operatorGraspManipulator == null || operatorGraspManipulator.manipulatorRight == null || operatorGraspManipulator.manipulatorLeft == null || (operatorGraspManipulator.AttachedPartRight == null && operatorGraspManipulator.AttachedPartLeft == null))
                return false;
             
             
            foreach (XdeAsbPart part in parts)
            {       
                if ((part == operatorGraspManipulator.AttachedPartRight) || (part == operatorGraspManipulator.AttachedPartLeft))
                {
                    return true;
                }
            }
            return false;
        }


        void ArrowIndication(Transform targetObject, Camera mainCamera, GameObject arrow)
        {          
            Vector3 toTarget = targetObject.transform.position;
            Vector3 camerafront = toTarget - mainCamera.transform.position;
            camerafront.y = 0;
            // The arrow sits half a unit along the camera's forward axis and is turned to face the
            // target's world position.
            arrow.transform.position = mainCamera.transform.position + mainCamera.transform.forward * 0.5f;                 
            arrow.transform.LookAt(toTarget);

        }

        /// <summary>
        /// Compares every unplaced part with every keypoint and keeps the part of the nearest pair.
        /// Example: part A is 2 from K1 and part B is 1 from K2, so B is returned. Returns null
        /// when every part is placed or either list is empty.
        /// </summary>
        XdeAsbPart FindClosestPart(List<XdeAsbPart> parts, List<XdeAsbKeypoint> keypoints)
        {
            float closestDistance = Mathf.Infinity;
            XdeAsbPart closestpart = null;

            if(parts != null && keypoints != null)
            {
                foreach (XdeAsbKeypoint keypoint in keypoints)
                {
                    foreach (XdeAsbPart part in parts)
                    {

                        if (!part.isPlaced)
                        {
                            float distance = Vector3.Distance(part.transform.position, keypoint.transform.position);
                            if (distance < closestDistance)
                            {
                                closestDistance = distance;
                                closestpart = part;
                            }
                        }
                    }
                }
                return closestpart;
            }
            Debug.LogWarning("Keypoint or/and parts is/are null");
            return closestpart;  
        }
  

        bool IsPartsVisible(List<XdeAsbPart> parts)
        {
            // A grasped part counts as visible, so the arrow fades out while one is held.
            if (isGraspedPart(parts))
            {
                return true;
            }

            if (parts != null)
            {
                for (int i = 0; i < parts.Count; i++)
                {

                    XdeAsbPart part = parts[i];

                    // A part without renderers is tested as a box at its pivot sized by
                    // localScale.
                    if (part.GetComponentsInChildren<Renderer>().Length == 0)
                    {
                        Bounds partBounds = new Bounds(part.transform.position, part.transform.localScale);
                        // Extents shrink to 1%, so the test is close to a point check at the
                        // center. Example: scale (1,1,1) gives extents 0.005.
                        partBounds.extents = Vector3.Scale(partBounds.extents, new Vector3(0.01f, 0.01f, 0.01f));
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(mainCamera);
                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, partBounds))
                        {
                            return true;
                        }


                    }
                    else
                    {
                        Renderer[] childRenderers = part.GetComponentsInChildren<Renderer>();
                        Renderer largestRenderer = null;

                        float maxSize = 0f;

                        // The largest child renderer is the one with the longest bounds diagonal.
                        foreach (Renderer childRenderer in childRenderers)
                        {
                            float rendererSize = childRenderer.bounds.size.magnitude;
                            if (rendererSize > maxSize)
                            {
                                maxSize = rendererSize;
                                largestRenderer = childRenderer;
                            }
                        }
                        // If every renderer has zero-size bounds, the first one is used.
                        if (largestRenderer == null)
                            largestRenderer = childRenderers[0];
                        partRenderer = part.GetComponent<Renderer>();
                        Bounds partBounds = largestRenderer.bounds;
                        partBounds.extents = Vector3.Scale(partBounds.extents, new Vector3(0.01f, 0.01f, 0.01f));
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(mainCamera);
                        // Returns at the first part whose shrunken bounds touch the camera
                        // frustum.
                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, partBounds))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("No parts in the current step!!");        
            }
            return false;


        }


        private void SetAlpha(float alpha)
        {
            Color color = arrowMaterial.color;
            color.a = alpha;
            arrowMaterial.color = color;
        }

        public override void AssemblyEnd()
        {
            // Hides the arrow when the assembly finishes. Update keeps running, and the next grasp
            // check can show it again.
            arrow.SetActive(false);
        }
    }
}
