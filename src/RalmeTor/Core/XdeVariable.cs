/*
 * Adds a plain XDE behaviour under the network menu that has no engine Unity component.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable")]
    public class XdeVariable : XdeBehaviour
    {
        public override IUnityComponent UnityComponent => null;
    }
}
