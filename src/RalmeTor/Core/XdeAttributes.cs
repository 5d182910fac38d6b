using System;
using UnityEngine;

namespace RalmeTor.Core
{
    public enum BUTTON_CONDITION
    {
        ALWAYS,
        PLAY_MODE,
        EDIT_MODE,
        CUSTOM,
        // shown while the physics runs / does not run
        RUNNING,
        IF_NOT_RUNNING
    }

	/// <summary>
	/// Names the method the inspector button calls and when the button is shown.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class InspectorButtonAttribute : PropertyAttribute
	{
        public readonly string callbackMethod;
        public readonly BUTTON_CONDITION cond;
        public readonly string conditionMethod;

        /// <summary>
        /// Fixed display condition; no condition method is looked up.
        /// </summary>
        public InspectorButtonAttribute(string callbackMethod,BUTTON_CONDITION cond = BUTTON_CONDITION.ALWAYS)
        {
            this.callbackMethod = callbackMethod;
            this.cond = cond;
            this.conditionMethod = null;
        }

        /// <summary>
        /// Using a condition method always sets the condition to CUSTOM.
        /// </summary>
        public InspectorButtonAttribute(string callbackMethod, string conditionMethod)
        {
            this.callbackMethod = callbackMethod;
            this.cond = BUTTON_CONDITION.CUSTOM;
            this.conditionMethod = conditionMethod;
        }
    }

    /// <summary>
    /// Marks the flag telling that a behaviour was generated from the server (its inspector shows
    /// a warning when set).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class GeneratedIdentifierAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// Marks a string field holding an identifier that the inspector fills with a new GUID when
    /// empty and shows read-only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class UniqueIdentifierAttribute : PropertyAttribute
    {
    }
}
