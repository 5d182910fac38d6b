/*
 * Reports trigger enter and exit on this object to inspector UnityEvents and to C# event
 * subscribers, which receive this object's collider and the other one.
 */
using System;

using UnityEngine;
using UnityEngine.Events;


namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Collision Events")]
    public class XdeAsbCollisionEvents : MonoBehaviour
    {

        // Delegate to hold listeners:
        public delegate void TriggerEnterHandler(Collider me, Collider other);
        public delegate void TriggerExitHandler(Collider me, Collider other);

        public event TriggerEnterHandler OnTriggerEnterEvent;
        public event TriggerExitHandler OnTriggerExitEvent;

        public UnityEvent OnEnterCollision;
        public UnityEvent OnExitCollision;

        void OnTriggerEnter(Collider other)
        {
            if(OnEnterCollision != null)
            {
                OnEnterCollision.Invoke();
            }

            // GetComponent returns the first Collider on this GameObject, which may not be the
            // trigger that fired when several are attached.
            if (OnTriggerEnterEvent != null)
                OnTriggerEnterEvent(GetComponent<Collider>(), other);
        }

        void OnTriggerExit(Collider other)
        {
            if (OnExitCollision != null)
            {
                OnExitCollision.Invoke();
            }

            if (OnTriggerExitEvent != null)
                OnTriggerExitEvent(GetComponent<Collider>(), other);
        }
    }
}
