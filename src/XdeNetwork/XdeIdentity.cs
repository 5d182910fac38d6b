using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using UnityEngine.Serialization;

using xsm.wamp;

using Zenject;

using RalmeTor.Core;

namespace XdeNetwork
{
	/// <summary>
	/// Defines a XDE Network Object Identity, with statefull and imperative
	/// messaging capacities.
	/// <para>Behaviors must be identified to be the state/action emitter that
	/// will be resolve at every location (TCP server in the middleware).</para>
	/// <para>It defines a <see cref="XdePermissionFilter">permission filter</see>,
	/// used to allow/deny the instantiation of the GameObject to which it is
	/// attached, as well as a drawer for managing its clientId in the inspector.</para>
	/// <para>Changes to the identifier can only be applied use the methods <see cref="ActivateLocalIdentity"/>
	/// or <see cref="ActivateRemoteIdentity"/>, and not in the editor, once the middleware
	/// session has started, so that the middleware is always keeping up to date.</para>
	/// </summary>
	[AddComponentMenu("XDE/Network/Xde Identity")]
	[DisallowMultipleComponent]
	public class XdeIdentity : MonoBehaviour, IXdePermissionFilter
	{
		/// <summary>
		/// Stores RPC definition and topics.
		/// </summary>
		private Dictionary<string, XdeRPCInfo> myRPCs = new Dictionary<string, XdeRPCInfo>();
		/// <summary>
		/// Stores SyncVar information and their callback.
		/// </summary>
		private Dictionary<string, XdeSyncVarInterface> mySVars = new Dictionary<string, XdeSyncVarInterface>();

		/// <summary>
		/// Stores called RPC when they could be possible.
		/// <para>Once the object exists on all clients, all the RPCs registered in
		/// this buffer are called.</para>
		/// </summary>
		private List<RPCCall> buffered_calls = new List<RPCCall>();

		/// <summary>
		/// Defines client identifier that has sync var authority.
		/// If a component required this property, and no clientId is defined,
		/// it is considered to be shared by all clients.
		/// </summary>
		[FormerlySerializedAs("sync_master")]
		[Tooltip("The clientId defines which client has the authority on synchronized variables. " +
		         "When adding the XdeIdentity next to specific components, the clientId also " +
		         "defines which client will send data to the physics engine (for example, a desired frame for a XdeCartesianPDCoupling, " +
		         "or a XdeTransform device) ; if no clientId is defined, all clients will send data.")]
		public string clientId = "primary";


		/// <summary>
		/// Allows to make RPC name topic uniques.
		/// </summary>
		private const string TOPIC_RPC = "XDERPC.";

		/// <summary>
		/// Allows to make SyncVar topic uniques.
		/// </summary>
		private const string TOPIC_SYNC = "XDESYNCVAR.";

		/// <summary>
		/// Gets whether an identity is activated, that will be the case on remote objects
		/// as soon as the <see cref="networkID">networkID</see> is set.
		/// <para>On the client side, the identity will be activated once input/output
		/// informations are all connected to the middleware. It won't be possible then to
		/// change the identifier.</para>
		/// </summary>
		public bool Activated
		{
			get { return activated; }
		}
		
		/// <summary>
		/// Standard Zenject entry point.
		/// </summary>
		[Inject]
		private void Init()
		{
			LookForRPC();
			LookForSyncVar();

			if (!m_client.serverOK)
			{
				m_client.OnSessionConnection += OnConnectedToSession;
			}

			NameTopics();
			ActivateIdentity();
		}

		/// <summary>
		/// Bind all callbacks as soon as the client is connected to the middleware.
		/// </summary>
		/// <param name="id">The client ID.</param>
		/// <returns>An empty task.</returns>
		private System.Threading.Tasks.Task OnConnectedToSession(ulong id)
		{
			BindCallBacks();
			return System.Threading.Tasks.Task.FromResult(0);
		}

		private void Reset()
		{
			ResetId();
		}
		
		private void Awake()
		{
			foreach (IXdePermissionUser o in GetComponents<IXdePermissionUser>())
			{
				o.UpdatePermission();
			}
		}

