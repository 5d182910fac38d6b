/*
 * Mirrors one field of an object across the network. Initialize compiles getter, setter and
 * equality delegates over the field, and looks up an optional hook by name. The holder keeps a
 * cached copy of the value: CheckChanged compares the cache with the live field, and Publish sends
 * the cache on the variable's topic. Bind routes values received on that topic to RemoteUpdate,
 * which writes them to the field or hands them to the hook. Initialize must run before any value
 * is read, since the cache fills lazily through getField.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;
using xsm2;
using xde.client;
using xdeSrpcWrapper;

using Thread = System.Threading.Thread;

namespace XdeNetwork
{
    public class XdeSyncVarHolder<T> : XdeSyncVarInterface
    {
        public override string ToString()
        {
            return string.Format("SyncVarHolder<{0}>(Field({1}) : holding {2}", typeof(T).Name, info.Name, StoredValue.ToString());
        }

        private T stored_value;

        public T StoredValue
        {
            // The first read after Initialize fills the cache from the field.
            get { if(!stored_value_initialized){ ReadValue(); } return stored_value; }
            set { stored_value_initialized = true; stored_value = value; }
        }
        private bool stored_value_initialized = false;

        public Func<bool>   compare;
        public Func<T>     getField;
        public Action<T>   setField;

        // The user defined callback
        public Action<T> customCB;

        public override void Initialize(FieldInfo fi, object target, string customCB)
        {
            this.stored_value_initialized = false;

            // Now we'll need to create that Funcs around the field :
            var targetExp = Expression.Field(Expression.Constant(target), fi);
            var getterFuncExp = Expression.Lambda<Func<T>>(targetExp);
            getField = getterFuncExp.Compile();

            var param = Expression.Parameter(typeof(T));
            var setterFuncExp = Expression.Lambda<Action<T>>(Expression.Assign(targetExp, param), param);
            setField = setterFuncExp.Compile();

            // Expression.Equal needs a T whose equality the expression API accepts, such as a
            // primitive or a type with an == operator; otherwise building this throws. For
            // reference types without == it compares references.
            var compareExp = Expression.Lambda<Func<bool>>(Expression.Equal(Expression.Field(Expression.Constant(this), "stored_value"), targetExp));
            compare = compareExp.Compile();

            // Check the validity of the user callback
            CheckHook(target, customCB);
        }

        /// <summary>
        /// With a hook, the received value goes only to the hook, and the cache is then reloaded
        /// from the field. The hook therefore decides what the field holds, and CheckChanged is
        /// false right afterwards. Without a hook, the cache and the field both take the value, so
        /// it is not echoed back as a local change.
        /// </summary>
        void RemoteUpdate(T t)
        {
            if(customCB != null)
            {
                customCB(t);
                ReadValue();
                return;
            }
            StoredValue = t;
            setField(t);
        }

        public override void ReadValue()
        {
            if (getField == null)
            {
                Debug.LogError("getField is not ready yet.");
            }
            StoredValue = getField();
        }

        public override object GetValue()
        {
            return StoredValue;
        }

        public override void SetValue(object o)
        {
            StoredValue = (T)o;
            setField((T)o);
        }

        public override bool CheckChanged()
        {
            if (!stored_value_initialized)
            {
                ReadValue();
            }
            // True when the field no longer equals the cached value, for example cache 3 and field
            // 5. The cache is not updated here.
            return !compare();
        }

        public override void Publish(xsm2.XsmClient client)
        {
            client.send_rpc(this.varTopic, false, StoredValue); // not retained so clients will connect robustly 
        }

        public override void Bind(xsm2.XsmClient client)
        {
            task = client.bind_rpc(varTopic, (T s) => RemoteUpdate(s));
        }

        void CheckHook(object target, string hook)
        {
            // A valid hook is an instance method of the target, public or not, that returns void
            // and takes one T. Anything else is logged and leaves customCB unset.
            if(hook != null && hook.Length > 0)
            {
                try
                {
                    // Find the hook
                    var mi = target.GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if(mi != null)
                    {
                        var pi = mi.GetParameters();
                        if( mi.ReturnType != typeof(void) || pi.Length != 1 || pi[0].ParameterType != typeof(T))
                        {
                            Debug.LogError("dync var hook method is not of type Action<" + typeof(T).Name + ">");
                            return;
                        }
                        customCB = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, mi);
                    }
                    else
                    {
                        Debug.LogError("couldn't find hook method " + hook);
                    }
                }
                catch(System.Reflection.AmbiguousMatchException)
                {
                    Debug.LogError("ambiguous hook method : " + hook);
                }
            }
        }
    }
}
