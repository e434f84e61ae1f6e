using System;

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// Service is handed out exactly as given to the constructor; it may be null.
	/// </summary>
	public class ZeroConfBrowseResultEventArgs : EventArgs
	{
		private readonly ZeroConfService fService;

		public ZeroConfBrowseResultEventArgs(ZeroConfService service)
		{
			fService = service;
		}

		public ZeroConfService Service { get { return fService; } }
	}

	/// <summary>
	/// Exception is stored as given and may be null.
	/// </summary>
	public class ZeroConfBrowseErrorEventArgs : EventArgs
	{
		private readonly Exception fException;

		public ZeroConfBrowseErrorEventArgs(Exception exception)
		{
			fException = exception;
		}

		public Exception Exception { get { return fException; } }
	}

	/// <summary>
	/// Exception is stored as given and may be null.
	/// </summary>
	public class ZeroConfRegistrationErrorEventArgs : EventArgs
	{
		private readonly Exception fException;

		public ZeroConfRegistrationErrorEventArgs(Exception exception)
		{
			fException = exception;
		}

		public Exception Exception { get { return fException; } }
	}
}
