// Stand-in for the Unity engine: the UnityEngine.Assertions namespace (the code imports it; none of its calls are used).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : userMessage + "\n" + message) { }
    }
}
