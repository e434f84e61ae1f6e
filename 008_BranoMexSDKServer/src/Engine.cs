/*
 * Process-wide static holders for the server's manager objects, shared by every caller with no
 * locking. SessionManager, EventSinkManager and MessageQueueManager stay null until assigned.
 * ServiceManager and ObjectActivator start with default instances. Any assignment replaces the
 * object for every later reader, and RegisterSDK copies the first two into a container at the time
 * it is called.
 */
namespace BranoMex.SDK.Server
{
	public static class Engine
	{
		#region Properties

        private static ISessionManager _SessionManager;
	    public static ISessionManager SessionManager
        {
            get { return _SessionManager;}
            set { _SessionManager = value;}
        }

        private static IEventSinkManager _EventSinkManager;
	    public static IEventSinkManager EventSinkManager
        {
            get { return _EventSinkManager;}
            set { _EventSinkManager = value;}
        }

        private static IMessageQueueManager _MessageQueueManager;
	    public static IMessageQueueManager MessageQueueManager
        {
            get { return _MessageQueueManager;}
            set { _MessageQueueManager = value;}
        }

        /// <summary>
        /// Created when the class is first initialised, so ServiceManager is usable without setup.
        /// </summary>
        private static IServiceManager _ServiceManager = new ServiceManager();
        public static IServiceManager ServiceManager
		{
			get
			{
				return _ServiceManager;
			}
			set
			{
				_ServiceManager = value;
			}
		}

		/// <summary>
		/// The default activator is a SimpleContainer; assigning ObjectActivator replaces it for
		/// all later readers.
		/// </summary>
		private static IObjectActivator _ObjectActivator = new SimpleContainer();

		public static IObjectActivator ObjectActivator
		{
			get
			{
				return _ObjectActivator;
			}
			set
			{
				_ObjectActivator = value;
			}
		}

		#endregion
	}
}
