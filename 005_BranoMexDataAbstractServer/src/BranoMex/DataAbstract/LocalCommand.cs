using System;
using ES = System;
using BranoMex.SDK;
using System.ComponentModel;
using System.Data.Common;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Rtl;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract.Events;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Server;

namespace BranoMex.DataAbstract
{
	/// <summary>
	/// Runs commands through a data service in the same process by way of a LocalServiceConnection
	/// instead of a remote channel.
	/// </summary>
	public class LocalCommand : BaseCommand
	{
		readonly LocalServiceConnection fLocalServiceConnection;

		#region Service
		/// <summary>
		/// Specifies the service instance used by the command for local execution.
		/// </summary>
		[Browsable(false)]
		public IDataAbstractLocalServiceAccess ServiceInstance
		{
			get
			{
				// At design time no live service exists, so the getter returns null and the
				// designer never reaches the connection.
				if ((LicenseManager.UsageMode == LicenseUsageMode.Designtime) || (DesignMode == true))
				{
					return null;
				}
				return fLocalServiceConnection.ServiceInstance;
			}
			set { fLocalServiceConnection.ServiceInstance = value; }
		}

		#endregion Service

		/// <summary>
		/// Give derived classes the chance to release aquired resources.
		/// </summary>
		/// <param name="disposing">Specifies whether the object is about to be disposed or called from the finalizer.</param>
		protected override void Dispose(bool disposing)
		{
			// The base class is released first, then the owned local connection; the connection is
			// disposed only on the explicit Dispose path, not from a finalizer.
			base.Dispose(disposing);
			if (disposing)
			{
				fLocalServiceConnection.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Executes the command on the server.
		/// </summary>
		/// <param name="commandName">Specifies the name (or SQL) of the command to execute.</param>
		/// <param name="parameters">specifies an array of parameters.</param>
		/// <returns>The result returned by the service.</returns>
		protected override int InternalExecute(string commandName, DataParameter[] parameters)
		{
			// Throws if ServiceInstance is null, which includes any call made while in design
			// mode.
			return this.ServiceInstance.ExecuteCommand(commandName, parameters);
		}

		/// <summary>
		/// Executes the command on the server.
		/// </summary>
		/// <param name="commandName">Specifies the name (or SQL) of the command to execute.</param>
		/// <param name="parameters">specifies an array of parameters.</param>
		/// <param name="output">Returns output parameters.</param>
		/// <returns>The result returned by the service.</returns>
		protected override int InternalExecute(string commandName, DataParameter[] parameters, out DataParameter[] output)
		{
			return this.ServiceInstance.ExecuteCommandEx(commandName, parameters, out output);
		}

		#region Initialization / Finalization
		public LocalCommand()
		{
			fLocalServiceConnection = new LocalServiceConnection(string.Empty);
		}

		public LocalCommand(IContainer container)
			: base(container)
		{
			fLocalServiceConnection = new LocalServiceConnection(string.Empty);
		}

		/// <summary>
		/// The chained parameterless constructor already built a connection with an empty name; it
		/// is replaced here, so the first one is never used or disposed.
		/// </summary>
		public LocalCommand(string serviceName)
			: this()
		{
			fLocalServiceConnection = new LocalServiceConnection(serviceName);
		}

		public LocalCommand(string serviceName, Guid sessionId)
			: this(serviceName)
		{
			// SessionID is set after the connection exists, because the property writes through to
			// it.
			SessionID = sessionId;
		}

		public LocalCommand(IDataAbstractLocalServiceAccess serviceInstance)
			: this()
		{
			this.ServiceInstance = serviceInstance;
		}

		public LocalCommand(IDataAbstractLocalServiceAccess serviceInstance, Guid sessionId)
			: this(serviceInstance)
		{
			// Writes to the connection directly, the same effect as the SessionID property setter.
			fLocalServiceConnection.SessionID = sessionId;
		}
		#endregion

		#region Service

		/// <summary>
		/// Specifies the name of the local service.
		/// </summary>
		[Category("Communication")]
		public string ServiceName
		{
			get { return fLocalServiceConnection.ServiceName; }
			set { fLocalServiceConnection.ServiceName = value; }
		}

		/// <summary>
		/// Specifies the session ID used by the local service connection.
		/// </summary>
		[Browsable(false)]
		public Guid SessionID
		{
			get { return fLocalServiceConnection.SessionID; }
			set { fLocalServiceConnection.SessionID = value; }
		}
		#endregion
	}
}