		/// <summary>
		/// Changes the network identifier, that should happen before <see cref="ActivateIdentity">ActivateIdentity</see>
		/// or it will rebind all callback and all synchronized variables.
		/// </summary>
		/// <param name="id">New identifier</param>
		/// <seealso cref="ActivateLocalIdentity(GameObject)"/>
		/// <seealso cref="ActivateRemoteIdentity(GameObject, int)"/>
		public async void ChangeNetworkId(int id)
		{
			bool hasBeenApplied = id != identifier;
			identifier = id;

			if (hasBeenApplied)
			{
				NameTopics();
			}
			
			if (cbBounds && hasBeenApplied)
			{
				await UnbindCallBacksAsync();
				BindCallBacks();
			}
		}

		/// <summary>
		/// Activates the identity. A non-active identity means that no RPC
		/// nor SyncVar will be bound to a middleware object. This makes RPC
		/// called quickly with no effect on local object, and synchronized
		/// variable values as immutable.
		/// </summary>
		public void ActivateIdentity()
		{
			if (!activated && m_client.serverOK)
			{
				BindCallBacks();
				activated = true;
			}
		}

		/// <summary>
		/// Deactivates the identity, and unbinds all RPCs and Synchronized variables.
		/// MUST NOT be called after <see cref="ActivateIdentity">ActivateIdentity</see>,
		/// it will results in memory leaks in the middleware as it will unbind a NULL callback.
		/// </summary>
		public async void DeactivateIdentity()
		{
			await DeactivateIdentityAsync();
		}

		/// <summary>
		/// Deactivates the Unity client ; it must be done at the end of the simulation,
		/// so that the network identity is no longer activated (because it has already been unbound in the scene manager).
		/// Thus it won't erase the identity from the middleware (which might happen if it just waited for the scene to be unloaded).
		/// </summary>
		/// <seealso cref="XdeCoupling.DeactivateClient">XdeCoupling.DeactivateClient</seealso>
		/// <seealso cref="XdeTransform.DeactivateClient">XdeTransform.DeactivateClient</seealso>
		/// <returns>A <see cref="System.Threading.Tasks.Task">Task</see>allowing to wait for unbinding to completed.</returns>
		public async System.Threading.Tasks.Task DeactivateIdentityAsync()
		{
			if (!activated)
			{
				return;
			}
			
			activated = false;
			if (cbBounds)
			{
				await UnbindCallBacksAsync();
			}
		}

		/// <summary>
		/// Resets the network identifier to the instance ID of the component.
		/// The activation must occur only in edition time, not in play mode,
		/// because being reset between two simulation could lead to mistakes.
		/// <para>It is mainly used as an editor function.</para>
		/// </summary>
		/// <returns>true if the network identifier has been set, false otherwise.</returns>
		public bool ResetId()
		{
			// In edition mode, the GameObject can be a prefab.
			// Even though when duplicated, the prefab ID is the same for both dupes.
			// Thus, XDE application will get a ClientStateChangeEvent when first XdeIdentity
			// is deleted. When the second one will be deleted, the application will crash.
			// Since both will have the same identification.
			//
			// So, in order to avoid that, everything is based upon the instance ID.
			#if !UNITY_IOS
			if (!Application.isPlaying && identifier != GetInstanceID())
			{
				identifier = GetInstanceID();

				return true;
			}
			#endif

			return false;
		}
		
		/// <summary>
		/// Activates network identity as being local to the Unity process.
		/// Identifier is generated as a unique non-zero number, and returned.
		/// </summary>
		/// <param name="go">GameObject that contains the identity.</param>
		/// <returns>Generated instance identifier.</returns>
		/// <seealso cref="ChangeNetworkId(int)"/>
		public static int ActivateLocalIdentity(GameObject go)
		{
			var identity = go.GetComponent<XdeIdentity>();

			if (identity == null)
				return 0;

			int genID = identity.GetInstanceID();
			identity.ChangeNetworkId(genID);
			identity.ActivateIdentity();

			return genID;
		}
		
		/// <summary>
		/// Activates network identity of the given GameObject based on a
		/// unique identifier. The number is user-defined, but must be set
		/// and unique across all existing objects.
		/// </summary>
		/// <param name="go">GameObject that contains the identity.</param>
		/// <param name="id">Unique non-zero identifier of the instance over all clients.</param>
		/// <seealso cref="ChangeNetworkId(int)"/>
		public static void ActivateRemoteIdentity(GameObject go, int id)
		{
			var identity = go.GetComponent<XdeIdentity>();
			
			if (identity == null)
				return;
			
			identity.ChangeNetworkId(id);
			identity.ActivateIdentity();
		}

