/*
 * Static holder for the single registered ConnectionManager, plus helpers that acquire, activate,
 * deactivate and release local service instances for a session. Load first loads configuration if
 * needed; if no manager is registered, it creates one and calls its Load. Loaded is true only when
 * configuration is loaded and a manager is registered.
 */
using System;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
	[ServerConfiguration]
	public static class Engine
	{
		private static ConnectionManager fConnectionManager;

		public static ConnectionManager ConnectionManager
        {
			get
            {
                // Throws instead of returning null, so a manager must be registered before this is
                // read.
                if (fConnectionManager == null)
					throw new DAException("No connection manager has yet been registered");
                return fConnectionManager;
            }
		}

	    public static bool Loaded => Configuration.Loaded && IsConnectionManagerRegistered;

	    public static bool IsConnectionManagerRegistered => fConnectionManager != null;

	    public static void Load()
		{
			if (!Configuration.Loaded)
				Configuration.Load();

			if (!IsConnectionManagerRegistered)
			{
                var connectionEngine = new ConnectionManager(true);
                connectionEngine.Load();
            }
		}

		public static void RegisterConnectionManager(ConnectionManager manager)
		{
            // A null manager is ignored without error.
            if (manager == null)
				return;
            // A second registration throws unless the new manager is Designing, in which case it
            // replaces the current one.
            if ((fConnectionManager != null) && !manager.Designing)
				throw new DAException("A connection manager has been already registered");

            fConnectionManager = manager;
		}

        public static bool UnRegisterConnectionManager(ConnectionManager manager)
        {
            // Only the manager that is registered can unregister; any other returns false and
            // leaves the registration alone.
            if (fConnectionManager != manager)
                return false;
            
            fConnectionManager = null;
            
	        return true;
        }

	    public static void ActivateLocalService(object serviceInstance, Guid sessionId)
	    {
	        // Objects that don't implement IActivatableService, or are already active, are left
	        // untouched.
	        if (serviceInstance is IActivatableService service && !service.IsActive)
	            service.Activate(sessionId, false);
	    }

	    public static void DeactivateLocalService(object serviceInstance, Guid sessionId)
	    {
	        (serviceInstance as IActivatableService)?.Deactivate(sessionId);
	    }

	    public static object AcquireLocalService(string serviceName, Guid sessionId)
	    {
	        var classFactory = BranoMex.SDK.Server.Engine.ServiceManager.GetService(serviceName).ClassFactory;
	        var serviceInstance = classFactory.AcquireInstance(sessionId);
	        Engine.ActivateLocalService(serviceInstance, sessionId);
	        return serviceInstance;
	    }

        public static void ReleaseLocalService(object serviceInstance, Guid sessionId)
	    {
	        // Deactivation runs before Dispose, so the instance is still undisposed when it is
	        // deactivated.
	        Engine.DeactivateLocalService(serviceInstance, sessionId);
	        (serviceInstance as IDisposable)?.Dispose();
        }
	}
}
