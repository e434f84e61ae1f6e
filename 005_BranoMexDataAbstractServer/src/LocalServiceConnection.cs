/*
 * Lazily provides a local service instance for one session: either an instance handed in by the
 * caller or one acquired from Engine by service name. Reading ServiceInstance acquires on first
 * use, and setting it, changing ServiceName or disposing releases the current instance first. An
 * acquired instance is deactivated and disposed through Engine; a caller's instance is only
 * deactivated, and only if this class activated it.
 */
using System;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
	internal sealed class LocalServiceConnection : IDisposable
	{
		/// <summary>
		/// Holds a caller-supplied instance that is not yet in use; at most one of this field and
		/// fServiceInstance is non-null.
		/// </summary>
		private IDataAbstractLocalServiceAccess fInactiveServiceInstance;
		private IDataAbstractLocalServiceAccess fServiceInstance;
		private string fServiceName;
		private Guid fSessionID;

		private bool fServiceRequiresRelease;
		private bool fServiceRequiresDeactivation;

		private void AcquireServiceInstance()
		{
			if (fServiceInstance != null)
				return;

			if (fInactiveServiceInstance != null)
			{
				fServiceInstance = fInactiveServiceInstance;
				fInactiveServiceInstance = null;

				// Only an inactive IActivatableService is activated here; an instance that is
				// already active is used as is and simply dropped on release.
				if ((fServiceInstance as IActivatableService)?.IsActive == false)
				{
					fServiceRequiresDeactivation = true;
					Engine.ActivateLocalService(fServiceInstance, this.SessionID);
				}
			}
			else
			{
				fServiceRequiresRelease = true;
				// The cast throws InvalidCastException if the acquired object doesn't implement
				// IDataAbstractLocalServiceAccess.
				fServiceInstance = (IDataAbstractLocalServiceAccess)Engine.AcquireLocalService(this.ServiceName, this.SessionID);
			}
		}

		private void ReleaseServiceInstance()
		{
			if (fInactiveServiceInstance != null)
			{
				// A pending caller instance was never activated here, so it is dropped without
				// being deactivated.
				fInactiveServiceInstance = null;
				return;
			}

			if (fServiceInstance == null)
				return;

			if (fServiceRequiresDeactivation)
			{
				Engine.DeactivateLocalService(fServiceInstance, this.SessionID);
				fServiceRequiresDeactivation = false;
				fServiceInstance = null;
			}
			else if (fServiceRequiresRelease)
			{
				Engine.ReleaseLocalService(fServiceInstance, this.SessionID);
				fServiceRequiresRelease = false;
				fServiceInstance = null;
			}
			else
			{
				fServiceInstance = null;
			}
		}

		public IDataAbstractLocalServiceAccess ServiceInstance
		{
			get
			{
				this.AcquireServiceInstance();
				return fServiceInstance;
			}
			set
			{
				this.ReleaseServiceInstance();
				fInactiveServiceInstance = value;
			}
		}

		public LocalServiceConnection()
		{
			fSessionID = Guid.NewGuid();
			this.ServiceName = "";
		}

		public LocalServiceConnection(string serviceName)
		{
			fSessionID = Guid.NewGuid();
			this.ServiceName = serviceName;
		}

		public LocalServiceConnection(IDataAbstractLocalServiceAccess serviceInstance)
		{
			fSessionID = Guid.NewGuid();
			fInactiveServiceInstance = serviceInstance;
		}

		public void Dispose()
		{
			this.ReleaseServiceInstance();
			GC.SuppressFinalize(this);
		}

		public string ServiceName
		{
			get { return fServiceName; }
			set
			{
				this.ReleaseServiceInstance();
				fServiceName = value;
			}
		}

		public Guid SessionID
		{
			get { return fSessionID; }
			set
			{
				// Only the in-use instance is checked; while an instance is merely pending, the id
				// can still change.
				if ((fServiceInstance as IActivatableService)?.IsActive == true)
					throw new InvalidOperationException("Cannot change SessionID once the service instance has been activated");
				fSessionID = value;
			}
		}
	}
}