		/// <summary>
		/// Same as <see cref="ActivateLocalIdentity(GameObject)"/>, with returns
		/// a list of integers. This allow to activate any GameObject and its
		/// child GameObject.
		/// </summary>
		/// <param name="go">Parent GameObject</param>
		/// <returns>List of generated ID</returns>
		public static XSMList<int> ActivateLocalIdentities(GameObject go)
		{
			XSMList<int> list = new XSMList<int>();
			
			XdeIdentity[] identities = go.GetComponentsInChildren<XdeIdentity>();
			for (int i=0; i<identities.Length; i++)
			{
				int genID = identities[i].GetInstanceID();
				identities[i].ChangeNetworkId(genID);

				list.Add(genID);
			}

			return list;
		}
		
		/// <summary>
		/// Same as <see cref="ActivateRemoteIdentity(GameObject, int)"/>, with different parameter type.
		/// </summary>
		/// <param name="go">GameObject with the identity.</param>
		/// <param name="UIDList">List of unique identifier, one for each XdeIdentity component.</param>
		public static void ActivateRemoteIdentities(GameObject go, XSMList<int> UIDList)
		{
			XdeIdentity[] identities = go.GetComponentsInChildren<XdeIdentity>();
			if (identities.Length != UIDList.Count)
			{
				Debug.LogError("trying to activate uneven number of identities");
				return;
			}

			for (int i=0; i<identities.Length; i++)
			{
				identities[i].ChangeNetworkId(UIDList[i]);
			}
		}

		/// <summary>
		/// Binds all callback to the middleware.
		/// </summary>
		/// <seealso cref="UnbindCallBacksAsync"/>
		public void BindCallBacks()
		{
			if (cbBounds)
			{
				return;
			}
			
			cbBounds = true;

			xsm2.XsmClient client = m_client.xsmClient;

			//first, bind SVars
			foreach (XdeSyncVarInterface SV in mySVars.Values)
			{
				SV.Bind(client);
			}

			//then bind RPCs
			string topic_end = "."+m_config.desc.id;
			foreach (XdeRPCInfo rpc in myRPCs.Values)
			{
				string topic = rpc.topic;
				if (rpc.info.GetParameters().Length == 0)
				{
					var handler = (System.Action)rpc.info.CreateDelegate(typeof(System.Action), rpc.component);
					rpc.task = client.bind_rpc(topic, handler);
					rpc.taskLocal = client.bind_rpc(topic + topic_end, handler);
				}
				else
				{
					rpc.task = client.bind_rpc(topic, rpc.info, rpc.component);
					rpc.taskLocal = client.bind_rpc(topic + topic_end, rpc.info, rpc.component);
				}
			}
		}
		
		/// <summary>
		/// Unbinds all callbacks from the middleware.
		/// </summary>
		/// <seealso cref="BindCallBacks"/>
		public async System.Threading.Tasks.Task UnbindCallBacksAsync()
		{
			if (!cbBounds || !m_client.serverOK)
			{
				return;
			}
			
			cbBounds = false;

			foreach (XdeSyncVarInterface SV in mySVars.Values)
			{
				await SV.UnbindAsync(m_client.xsmClient);
			}


			foreach (XdeRPCInfo rpc in myRPCs.Values)
			{
				if (rpc.task != null)
				{
					await m_client.xsmClient.unbind_rpc(rpc.task.Result);
				}
				if (rpc.taskLocal != null)
				{
					await m_client.xsmClient.unbind_rpc(rpc.taskLocal.Result);
				}
			}
		}

