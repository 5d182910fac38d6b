using System;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace XdeNetwork
{
    /// <summary>
    /// Marks a method of a component as a remote procedure that XdeIdentity binds on the network.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class XdeRPC : Attribute
    {
    }

    /// <summary>
    /// Marks a field whose value XdeIdentity keeps the same on every client; the hook, when given,
    /// is the method that receives the remote values instead of the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class XdeSyncVar : Attribute
    {
        public string m_hook;

        public XdeSyncVar(string hook = null)
        {
            m_hook = hook;
        }
    }

    /// <summary>
    /// One remote procedure of an identity: the method, its component, its topic and the bindings
    /// of the topic and of the topic addressed to this client.
    /// </summary>
    public class XdeRPCInfo
    {
        public string topic;
        public MethodInfo info;
        public Component component;
        public Task<xsm.wamp.Id> task;
        public Task<xsm.wamp.Id> taskLocal;
    }

    /// <summary>
    /// One synchronized field of an identity, whatever its type (see XdeSyncVarHolder).
    /// </summary>
    public abstract class XdeSyncVarInterface
    {
        public string varTopic;
        public FieldInfo info;
        public Task<xsm.wamp.Id> task;

        /// <summary>
        /// A holder of the field's type, bound to the field of the target.
        /// </summary>
        public static XdeSyncVarInterface CreateVarInterface(FieldInfo info, object target, string hook)
        {
            var holder = (XdeSyncVarInterface)Activator.CreateInstance(typeof(XdeSyncVarHolder<>).MakeGenericType(info.FieldType));
            holder.info = info;
            holder.Initialize(info, target, hook);
            return holder;
        }

        public abstract void Initialize(FieldInfo fi, object target, string customCB);
        public abstract void ReadValue();
        public abstract object GetValue();
        public abstract void SetValue(object o);
        public abstract bool CheckChanged();
        public abstract void Publish(xsm2.XsmClient client);
        public abstract void Bind(xsm2.XsmClient client);

        public async Task UnbindAsync(xsm2.XsmClient client)
        {
            if (task != null)
                await client.unbind_rpc(await task);
            task = null;
        }
    }
}
