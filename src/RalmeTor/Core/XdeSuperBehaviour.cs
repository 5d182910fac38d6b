using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using xde.client;
using XdeNetwork;

namespace RalmeTor.Core
{
    /// <summary>
    /// A behaviour whose client component makes sub components on the server (bodies, joints,
    /// colliders...), which can be generated as child behaviours. Outside play mode its commands
    /// run on a local server (RunInLocalServerAsync), with the behaviours it depends on.
    /// </summary>
    public abstract class XdeSuperBehaviour : XdeBehaviour
    {
        /// <summary>
        /// What a generated sub component stands for on the Unity side.
        /// </summary>
        public class SubReference
        {
            public XdeBehaviour behaviour;
            public IUnityEditorComponent component;
        }

        [Tooltip("Resolution of the meshes fetched from the server")]
        public int meshRes = 20;

        /// <summary>
        /// Run before and after a command on a local server (the editor starts and stops the
        /// server there); a false answer from the first cancels the command.
        /// </summary>
        public static event Func<bool> runInLocalServerPreCommand;
        public static event Func<bool> runInLocalServerPostCommand;

        /// <summary>
        /// The adapter of this behaviour made for a local server, or null when this behaviour
        /// resolves as a plain editor behaviour.
        /// </summary>
        public abstract IUnitySuperComponent GetSuperComponentForResolve();

        /// <summary>
        /// The behaviours that must exist on the server before this one.
        /// </summary>
        public abstract IXdeEditorBehaviour[] GetDependenciesForResolve();

        /// <summary>
        /// Builds this behaviour and its dependencies on a local server, runs the action there and
        /// clears the server again. False when the server could not be reached or built.
        /// </summary>
        protected async Task<bool> RunInLocalServerAsync(Func<Task> action, Action<string, float> progressAction)
        {
            if (runInLocalServerPreCommand != null)
                foreach (Func<bool> pre in runInLocalServerPreCommand.GetInvocationList())
                    if (!pre())
                        return false;

            var scr = new SuperComponentResolve();
            bool result = false;
            try
            {
                progressAction?.Invoke("Connecting to the server", 0f);
                if (await scr.InitializeServerConnection())
                {
                    progressAction?.Invoke("Creating the components", 0.2f);
                    result = await scr.ResolveAsync(this);
                    if (result)
                    {
                        progressAction?.Invoke("Running", 0.5f);
                        result = await scr.Pump(action());
                    }
                    progressAction?.Invoke("Cleaning the server", 0.9f);
                    await scr.Pump(scr.Client.CLEAR_SCENEAsync());
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                result = false;
            }
            finally
            {
                scr.EndResolveComponentsClientSide();
                progressAction?.Invoke("Done", 1f);
                if (runInLocalServerPostCommand != null)
                    foreach (Func<bool> post in runInLocalServerPostCommand.GetInvocationList())
                        post();
            }
            return result;
        }

        public async void GenerateSubComponents(bool create, bool noPlayMode)
        {
            await GenerateSubComponentsAsync(create, noPlayMode);
        }

        /// <summary>
        /// Makes (create) or updates the child behaviours standing for the server sub components
        /// of this behaviour: from a local server outside play mode, else from the live component.
        /// </summary>
        public virtual async Task<bool> GenerateSubComponentsAsync(bool create, bool noPlayMode)
        {
            if (!noPlayMode)
            {
                if (UnityComponent?.ICComponent == null)
                    return false;
                GenerateSubBehaviours(UnityComponent.ICComponent, create);
                return true;
            }
            IUnitySuperComponent super = null;
            return await RunInLocalServerAsync(() =>
            {
                super = SuperComponentResolve.LastSuperComponent;
                if (super?.ICComponent != null)
                    GenerateSubBehaviours(super.ICComponent, create);
                return Task.CompletedTask;
            }, null);
        }

        /// <summary>
        /// A child object per sub component (named after its entity), with the behaviour its
        /// client type maps to, marked generated; references between sub components are set once
        /// every behaviour exists.
        /// </summary>
        protected void GenerateSubBehaviours(IClientComponent root, bool create)
        {
            var map = new Dictionary<IClientComponent, SubReference>();
            List<IClientComponent> subs = root.getSubComponents();
            List<string> names = root.getSubComponentsEntities();
            for (int i = 0; i < subs.Count; i++)
            {
                IClientComponent cc = subs[i];
                if (cc == null
                    || !UCBehaviourMap.CC2BMap.TryGetValue(cc.GetType(), out Type behaviourType)
                    || !UCBehaviourMap.CC2UCMap.TryGetValue(cc.GetType(), out Type ucType))
                    continue;
                string name = names != null && i < names.Count ? names[i] : cc.getType() + "_" + i;
                Transform t = transform.Find(name);
                if (t == null)
                {
                    if (!create)
                        continue;
                    t = new GameObject(name).transform;
                    t.SetParent(transform, false);
                }
                var behaviour = (XdeBehaviour)(t.GetComponent(behaviourType) ?? t.gameObject.AddComponent(behaviourType));
                behaviour.generated = true;
                map[cc] = new SubReference { behaviour = behaviour, component = (IUnityEditorComponent)Activator.CreateInstance(ucType, true) };
            }
            foreach (var kv in map)
                kv.Value.component.ConfigureBehaviour(kv.Value.behaviour, kv.Key, map);
        }
    }

