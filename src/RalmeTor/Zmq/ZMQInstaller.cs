using UnityEngine;
using XdeNetwork;
using Zenject;

namespace RalmeTor.Zmq
{
    // main zmq network module installer
    [AddComponentMenu("XDE/ZMQ/Xde ZMQ Installer")]
    public class ZMQInstaller : MonoInstaller
    {
	    /// <summary>
        /// Binds the network modules and the interfaces they are used through
        /// </summary>
        public override void InstallBindings()
        {
	        //init context so sockets can be initialzied to use
	        Container.Bind<XdeZMQContext>().AsSingle();
	        // The same single instance is bound under each interface, so Zenject calls Initialize
	        // and Dispose on the one shared context.
	        Container.Bind<IInitializable>().To<XdeZMQContext>().AsSingle();
	        Container.Bind<System.IDisposable>().To<XdeZMQContext>().AsSingle();
	        
	        //inter connection module
	        Container.Bind<XdeInterConnection>().AsSingle();
	        Container.Bind<IInitializable>().To<XdeInterConnection>().AsSingle();
	        Container.Bind<System.IDisposable>().To<XdeInterConnection>().AsSingle();
	        // Only the interconnection is ticked each frame; the other modules do not run per
	        // frame.
	        Container.Bind<ITickable>().To<XdeInterConnection>().AsSingle();
	        
	        //publisher module
	        Container.Bind<XdeZMQPublisher>().AsSingle();
	        Container.Bind<IInitializable>().To<XdeZMQPublisher>().AsSingle();
	        Container.Bind<System.IDisposable>().To<XdeZMQPublisher>().AsSingle();
	        
	        //LVC client module
	        Container.Bind<XdeZMQLVC>().AsSingle();
	        Container.Bind<IInitializable>().To<XdeZMQLVC>().AsSingle();
	        Container.Bind<System.IDisposable>().To<XdeZMQLVC>().AsSingle();

	        //bind the priorities of different parts
	        InitPriorities();
        }

        /// <summary>
        /// Sets the execution order of the bound modules
        /// </summary>
        void InitPriorities()
        {
            // Lower values initialize first: the context at 10 must exist before the publisher,
            // the interconnection and the LVC client open sockets on it.
            Container.BindExecutionOrder<XdeZMQContext>(10);
            Container.BindExecutionOrder<XdeZMQPublisher>(40);
            Container.BindExecutionOrder<XdeInterConnection>(50);
            Container.BindExecutionOrder<XdeZMQLVC>(60);
        }
    }
}
