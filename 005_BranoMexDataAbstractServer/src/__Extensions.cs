/*
 * Registers the data-abstract engine with a dependency container. Engine.Load() runs first, then
 * Engine.ConnectionManager and a new LocalServiceActivator are registered as singletons.
 */
using BranoMex.DataAbstract;
using System.Data.Common;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
    public static class __Extensions {

        public static void RegisterDataAbstract(this IDependencyContainer self)
        {
            BranoMex.DataAbstract.Server.Engine.Load();
            self.RegisterSingleton(typeof(BranoMex.DataAbstract.Server.ConnectionManager), BranoMex.DataAbstract.Server.Engine.ConnectionManager);
            self.RegisterSingleton(typeof(ILocalServiceActivator), new LocalServiceActivator());
        }

    }
}
