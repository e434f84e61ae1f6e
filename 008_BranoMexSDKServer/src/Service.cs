using System;
using System.ComponentModel;
using System.Linq;
using BranoMex.SDK.Exceptions;

#if !__MonoCS__
#endif

namespace BranoMex.SDK.Server
{
    [ToolboxItem(false)]
    public class Service : Component, IROService, IActivatableService, IDisposableService, IChannelAwareService, IRolesAwareService, IServiceEvents
    {
        private readonly ISessionManager _sessionManager;
        private readonly IEventSinkManager _eventManager;

        protected Service() : this((ISessionManager) null, (IEventSinkManager) null)
        {
        }

        protected Service(ISessionManager sessionManager) : this(sessionManager, (IEventSinkManager) null)
        {
        }

        protected Service(ISessionManager sessionManager, IEventSinkManager eventManager)
        {
            _sessionManager = sessionManager;
            _eventManager = eventManager;
        }

        [Browsable(false)]
        protected virtual ISessionManager SessionManager
        {
            get { return _sessionManager == null ? Engine.SessionManager : _sessionManager; }
        }

        #region Session

        // ReSharper disable InconsistentNaming
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Guid SessionID
        // ReSharper restore InconsistentNaming
        {
            get { return fSessionID; }
            private set { fSessionID = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISession Session
        {
            get { return InternalGetSession(true); }
            set { fSession = value; }
        }

        [Browsable(false)]
        public bool HasSession
        {
            get
            {
                if (fSessionID == Guid.Empty)
                    return false;

                if (fSession != null)
                    return true;

                if (SessionManager == null)
                    return false;

                fSession = SessionManager.GetExistingSession(fSessionID, false);
                
                return fSession != null;
            }
        }

        private ISession InternalGetSession(bool throwException)
        {
            if (!IsActive)
                throw new ServiceInstanceNotActiveException();

            if (fSession != null)
                return fSession;

            if (SessionManager == null)
            {
                if (throwException)
                    throw new ServerSetupException("Server setup error: SessionManager not defined'");
                return null;
            }

            fSession = SessionManager.GetSession(fSessionID);
            return fSession;
        }

        protected ISession GetSession()
        {
            return InternalGetSession(false);
        }

        protected void DestroySession()
        {
            if (SessionManager != null)
                SessionManager.DestroySession(fSessionID);

            if (fSession != null)
            {
                fSession.Dispose();
                fSession = null;
            }

            // ReSharper disable InconsistentNaming
            fSessionID = Guid.Empty;
            // ReSharper restore InconsistentNaming
        }

        #endregion

        #region EventSinks

        [Browsable(false)]
        protected virtual IEventSinkManager EventSinkManager
        {
            get { return _eventManager == null ? Engine.EventSinkManager : _eventManager; }
        }

        public IROEventSink GetEventSink(Type eventSink)
        {
            return GetEventSink(eventSink, (IEventTargets)null);
        }

        public IROEventSink GetEventSink(Type eventSink, IEventTargets eventTargets)
        {
            if (EventSinkManager == null)
                throw new ServerSetupException("No EventSinkManager available.");

            return EventSinkManager.GetEventSink(fSessionID, eventSink, eventTargets);
        }


        public IROEventSink GetEventSink(Type eventSink, Guid[] recipients)
		{
			return GetEventSink(eventSink, new EventSinks.RecipientListEventTargets(recipients));
        }


        public T GetEventSink<T>() where T : class, IROEventSink
        {
            return GetEventSink(typeof (T)) as T;
        }

        public T GetEventSink<T>(IEventTargets eventTargets) where T : class, IROEventSink
        {
            return GetEventSink(typeof(T), eventTargets) as T;
        }

        public T GetEventSink<T>(Guid[] recipients) where T : class, IROEventSink
        {
            return GetEventSink(typeof(T), recipients) as T;
        }

        public void SubscribeClientEventSink(Type eventSink)
        {
            global::BranoMex.SDK.Server.EventSinkManager.AddSubscriber(fSessionID, eventSink);
        }

        public void UnsubscribeClientEventSink(Type eventSink)
        {
            global::BranoMex.SDK.Server.EventSinkManager.RemoveSubscriber(fSessionID, eventSink);
        }

        public void UnsubscribeClientEventSink()
        {
            global::BranoMex.SDK.Server.EventSinkManager.RemoveSubscriberFromAll(fSessionID);
        }
        #endregion

        #region Properties

        [Category("Service")]
        [DefaultValue(false)]
        public bool RequireSession
        {
            get { return fRequireSession; }
            set { fRequireSession = value; }
        }

        [Category("Service")]
        [DefaultValue(true)]
        public string[] Roles
        {
            get { return fRoles; }
            set { fRoles = value; }
        }

        #endregion

        #region Service events

        public event EventHandler<ValidateRolesEventArgs> ValidateRoles
        {
            add { fOnValidateRoles += value; }
            remove { fOnValidateRoles -= value; }
        }

        protected virtual bool TriggerValidateRoles(string[] roles, bool allowByDefault)
        {
            if (fOnValidateRoles != null)
            {
                var args = new ValidateRolesEventArgs(roles, allowByDefault);
                fOnValidateRoles(this, args);
                return args.Allow;
            }
            return allowByDefault;
        }

        public event EventHandler<ServiceActivationEventArgs> BeforeActivate
        {
            add { fOnBeforeActivate += value; }
            remove { fOnBeforeActivate -= value; }
        }

        protected virtual void TriggerBeforeActivate(Guid sessionId)
        {
            if (fOnBeforeActivate != null)
                fOnBeforeActivate(this, new ServiceActivationEventArgs(sessionId));
        }

        public event EventHandler<ServiceActivationEventArgs> AfterActivate
        {
            add { fOnAfterActivate += value; }
            remove { fOnAfterActivate -= value; }
        }

        protected virtual void TriggerAfterActivate(Guid sessionId)
        {
            if (fOnAfterActivate != null)
                fOnAfterActivate(this, new ServiceActivationEventArgs(sessionId));
        }

        public event EventHandler<ServiceActivationEventArgs> BeforeDeactivate
        {
            add { fOnBeforeDeactivate += value; }
            remove { fOnBeforeDeactivate -= value; }
        }

        protected virtual void TriggerBeforeDeactivate(Guid sessionId)
        {
            if (fOnBeforeDeactivate != null)
                fOnBeforeDeactivate(this, new ServiceActivationEventArgs(sessionId));
        }

        public event EventHandler<ServiceActivationEventArgs> AfterDeactivate
        {
            add { fOnAfterDeactivate += value; }
            remove { fOnAfterDeactivate -= value; }
        }

        protected virtual void TriggerAfterDeactivate(Guid sessionId)
        {
            if (fOnAfterDeactivate != null)
                fOnAfterDeactivate(this, new ServiceActivationEventArgs(sessionId));
        }

        public event EventHandler<ServiceMethodExceptionEventArgs> ServiceMethodException
        {
            add { fOnServiceMethodException += value; }
            remove { fOnServiceMethodException -= value; }
        }

        void IServiceEvents.OnServiceMethodException(string serviceName, string methodName, Exception exception)
        {
            var ev = fOnServiceMethodException;
            if (ev != null)
                ev(this, new ServiceMethodExceptionEventArgs(serviceName, methodName, exception));
        }

        #endregion

        #region IActivatableService

        // ReSharper disable InconsistentNaming
        public bool IsActive
        // ReSharper restore InconsistentNaming
        {
            get { return fIsActive; }
            private set { fIsActive = value; }
        }

        protected virtual void InternalActivate(Guid clientId)
        {
        }

        protected virtual void InternalDeactivate(Guid clientId)
        {
        }

        public void Activate(Guid clientId, bool enforceSessionCheck, string[] roles = null)
		{
			if (enforceSessionCheck)
				RequireSession = true;

			if (roles != null && roles.Length > 0)
			{
				Roles = roles;
				RequireSession = true;
			}

			TriggerBeforeActivate(clientId);

            SessionID = clientId;
            fSession = null;

            if (RequireSession)
            {
                if (SessionManager == null)
                    throw new SessionNotFoundException("No SessionManager available.");

                fSession = SessionManager.GetExistingSession(fSessionID, true);
                if (fSession == null)
                    throw new SessionNotFoundException();
                // validate roles.
				var requiredRoles = Roles;
                if (requiredRoles != null && requiredRoles.Length > 0)
                {
                    foreach (var role in requiredRoles)
                    {
                        if (role.StartsWith("!"))
                        {
                            if (fSession.Roles.Contains(role.Substring(1)))
                                throw new AccessDeniedForRoleException();
                        }
                        else
                        {
                            if (!fSession.Roles.Contains(role))
                                throw new AccessRequiresRoleException();
                        }
                    }
                }
            }

            fIsActive = true;
            InternalActivate(clientId);

            TriggerAfterActivate(clientId);
        }

		public void Deactivate(Guid clientId)
        {
            if (fIsActive)
                TriggerBeforeDeactivate(clientId);

            InternalDeactivate(clientId);

            if (fSession != null)
                SessionManager.ReleaseSession(fSession);

            fIsActive = false;

            fSession = null;
            // ReSharper disable InconsistentNaming
            fSessionID = Guid.Empty;
            // ReSharper restore InconsistentNaming

            TriggerAfterDeactivate(clientId);

            fServerChannel = null;
        }

        #endregion

        #region IChannelAwareService

        [Browsable(false)]
        public IServerChannelInfo ServerChannel
        {
            get { return fServerChannel; }
            private set { fServerChannel = value; }
        }

        void IChannelAwareService.OnServiceActivated(IServerChannelInfo channel)
        {
            fServerChannel = channel;
        }

        #endregion

        #region IDisposableService

        [Browsable(false)]
        public bool CanBeDisposed
        {
            get { return fSession != null; }
        }

        #endregion

        #region IRolesAwareService

        public virtual void ServiceValidateRoles(string[] requiredRoles)
        {
			var session = Session;
			if (!TriggerValidateRoles(requiredRoles, session != null && SessionRolesHelper.ValidateRoles(session, requiredRoles)))
                throw new SessionRolesException();
        }

        #endregion

        #region Fields

        // ReSharper disable InconsistentNaming

        private Guid fSessionID;
        private ISession fSession;
        private bool fRequireSession;
        private string[] fRoles;

        private EventHandler<ValidateRolesEventArgs> fOnValidateRoles;
        private EventHandler<ServiceActivationEventArgs> fOnBeforeActivate;
        private EventHandler<ServiceActivationEventArgs> fOnAfterActivate;
        private EventHandler<ServiceActivationEventArgs> fOnBeforeDeactivate;
        private EventHandler<ServiceActivationEventArgs> fOnAfterDeactivate;
        private EventHandler<ServiceMethodExceptionEventArgs> fOnServiceMethodException;

        private bool fIsActive;
        private IServerChannelInfo fServerChannel;
        #endregion
    }
}