    /// <summary>
    /// A temporary connection to the physics server outside play mode, and the building of
    /// behaviours on it through their resolve adapters (IXdeEditorBehaviour).
    /// </summary>
    public class SuperComponentResolve
    {
        /// <summary>
        /// Real-time limit of each wait on the server.
        /// </summary>
        const double timeoutSeconds = 10;

        private XsmServer m_server = new XsmServer();
        private ClientDescription m_desc;
        private XdeClient m_client;

        public XdeClient Client => m_client;

        /// <summary>
        /// The super adapter built by the last ResolveAsync.
        /// </summary>
        public static IUnitySuperComponent LastSuperComponent { get; private set; }

        /// <summary>
        /// Connects a client of its own (the client settings' connection, under another id) and
        /// initializes it; false when the server does not answer in time.
        /// </summary>
        public async Task<bool> InitializeServerConnection()
        {
            ClientDescription desc = ClientSettings.getClientSettings().desc;
            m_desc = new ClientDescription
            {
                id = desc.id + "_resolve",
                role = desc.role,
                appName = desc.appName,
                isPrimary = true,
                useEmbeddedServer = desc.useEmbeddedServer,
                connection = desc.connection ?? new ConnectionSettings()
            };
            if (!m_server.Initialize(m_desc, out m_client))
                return false;

            xsm2.XsmClient xsm = m_client.XsmClient;
            ConnectionSettings c = m_desc.connection;
            bool embedded = m_desc.useEmbeddedServer && XsmServer.IsEmbeddedServerAvailable();
            string endpoint = embedded ? "ws://127.0.0.1:" + c.serverPort + "/ws" : c.getServerUri();
            string realm = embedded ? "xsm_server" : c.serverRealm;

            xsm.TransportConnect(endpoint, c.getProxyData(), c.trustAllCertificates, false);
            if (!await Wait(() => xsm.ConnectedToTransport))
            {
                Debug.LogError("No physics server at " + endpoint);
                return false;
            }
            if (!await Pump(xsm.OpenSession(realm, m_desc.id, c.location, c.userName, c.password))
                || !await Wait(() => xsm.ConnectedToServer))
            {
                Debug.LogError("No session on the physics server " + endpoint);
                return false;
            }
            return await Pump(m_client.init());
        }

        /// <summary>
        /// Creates, configures and registers on the server the dependencies of a super behaviour,
        /// then the behaviour itself (its super adapter, or its editor adapter).
        /// </summary>
        public async Task<bool> ResolveAsync(XdeSuperBehaviour super)
        {
            var components = new List<IUnityEditorComponent>();
            foreach (IXdeEditorBehaviour dependency in super.GetDependenciesForResolve())
                if (dependency != null)
                    components.Add(dependency.GetComponentForResolve());

            LastSuperComponent = super.GetSuperComponentForResolve();
            if (LastSuperComponent != null)
                components.Add(LastSuperComponent);
            else if (super is IXdeEditorBehaviour self)
                components.Add(self.GetComponentForResolve());
            // Referenced components come first: bodies, then their colliders, then joints.
            components = components.OrderBy(c => c.GetBehaviour() is XdeBody ? 0 : c.GetBehaviour() is XdeMeshCollider ? 1 : c.GetBehaviour() is XdeJoint ? 2 : 3).ToList();

            m_client.Clear();
            foreach (IUnityEditorComponent c in components)
                if (!await Pump(Invoke(c, "CreateInNoPlayModeAsync", m_client) as Task ?? Task.CompletedTask))
                    return false;
            foreach (IUnityEditorComponent c in components)
            {
                c.GenericConfigure();
                Invoke(c, "ConfigureInNoPlayMode");
            }
            return await Pump(m_client.send_scene_to_server()) && await Pump(m_client.CREATE_COMPONENTSAsync()) && await Pump(m_client.CONFIGURE_COMPONENTSAsync())
                && await Pump(m_client.REGISTER_COMPONENTS());
        }

        /// <summary>
        /// The adapters declare these methods themselves (not as overrides), so they are found on
        /// the adapter's own type.
        /// </summary>
        private static object Invoke(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m?.Invoke(target, args);
        }

        public void EndResolveComponentsClientSide()
        {
            if (m_client != null)
            {
                m_client.Clear();
                m_client.Dispose();
                m_client.XsmClient?.Dispose();
            }
            m_server.Dispose(m_desc, ref m_client);
            m_client = null;
        }

        /// <summary>
        /// Pumps this client's messages until the task ends; false on a fault, a -1 result or a
        /// timeout.
        /// </summary>
        public async Task<bool> Pump(Task task)
        {
            bool done = await Wait(() => task.IsCompleted);
            if (!done || task.IsFaulted || task.IsCanceled)
            {
                if (task.IsFaulted)
                    Debug.LogError(task.Exception.InnerException ?? task.Exception);
                return false;
            }
            return !(task is Task<int> ti && ti.Result == -1) && !(task is Task<bool> tb && !tb.Result);
        }

        private async Task<bool> Wait(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                m_client?.XsmClient?.Update();
                await Task.Yield();
            }
            return true;
        }
    }
}