		/// <summary>
		/// Looks for RPCs in all <see cref="Component">component</see> attached
		/// to the GameObject with a XdeIdentity component.
		/// </summary>
		private void LookForRPC()
		{
			myRPCs.Clear();
			Component[] comps = GetComponents<Component>();

			foreach(Component c in comps)
			{
				if (c == null)
					continue;

				foreach (MethodInfo minfo in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					object[] list = minfo.GetCustomAttributes(true);
					foreach (object att in list)
					{
						if (att is XdeRPC)
						{
							AddRPC(minfo, c);
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Checks whether the given <paramref name="ptype">parameter type</paramref>
		/// is a supported argument, that is globally registered and serializable by msgpack.
		/// </summary>
		/// <param name="ptype">Type to test.</param>
		/// <returns>True if the class is supported, false otherwise.</returns>
		private static bool CheckParameterValidity(System.Type ptype)
		{
			return xsm.serialization.msgpack.Registry.IsRegistered(ptype);
		}

		/// <summary>
		/// Checks whether the given <paramref name="info">method information</paramref>
		/// is a supported RPC for middleware interactions. Every argument must be
		/// serializable with msgpack, and a RPC cannot return a task.
		/// </summary>
		/// <param name="info">Method information to test.</param>
		/// <returns>True if the method information is a valid RPC, false otherwise.</returns>
		private static bool CheckMethodValidity(MethodInfo info)
		{
			if (info.ReturnType.ToString().StartsWith("System.Threading.Tasks.Task"))
				return false;

			if (info.GetParameters().Length == 0)
				return true;

			foreach (ParameterInfo pinfo in info.GetParameters())
			{
				if (!CheckParameterValidity(pinfo.ParameterType))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Defines binder delegates for sync var, so that it is typed the
		/// same as WAMP client RPC binding method.
		/// </summary>
		/// <param name="topic">Topic name, unique over the session registration part.</param>
		/// <param name="cb">RPC callback.</param>
		/// <returns>A task id.</returns>
		private delegate System.Threading.Tasks.Task<Id> rpcBinder(string topic, System.Delegate cb);

		/// <summary>
		/// Adds an RPC based on the <paramref name="info">method information</paramref>.
		/// It check if the method is a valid RPC, and add it it the internal registery if
		/// no method with the same name has been found.
		/// </summary>
		/// <param name="info">Method information of the RPC.</param>
		/// <param name="c">Component that contains this RPC.</param>
		/// <exception cref="System.InvalidOperationException">This exception is thrown if a RPC with the
		/// same name as <paramref name="info"/> has already been registered.</exception>
		private void AddRPC(MethodInfo info, Component c)
		{
			if (CheckMethodValidity(info))
			{
				if (myRPCs.ContainsKey(info.Name))
				{
					throw new System.InvalidOperationException("two RPC can't have the same name in the same gameobject");
				}
				else
				{
					XdeRPCInfo rpc = new XdeRPCInfo();
					rpc.info = info;
					rpc.component = c;

					myRPCs[info.Name] = rpc;
				}
			}
			else
			{
				Debug.LogWarning("RPC <"+info.Name+"> format is not supported");
			}
		}

		/// <summary>
		/// Gathers all <see cref="Component">component</see> of the gameObject that
		/// are decorated with <see cref="XdeSyncVar">XdeSyncVar</see> attribute.
		/// </summary>
		private void LookForSyncVar()
		{
			mySVars.Clear();
			Component[] comps = GetComponents<Component>();

			foreach(Component c in comps)
			{
				if (c == null)
					continue;

				foreach (FieldInfo finfo in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					object[] list = finfo.GetCustomAttributes(true);
					for (int i=0; i<list.Length; i++)
					{
						if (list[i] is XdeSyncVar)
						{
							XdeSyncVar attribute = list[i] as XdeSyncVar;
							AddSyncVar(finfo, c, attribute.m_hook);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a synchronized variable to the list, and connects it, with the given <paramref name="hook">callback</paramref>
		/// to the network interface.
		/// </summary>
		/// <param name="info">Field information.</param>
		/// <param name="c">Component that contains this field.</param>
		/// <param name="hook">Optional callback name.</param>
		/// <exception cref="System.InvalidOperationException">The exception is thrown if two synchronized
		/// variables have the same name. The network interface uses the name as topic.</exception>
		private void AddSyncVar(FieldInfo info, Component c, string hook)
		{
			if (CheckParameterValidity(info.FieldType))
			{
				if (mySVars.ContainsKey(info.Name))
				{
					throw new System.InvalidOperationException("two synchronized variables can't have the same name in the same gameobject");
				}
				else
				{
					XdeSyncVarInterface svar = XdeSyncVarInterface.CreateVarInterface(info,
						c, hook);
					mySVars[info.Name] = svar;
				}
			}
			else
			{
				Debug.LogWarning("Sync Var <"+info.Name+"> type is not supported");
			}
		}

		/// <summary>
		/// Calls a RPC locally, and calls this RPC within the middleware.
		/// <para>If <paramref name="mode"/> is <see cref="XdeRPCMode.Server"/>,
		/// the behavior will be invoked locally.</para>
		/// </summary>
		/// <param name="methodName">Name of the RPC</param>
		/// <param name="mode">RPC mode.</param>
		/// <param name="buffered">Has no influence.</param>
		/// <param name="parameters">Additional parameters.</param>
		[System.Obsolete("Call RPC with a direct link to a callback, the buffered arg is no longer used")]
		public void CallRPC(string methodName, XdeRPCMode mode, bool buffered, params object[] parameters)
		{
			if (myRPCs.ContainsKey(methodName))
			{
				if (mode == XdeRPCMode.Server)
				{
					DirectInvocation(myRPCs[methodName], parameters);
				}
				SendRPC(myRPCs[methodName], null, parameters);
			}
			else
			{ 
                Debug.LogError("RPC called with unregistered method name : " + methodName); 
			}
		}

		/// <summary>
		/// Calls a RPC on the given client only, through the middleware.
		/// </summary>
		/// <param name="methodName">Name of the RPC,</param>
		/// <param name="clientName">Destination client.</param>
		/// <param name="parameters">Additional parameters.</param>
		[System.Obsolete("Call RPC with a direct link to a callback, the buffered arg is no longer used")]
		public void CallRPCOnClient(string methodName, string clientName, params object[] parameters)
		{
			if (myRPCs.ContainsKey(methodName))
			{
				SendRPC(myRPCs[methodName], clientName, parameters);
			}
			else
			{ 
                Debug.LogError("RPC called with unregistered method name : " + methodName); 
			}
		}


		/// <summary>
		/// Calls the <paramref name="methodName">given RPC</paramref>.
		/// </summary>
		/// <param name="methodName">RPC to call</param>
		/// <param name="mode">RPC destination mode.</param>
		/// <param name="destination">Client destination</param>
		/// <param name="parameters">Additional parameters</param>
		public void CallRPC(string methodName, XdeRPCMode mode, string destination, params object[] parameters)
		{
			if (myRPCs.ContainsKey(methodName))
			{
				if (mode == XdeRPCMode.Server)
				{
					DirectInvocation(myRPCs[methodName], parameters);
				}

				SendRPC(myRPCs[methodName], mode == XdeRPCMode.Client ? destination : null, parameters);
			}
			else
			{
				Debug.LogWarning(methodName + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}

		/// <summary>
		/// Calls the given RPC. Since a <see cref="System.Action">callback</see> does not contain
		/// the method name, the <see cref="System.Reflection.MethodInfo">info</see> of the <paramref name="callback"/>
		/// is extracted and searched in the known RPC format.
		/// </summary>
		/// <param name="callback">RPC to send.</param>
		/// <param name="mode">Destination mode.</param>
		/// <param name="destination">Client name.</param>
		public void CallRPC(System.Action callback, XdeRPCMode mode = XdeRPCMode.All, string destination = null)
		{
			string name = callback.Method.Name;

			if (myRPCs.ContainsKey(name))
			{
				if (mode == XdeRPCMode.Server)
				{
					callback();
				}

				if (cbBounds)
				{
					if (mode != XdeRPCMode.Client)
					{
						m_client.xsmClient.send_rpc(myRPCs[name].topic, false);
					}
					else if (destination != null && destination.Length > 0)
					{
						m_client.xsmClient.send_rpc(myRPCs[name].topic + "." + destination, false);
					}
				}
			}
			else
			{
				Debug.LogWarning(name + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}

		/// <summary>
		/// Calls the given RPC. Since a <see cref="System.Action">callback</see> does not contain
		/// the method name, the <see cref="System.Reflection.MethodInfo">info</see> of the <paramref name="callback"/>
		/// is extracted and searched in the known RPC format.
		/// </summary>
		/// <param name="callback">RPC to send.</param>
		/// <param name="mode">Destination mode.</param>
		/// <param name="destination">Client name.</param>
		/// <param name="arg0">RPC first parameter.</param>
		public void CallRPC<A0>(System.Action<A0> callback, XdeRPCMode mode, string destination, A0 arg0)
		{
			string name = callback.Method.Name;
			if (myRPCs.ContainsKey(name))
			{
				if (mode == XdeRPCMode.Server)
				{
					callback(arg0);
				}

				if (cbBounds)
				{
					if (mode != XdeRPCMode.Client)
					{
						m_client.xsmClient.send_rpc(myRPCs[name].topic, false, arg0);
					}
					else if (destination != null && destination.Length > 0)
					{
						m_client.xsmClient.send_rpc(myRPCs[name].topic + "." + destination, false, arg0);
					}
				}
			}
			else
			{
				Debug.LogWarning(name + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}

		/// <summary>
		/// Calls the given RPC. Since a <see cref="System.Action">callback</see> does not contain
		/// the method name, the <see cref="System.Reflection.MethodInfo">info</see> of the <paramref name="callback"/>
		/// is extracted and searched in the known RPC format.
		/// </summary>
		/// <param name="callback">RPC to send.</param>
		/// <param name="mode">Destination mode.</param>
		/// <param name="destination">Client name.</param>
		/// <param name="arg0">RPC first parameter.</param>
		/// <param name="arg1">RPC second parameter.</param>
		public void CallRPC<A0, A1>(System.Action<A0, A1> callback, XdeRPCMode mode, string destination, A0 arg0, A1 arg1)
		{
			string name = callback.Method.Name;
			if (myRPCs.ContainsKey(name))
			{
				if (mode == XdeRPCMode.Server)
				{
					callback(arg0, arg1);
				}
				
				if (cbBounds)
				{
					if (mode != XdeRPCMode.Client)
					{
						m_client.xsmClient.send_rpc(myRPCs[name].topic, false, arg0, arg1);
					}
					else if (destination != null && destination.Length > 0)
					{
						m_client.xsmClient.send_rpc(myRPCs[name].topic + "." + destination, false, arg0, arg1);
					}
				}
			}
			else
			{
				Debug.LogWarning(name + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}
		
		/// <summary>
		/// Calls the given RPC. Since a <see cref="System.Action">callback</see> does not contain
		/// the method name, the <see cref="System.Reflection.MethodInfo">info</see> of the <paramref name="callback"/>
		/// is extracted and searched in the known RPC format.
		/// </summary>
		/// <param name="callback">RPC to send.</param>
		/// <param name="mode">Destination mode.</param>
		/// <param name="destination">Client name.</param>
		/// <param name="arg0">RPC first parameter.</param>
		/// <param name="arg1">RPC second parameter.</param>
		/// <param name="arg2">RPC third parameter.</param>
		public void CallRPC<A0, A1, A2>(System.Action<A0, A1, A2> callback, XdeRPCMode mode, string destination, A0 arg0, A1 arg1, A2 arg2)
		{
			string name = callback.Method.Name;
			if (myRPCs.ContainsKey(name))
			{
				if (mode == XdeRPCMode.Server)
				{
					callback(arg0, arg1, arg2);
				}
				
				if (cbBounds)
				{
					if (mode != XdeRPCMode.Client)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2>(myRPCs[name].topic, false, arg0, arg1, arg2);
					}
					else if (destination != null && destination.Length > 0)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2>(myRPCs[name].topic + "." + destination, false, arg0, arg1, arg2);
					}
				}
			}
			else
			{
				Debug.LogWarning(name + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}
		
		/// <summary>
		/// Calls the given RPC. Since a <see cref="System.Action">callback</see> does not contain
		/// the method name, the <see cref="System.Reflection.MethodInfo">info</see> of the <paramref name="callback"/>
		/// is extracted and searched in the known RPC format.
		/// </summary>
		/// <param name="callback">RPC to send.</param>
		/// <param name="mode">Destination mode.</param>
		/// <param name="destination">Client name.</param>
		/// <param name="arg0">RPC first parameter.</param>
		/// <param name="arg1">RPC second parameter.</param>
		/// <param name="arg2">RPC third parameter.</param>
		/// <param name="arg3">RPC fourth parameter.</param>
		public void CallRPC<A0, A1, A2, A3>(System.Action<A0, A1, A2, A3> callback, XdeRPCMode mode, string destination,
		                                    A0 arg0, A1 arg1, A2 arg2, A3 arg3)
		{
			string name = callback.Method.Name;
			if (myRPCs.ContainsKey(name))
			{
				if (mode == XdeRPCMode.Server)
				{
					callback(arg0, arg1, arg2, arg3);
				}

				if (cbBounds)
				{
					if (mode != XdeRPCMode.Client)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2, A3>(myRPCs[name].topic, false, arg0, arg1, arg2, arg3);
					}
					else if (destination != null && destination.Length > 0)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2, A3>(myRPCs[name].topic + "." + destination, false, arg0, arg1, arg2, arg3);
					}
				}
			}
			else
			{
				Debug.LogWarning(name + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}
		
		/// <summary>
		/// Calls the given RPC. Since a <see cref="System.Action">callback</see> does not contain
		/// the method name, the <see cref="System.Reflection.MethodInfo">info</see> of the <paramref name="callback"/>
		/// is extracted and searched in the known RPC format.
		/// </summary>
		/// <param name="callback">RPC to send.</param>
		/// <param name="mode">Destination mode.</param>
		/// <param name="destination">Client name.</param>
		/// <param name="arg0">RPC first parameter.</param>
		/// <param name="arg1">RPC second parameter.</param>
		/// <param name="arg2">RPC third parameter.</param>
		/// <param name="arg3">RPC fourth parameter.</param>
		/// <param name="arg4">RPC fifth parameter.</param>
		public void CallRPC<A0, A1, A2, A3, A4>(System.Action<A0, A1, A2, A3, A4> callback, XdeRPCMode mode, string destination,
		                                        A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
		{
			string name = callback.Method.Name;
			if (myRPCs.ContainsKey(name))
			{
				if (mode == XdeRPCMode.Server)
				{
					callback(arg0, arg1, arg2, arg3, arg4);
				}

				if (cbBounds)
				{
					if (mode != XdeRPCMode.Client)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2, A3, A4>(myRPCs[name].topic, false, arg0, arg1, arg2, arg3, arg4);
					}
					else if (destination != null && destination.Length > 0)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2, A3, A4>(myRPCs[name].topic + "." + destination, false, arg0, arg1, arg2, arg3, arg4);
					}
				}
			}
			else
			{
				Debug.LogWarning(name + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}
		
		/// <summary>
		/// Calls the given RPC. Since a <see cref="System.Action">callback</see> does not contain
		/// the method name, the <see cref="System.Reflection.MethodInfo">info</see> of the <paramref name="callback"/>
		/// is extracted and searched in the known RPC format.
		/// </summary>
		/// <param name="callback">RPC to send.</param>
		/// <param name="mode">Destination mode.</param>
		/// <param name="destination">Client name.</param>
		/// <param name="arg0">RPC first parameter.</param>
		/// <param name="arg1">RPC second parameter.</param>
		/// <param name="arg2">RPC third parameter.</param>
		/// <param name="arg3">RPC fourth parameter.</param>
		/// <param name="arg4">RPC fifth parameter.</param>
		/// <param name="arg5">RPC sixth parameter.</param>
		public void CallRPC<A0, A1, A2, A3, A4, A5>(System.Action<A0, A1, A2, A3, A4, A5> callback, XdeRPCMode mode, string destination,
		                                            A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5)
		{
			string name = callback.Method.Name;
			if (myRPCs.ContainsKey(name))
			{
				if (mode == XdeRPCMode.Server)
				{
					callback(arg0, arg1, arg2, arg3, arg4, arg5);
				}

				if (cbBounds)
				{
					if (mode != XdeRPCMode.Client)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2, A3, A4, A5>(myRPCs[name].topic, false, arg0, arg1, arg2, arg3, arg4, arg5);
					}
					else if (destination != null && destination.Length > 0)
					{
						m_client.xsmClient.send_rpc<A0, A1, A2, A3, A4, A5>(myRPCs[name].topic + "." + destination, false, arg0, arg1, arg2, arg3, arg4, arg5);
					}
				}
			}
			else
			{
				Debug.LogWarning(name + " RPC was not found in "+transform.name+" gameObject", this);
			}
		}

		public void TakeAuthority()
		{
			this.CallRPC<string>(SetSyncPrimary, XdeRPCMode.All, null, this.m_config.desc.id);
		}

		/// <summary>
		/// Sets the current sync primary, that will be the <paramref name="s">client</paramref>
		/// identified with the given string.
		/// </summary>
		/// <param name="s">Client name</param>
		[XdeRPC]
		public void SetSyncPrimary(string s)
		{
			clientId = s;
		}

		/// <summary>
		/// Calls RPC directly, instead of using middleware messaging.
		/// </summary>
		/// <param name="info">Additional RPC information (method info).</param>
		/// <param name="parameters">Method parameters.</param>
		private void DirectInvocation(XdeRPCInfo info, object[] parameters)
		{
			info.info.Invoke(info.component, parameters);
		}
		
		/// <summary>
		/// Calls RPC within the middleware.
		/// </summary>
		/// <param name="info">Additional RPC information (method info).</param>
		/// <param name="destination">Client destination.</param>
		/// <param name="parameters">Method parameters.</param>
		private void SendRPC (XdeRPCInfo info, string destination, object[] parameters)
		{
			if (cbBounds)
			{
				if (destination == null || destination.Length == 0)
					m_client.xsmClient.send_rpc(info.topic, false, parameters);
				else
					m_client.xsmClient.send_rpc(info.topic + "." + destination, false, parameters);
			}
		}

		/// <summary>
		/// Reads and sends all sync vars to the middleware.
		/// </summary>
		public void FlushSyncVars()
		{
			if (m_config.desc.id != clientId)
				return;

			foreach(XdeSyncVarInterface sv in mySVars.Values)
			{
				sv.ReadValue();
				SendSyncVar(sv);
			}
		}

		public void UpdateVar(string varname, object value)
		{
			if (mySVars.ContainsKey(varname))
			{
				XdeSyncVarInterface v = mySVars[varname];
				v.SetValue(value);
				SendSyncVar(v);
			}
		}

		/// <summary>
		/// Unity standard LateUpdate, that will check for variables to update. A variable
		/// must be modified in order for its value to be sent to the middleware. Once read,
		/// its value is sent to the middleware.
		/// </summary>
		private void LateUpdate()
		{			
			if (m_config == null || m_config.desc.id != clientId || !cbBounds)
				return;

			foreach(XdeSyncVarInterface sv in mySVars.Values)
			{
				if (sv.CheckChanged())
				{
					sv.ReadValue();
					SendSyncVar(sv);
				}
			}
		}

		/// <summary>
		/// Sends a modified value to the middleware.
		/// </summary>
		/// <param name="info">SyncVar information.</param>
		private void SendSyncVar(XdeSyncVarInterface info)
		{
			info.Publish(m_client.xsmClient);
		}

		public bool HasPermission()
		{
			if (string.IsNullOrEmpty(clientId))
				return true;

			if (m_config == null || m_config.desc == null)
				return false;

			return clientId == m_config.desc.id;
		}

		/// <inheritdoc />
		public Dictionary<string, XdeSyncVarInterface> SyncVars => mySVars;

		/// <summary>
		/// Represents a called RPC, that can be buffered until the object exists
		/// on all clients.
		/// </summary>
		public class RPCCall
		{
			public string rpcname;
			public object[] args;
		}

		[SerializeField]
		[ReadOnly]
		private int identifier;

		/// <summary>
		/// Sets callbacks as bound.
		/// </summary>
		private bool cbBounds = false;
		/// <summary>
		/// Sets identity as active.
		/// </summary>
		private bool activated = false;

		/// <summary>
		/// Gets the globally unique network identifier.
		/// </summary>
		public int networkID
		{
			get { return identifier; }
		}
		
		/// <summary>
		/// Updates topic for network messaging (RPC and synchronized variable).
		/// </summary>
		private void NameTopics()
		{
			foreach (XdeSyncVarInterface svar in mySVars.Values)
			{
				svar.varTopic = TOPIC_SYNC + identifier.ToString() + "." + svar.info.Name;
			}
			foreach (XdeRPCInfo rpc in myRPCs.Values)
			{
				rpc.topic = TOPIC_RPC + identifier.ToString() + "." + rpc.info.Name;
			}
		}

		[Inject] private ClientConfig m_config;
		[Inject] private XsmClient m_client;
		
		private object[] sync_value = new object[1];
	}
}
