using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using xde.client;
using Zenject;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// What the scene manager sees of an adapter: its behaviour, its client component and the
    /// steps it runs on it, in this order: Create, GenericConfigure, Configure, Write, then Read
    /// every new server state, and Destroy at stop.
    /// </summary>
    public interface IUnityComponent
    {
        XdeBehaviour GetBehaviour();
        IClientComponent ICComponent { get; }
        void Create();
        void GenericConfigure();
        void Configure();
        void Write();
        void Read();
        void Destroy();
    }

    /// <summary>
    /// An adapter that can also be built outside play mode, on a temporary connection
    /// (see SuperComponentResolve): CreateInNoPlayModeAsync(XdeClient) and ConfigureInNoPlayMode()
    /// are the public methods of the adapter itself, and ConfigureBehaviour copies a
    /// server-generated client component back into a behaviour.
    /// </summary>
    public interface IUnityEditorComponent : IUnityComponent
    {
        void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map);
    }

    /// <summary>
    /// The adapter of a super behaviour, one whose client component generates sub components
    /// on the server (skeletons, hands...).
    /// </summary>
    public interface IUnitySuperComponent : IUnityEditorComponent
    {
    }

    /// <summary>
    /// The adapter of a body: registers its interpolation and moves the behaviour's transform
    /// from the last server states.
    /// </summary>
    public interface IBodyComponent : IUnityComponent
    {
        void RegisterInterpolation();
        void Interpolate(bool published);
    }

    /// <summary>
    /// Base of every UC* adapter: binds one behaviour (TBehaviour) to one client component
    /// (TClient) of the server scene.
    /// </summary>
    public abstract class UnityComponent<TClient, TBehaviour> : IUnityEditorComponent
        where TClient : class, IClientComponent
        where TBehaviour : XdeBehaviour
    {
        [Inject]
        protected XsmSceneManager m_manager;

        protected TClient m_icc;
        protected TBehaviour m_behaviour;

        public virtual TClient ClientComponent
        {
            get { return m_icc; }
        }

        public virtual IClientComponent ICComponent
        {
            get { return m_icc; }
            set { m_icc = value as TClient; }
        }

        public XdeBehaviour GetBehaviour()
        {
            return m_behaviour;
        }

        /// <summary>
        /// Binds the behaviour and hands this adapter to the scene manager, which creates and
        /// configures it at the next start; without a manager (outside play mode) only the
        /// behaviour is bound.
        /// </summary>
        public virtual void RegisterBehaviour(TBehaviour behaviour)
        {
            m_behaviour = behaviour;
            if (m_manager != null)
                m_manager.RegisterComponent(this);
        }

        /// <summary>
        /// Creates the client component of the type named by TClient's static Type ("module/Type").
        /// </summary>
        public virtual void Create()
        {
            m_icc = (TClient)m_manager.Client.CreateComponent(ClientType);
        }

        /// <summary>
        /// Names the client component after its behaviour (alias and hierarchy path).
        /// </summary>
        public virtual void GenericConfigure()
        {
            if (m_icc == null || m_behaviour == null)
                return;
            MethodInfo fill = m_icc.GetType().GetMethod("FillComponentData", new[] { typeof(xde_types.component_data) });
            if (fill != null)
                fill.Invoke(m_icc, new object[] { m_behaviour.GetComponentData() });
        }

        public virtual void Configure() { }

        public virtual void Write() { }

        public virtual void Read() { }

        /// <summary>
        /// Drops the client component; the behaviour falls back to its own values until the next
        /// start.
        /// </summary>
        public virtual void Destroy()
        {
            m_icc = null;
        }

        public virtual void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map) { }

        private static string s_clientType;

        private static string ClientType
        {
            get
            {
                if (s_clientType == null)
                {
                    // The nearest declaration wins: each generated class hides its base's Type.
                    for (Type t = typeof(TClient); t != null && s_clientType == null; t = t.BaseType)
                    {
                        PropertyInfo p = t.GetProperty("Type", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                        if (p != null)
                            s_clientType = (string)p.GetValue(null);
                    }
                    if (s_clientType == null)
                        throw new InvalidOperationException(typeof(TClient).FullName + " names no component Type");
                }
                return s_clientType;
            }
        }
    }
}
