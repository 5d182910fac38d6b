/*
 * Watches for contacts between manipulated parts and forbidden bodies and, when a contact gap
 * falls under tolerance, rolls the scenario back to a retry step, fires the retry event and leaves
 * a marker at the contact point. On the primary client, one contact monitor is built per part and
 * body pair, and each forwards collisions to OnContact. While the simulation is not active, Update
 * tries to rebuild the monitors and clears the markers and the retry count. Completing successStep
 * also resets the count. Reinitialise runs on scenario deactivation and on application quit, and
 * it tears down the monitors and markers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;

using XdeNetwork;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Fail And Retry")]
    public class XdeAsbFailAndRetry : MonoBehaviour
    {
        /// <summary>
        /// Compared with the smallest contact gap in OnContact; only gaps strictly below it trigger
        /// a retry.
        /// </summary>
        public float tolerance = 0.01f;
        /// <summary>
        /// A value of zero or below means retries are unlimited.
        /// </summary>
        public int nbMaxRetry = -1;
        /// <summary>
        /// OnContact only acts when the first entry is set, and each entry with a rigid body is
        /// paired with every doNotTouchBodies entry.
        /// </summary>
        public XdeAsbPart[] manipulatedParts;
        public XdeRigidBody[] doNotTouchBodies;

        public XdeAsbScenario scenario;
        public XdeAsbStep retryStep;
        public XdeAsbStep successStep;

        public XdeAsbOperatorHands operatorHands;

        /// <summary>
        /// Cloned and activated for each marker; when unset, a small red sphere is created instead.
        /// </summary>
        public GameObject contactPointRef;
        private List<GameObject> contactPointInstances;

        [Inject]
        private ClientConfig clientConfig;

        [Inject]
        private XsmSceneManager sceneManager;

        private XdeContactsMonitor[] contactsMonitors;
        private XdeScene scene;

        /// <summary>
        /// Array lengths at the last build. For example, 2 parts and 3 bodies give 6 monitors and
        /// store 2 and 3, so later calls skip the build until both lengths change or
        /// DestroyContactMonitors sets them back to zero.
        /// </summary>
        int nbManipulatedParts = 0;
        int nbDoNotTouchBodies = 0;

        /// <summary>
        /// Counts retries since the last reset; it is zeroed when markers are cleared or
        /// successStep is completed.
        /// </summary>
        private int retryCount = 0;

        private void Awake()
        {
            // Paired with the removal in OnDestroy, so Quit is not called on a destroyed
            // component.
            Application.quitting += Quit;
        }
        private void Start()
        {
            // If the cast yields null, Update never rebuilds monitors or clears markers.
            scene = XdeScene.Instance as XdeScene;

            contactPointInstances = new List<GameObject>();
            CreateContactsMonitors();

            if(scenario != null)
            {
                // The deactivation event passes a step, which Reinitialise ignores.
                scenario.deactivationEvent.AddListener(Reinitialise);
            }
        }

        private void Update()
        {
            if(scene != null)
            {
                // While the simulation is not running, monitors are (re)built and the contact
                // markers and retry count are cleared.
                if(scene.SimulationState != SIMULATION_STATE.ACTIVE)
                {
                    CreateContactsMonitors();
                    DestroyContactPointInstances();
                }
            }

            if(successStep != null)
            {
                if (successStep.IsCompleted)
                {
                    retryCount = 0;
                }
            }
        }

        private void OnDestroy()
        {
            Application.quitting -= Quit;
        }

        private void CreateContactsMonitors()
        {
            //configuring contact monitor
            if (manipulatedParts != null && manipulatedParts.Length != nbManipulatedParts &&
                doNotTouchBodies != null && doNotTouchBodies.Length!= nbDoNotTouchBodies &&
                clientConfig != null && clientConfig.isPrimary &&
                manipulatedParts.Length > 0)
            {
                // One monitor per pair of manipulated part and forbidden body, indexed as i *
                // doNotTouchBodies.Length + j.
                contactsMonitors = new XdeContactsMonitor[doNotTouchBodies.Length*manipulatedParts.Length];

                for (int i = 0; i < manipulatedParts.Length; ++i)
                {
                    if(manipulatedParts[i]!= null && manipulatedParts[i].RigidBody!=null)
                    { 
                        for (int j = 0; j < doNotTouchBodies.Length; ++j)
                        {
                            // Flattens the pair into the array. For example, with 3 forbidden
                            // bodies, part 1 and body 2 use slot 5.
                            int index = i * doNotTouchBodies.Length + j;
                            contactsMonitors[index] = gameObject.AddComponent<XdeContactsMonitor>();
                            // Every monitor reads collisions from the scene's collision groups
                            // monitor component.
                            contactsMonitors[index].monitor = scene.GetComponent<XdeCollisionGroupsMonitor>();
                            contactsMonitors[index].mode = XdeContactsMonitor.MonitorMode.HasContact;
                            contactsMonitors[index].bodyA = manipulatedParts[i].RigidBody;
                            contactsMonitors[index].bodyB = doNotTouchBodies[j];
                            contactsMonitors[index].OnBodyCollision += OnContact;
                        }
                    }
                }

                nbManipulatedParts = manipulatedParts.Length;
                nbDoNotTouchBodies = doNotTouchBodies.Length;
            }
        }

        private void DestroyContactMonitors()
        {
            if (contactsMonitors != null)
            {
                foreach (XdeContactsMonitor mon in contactsMonitors)
                {
                    // Destroy is used in play mode and DestroyImmediate outside it.
                    if (Application.isPlaying)
                        Destroy(mon);
                    else
                        DestroyImmediate(mon);
                }
            }

            contactsMonitors = null;
            nbManipulatedParts = 0;
            nbDoNotTouchBodies = 0;
        }

        private void DestroyContactPointInstances()
        {
            foreach (GameObject instance in contactPointInstances)
            {
                Destroy(instance);
            }

            contactPointInstances.Clear();

            // Clearing the markers also resets the retry budget.
            retryCount = 0;
        }

        /// <summary>
        /// Also subscribed to scenario deactivation and to application quit. The parameter is
        /// ignored.
        /// </summary>
        public void Reinitialise(XdeAsbStep scenario)
        {
            // Monitors are only built on the primary client, so only the primary tears them down.
            if (clientConfig != null && clientConfig.isPrimary)
            {
                DestroyContactMonitors();
            }

            DestroyContactPointInstances();
        }

        void Quit()
        {
            Reinitialise(null);
        }

        //Callback functions

        public async void OnContact(xde_types.core.contact_bodypair p)
        {
            // Contacts are ignored after success, or once nbMaxRetry positive retries have been
            // used.
            if (successStep == null || !successStep.IsCompleted)
            {
                // For example, with nbMaxRetry at 3, the fourth contact returns here until the
                // count is reset.
                if (nbMaxRetry > 0 && retryCount >= nbMaxRetry)
                    return;

                //find the closest point index
                int minIndex = -1;
                float minDist = float.MaxValue;
                // Keeps the index of the point with the smallest gap; on ties the earlier point is
                // kept.
                for (int i = 0; i < p.points.Count; i++)
                {
                    if (minDist > p.points[i].gap)
                    {
                        minDist = (float)p.points[i].gap;
                        minIndex = i;
                    }
                }

                // Only contacts whose closest gap is under tolerance trigger a retry. An empty
                // point list leaves minDist at MaxValue, so it never triggers.
                if (minDist < tolerance)
                {
                    // Only the first manipulated part is checked, whichever part made the contact.
                    if (manipulatedParts[0] != null)
                    {
                        // The scene lock is held across the step rollback, the hand release and
                        // the marker creation.
                        await scene.AcquireLock();

                        if (retryStep != null)
                        {
                            if (scenario != null)
                            {
                                if (operatorHands != null)
                                {
                                    // Hands are released before rolling back, so no held part is
                                    // carried into the previous step.
                                    operatorHands.DetachBothHands();
                                }

                                // Awaited while holding the lock, so the rollback finishes before
                                // markers are added.
                                await scenario.GoToPreviousStepAsync(retryStep);
                            }
                        }

                        if (retry != null)
                        {
                            retry.Invoke();
                        }

                        // Incremented even when no retryStep or scenario is set, so the retry
                        // limit still applies.
                        retryCount++;

                        //instantiate feedback
                        Vector3 contact = p.points[minIndex].a_j;

                        // The marker is placed at the contact point on body a of the chosen point.
                        GameObject obj;
                        if(contactPointRef)
                        {
                            obj = Instantiate(contactPointRef);
                            obj.SetActive(true);
                        }
                        else
                        {
                            obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                            obj.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
                            // Uses a lit shader found through the compatibility helper, tinted red
                            // through _Color.
                            Material mat = new Material(xde.unity.utils.XdeShaderCompat.FindLit("Standard"));
                            mat.SetColor("_Color", Color.red);
                            obj.GetComponent<MeshRenderer>().sharedMaterial = mat;
                        }
                        obj.transform.position = contact;
                        // Orients the marker against the contact normal.
                        obj.transform.rotation = Quaternion.LookRotation(-p.points[minIndex].n_j);
                        // Parenting under this object keeps markers together, and they are also
                        // tracked in the list so DestroyContactPointInstances can remove them.
                        obj.transform.parent = transform;

                        contactPointInstances.Add(obj);

                        // Resolves the contact's second body through the client and scene manager
                        // into an XdeRigidBody.
                        xde.client.core.Body body_j = sceneManager.Client.getComponent(p.body_j) as xde.client.core.Body;
                        XdeRigidBody rb_j = sceneManager.GetBody(body_j) as XdeRigidBody;

                        rb_j.GetComponentsInChildren<XdeMeshCollider>();

                        // Released only on this path; early returns above happen before the lock
                        // is taken.
                        await scene.ReleaseLock();
                    }
                }
            }
        }

        /// <summary>
        /// Invoked once per retry, after any step rollback and before the marker is created.
        /// </summary>
        public UnityEvent retry;
    }
}
