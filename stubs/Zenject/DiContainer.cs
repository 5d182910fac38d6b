// Replaces Zenject's DiContainer: bindings, resolution with constructor and [Inject] member injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    public class DiContainer
    {
        internal class Binding
        {
            public Type Contract;
            public Type Concrete;
            public bool Single;
        }

        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly List<Binding> m_bindings = new List<Binding>();
        readonly Dictionary<Type, object> m_singles = new Dictionary<Type, object>();
        readonly Dictionary<Type, int> m_executionOrders = new Dictionary<Type, int>();
        readonly HashSet<Type> m_resolving = new HashSet<Type>();

        public ConcreteBinderGeneric<TContract> Bind<TContract>()
        {
            var binding = new Binding { Contract = typeof(TContract), Concrete = typeof(TContract) };
            m_bindings.Add(binding);
            return new ConcreteBinderGeneric<TContract>(binding);
        }

        /// <summary>Orders the Initialize, Tick and Dispose calls of T: lower first (Dispose in reverse); unset is 0.</summary>
        public void BindExecutionOrder<T>(int order)
        {
            m_executionOrders[typeof(T)] = order;
        }

        internal void BindInstance(Type contract, object instance)
        {
            m_bindings.Add(new Binding { Contract = contract, Concrete = instance.GetType(), Single = true });
            m_singles[instance.GetType()] = instance;
        }

        internal object Resolve(Type contract, object injectedInto)
        {
            if (contract == typeof(DiContainer))
                return this;
            var matches = m_bindings.Where(b => b.Contract == contract).ToList();
            if (matches.Count != 1)
                throw new InvalidOperationException((matches.Count == 0 ? "Unable to resolve '" : "Found multiple matches for '")
                    + contract + "'" + (injectedInto != null ? " while injecting into '" + injectedInto.GetType() + "'" : ""));
            return Instance(matches[0]);
        }

        /// <summary>Instances of every binding of the contract, sorted by execution order then binding order.</summary>
        internal List<T> ResolveAll<T>()
        {
            return m_bindings.Where(b => b.Contract == typeof(T))
                .Select((b, i) => (b, i))
                .OrderBy(p => m_executionOrders.TryGetValue(p.b.Concrete, out int order) ? order : 0).ThenBy(p => p.i)
                .Select(p => (T)Instance(p.b)).ToList();
        }

        object Instance(Binding binding)
        {
            if (!binding.Single)
                return Instantiate(binding.Concrete);
            // AsSingle shares one instance among every binding of the same concrete type; it is kept before its members
            // are injected, so singles may inject each other through fields, as in Zenject.
            if (!m_singles.TryGetValue(binding.Concrete, out object instance))
                instance = Instantiate(binding.Concrete, created => m_singles[binding.Concrete] = created);
            return instance;
        }

        object Instantiate(Type concrete, Action<object> created = null)
        {
            if (!m_resolving.Add(concrete))
                throw new InvalidOperationException("Circular dependency while constructing '" + concrete + "'");
            object instance;
            try
            {
                var constructors = concrete.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                    ?? constructors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                if (constructor == null)
                    throw new InvalidOperationException("No constructor for '" + concrete + "'");
                instance = constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType, null)).ToArray());
            }
            finally
            {
                m_resolving.Remove(concrete);
            }
            created?.Invoke(instance);
            Inject(instance);
            return instance;
        }

        /// <summary>Fills the [Inject] fields and properties, then calls the [Inject] methods, base classes first.</summary>
        public void Inject(object injectable)
        {
            var types = new List<Type>();
            for (Type t = injectable.GetType(); t != null && t != typeof(object); t = t.BaseType)
                types.Insert(0, t);
            foreach (Type t in types)
            {
                foreach (FieldInfo field in t.GetFields(Members).Where(f => f.IsDefined(typeof(InjectAttribute), false)))
                    field.SetValue(injectable, Resolve(field.FieldType, injectable));
                foreach (PropertyInfo property in t.GetProperties(Members).Where(p => p.IsDefined(typeof(InjectAttribute), false)))
                    property.SetValue(injectable, Resolve(property.PropertyType, injectable));
            }
            foreach (Type t in types)
                foreach (MethodInfo method in t.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute), false)))
                    method.Invoke(injectable, method.GetParameters().Select(p => Resolve(p.ParameterType, injectable)).ToArray());
        }

        /// <summary>Injects every MonoBehaviour on the object and its children (inactive included), children first.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform)
                InjectGameObject(child.gameObject);
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
                if (behaviour != null)
                    Inject(behaviour);
        }

        /// <summary>Adds a T to the object and injects it.</summary>
        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            T component = gameObject.AddComponent<T>();
            Inject(component);
            return component;
        }

        /// <summary>Clones the prefab inactive, injects the clone, then activates it, so its Awake sees the injected members.</summary>
        public GameObject InstantiatePrefab(GameObject prefab)
        {
            bool wasActive = prefab.activeSelf;
            if (wasActive)
                prefab.SetActive(false);
            GameObject clone = UnityEngine.Object.Instantiate(prefab);
            if (wasActive)
                prefab.SetActive(true);
            InjectGameObject(clone);
            clone.SetActive(wasActive);
            return clone;
        }
    }

    /// <summary>What Bind&lt;TContract&gt;() returns: To&lt;TConcrete&gt;() then a scope.</summary>
    public class ConcreteBinderGeneric<TContract> : ScopeBinder
    {
        internal ConcreteBinderGeneric(DiContainer.Binding binding) : base(binding)
        {
        }

        public ScopeBinder To<TConcrete>() where TConcrete : TContract
        {
            m_binding.Concrete = typeof(TConcrete);
            return this;
        }
    }

    /// <summary>AsTransient (the default): a new instance per resolve. AsSingle: one instance per concrete type.</summary>
    public class ScopeBinder
    {
        internal readonly DiContainer.Binding m_binding;

        internal ScopeBinder(DiContainer.Binding binding)
        {
            m_binding = binding;
        }

        public void AsSingle()
        {
            m_binding.Single = true;
        }

        public void AsTransient()
        {
            m_binding.Single = false;
        }
    }
}
