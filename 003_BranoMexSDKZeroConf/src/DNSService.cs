using System;
using System.Net.Sockets;
using System.Threading;
using mDNSImports;

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// Owns one DNS-SD service reference and pumps its replies: the reference's socket is watched
	/// and DNSServiceProcessResult runs the callback of the derived service whenever it is readable.
	/// Replies and Stop are serialised, so a reference is never processed after it was deallocated.
	/// </summary>
	internal class DNSService : IDisposable
	{
		#region Fields
		/// <summary>
		/// The watch polls with this timeout and polls again, so a stopped service is let go soon.
		/// </summary>
		private static readonly TimeSpan WatchInterval = TimeSpan.FromMilliseconds(500);
		private readonly object fLock = new object();
		/// <summary>
		/// Raised by every watch set up and by Stop; a watch of an older generation ends.
		/// </summary>
		private int fWatchGeneration;
		protected IntPtr _dnsServicePointer;
		#endregion

		#region Public methods
		public virtual void Start()
		{
		}

		public virtual void Stop()
		{
			lock (fLock)
			{
				fWatchGeneration++;
				if (_dnsServicePointer != IntPtr.Zero)
				{
					Imports.IntDNSServiceRefDeallocate(_dnsServicePointer);
					_dnsServicePointer = IntPtr.Zero;
				}
			}
		}

		public void Dispose()
		{
			Stop();
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// Watches the reference's socket on a thread of its own (a blocking wait would hold up the
		/// thread pool) until the service stops or watches anew.
		/// </summary>
		protected void SetupWatchSocket()
		{
			int generation;
			UnixSocket socket;
			lock (fLock)
			{
				generation = ++fWatchGeneration;
				socket = new UnixSocket(Imports.IntDNSServiceRefSockFD(_dnsServicePointer));
			}
			Thread watch = new Thread(() => WatchSocket(socket, generation));
			watch.IsBackground = true;
			watch.Name = "DNS-SD " + GetType().Name;
			watch.Start();
		}

		/// <summary>
		/// Waits up to the timeout for the socket and processes one reply; false when none came.
		/// </summary>
		protected bool BlockWatchSocket(TimeSpan timeout)
		{
			UnixSocket socket;
			lock (fLock)
				socket = new UnixSocket(Imports.IntDNSServiceRefSockFD(_dnsServicePointer));
			// A wait broken off early (a signal) goes on for the time left.
			DateTime deadline = DateTime.UtcNow + timeout;
			while (!socket.Poll(timeout, SelectMode.SelectRead))
			{
				timeout = deadline - DateTime.UtcNow;
				if (timeout <= TimeSpan.Zero)
					return false;
			}
			lock (fLock)
				return Imports.IntDNSServiceProcessResult(_dnsServicePointer) == DNSServiceErrorType.kDNSServiceErr_NoError;
		}
		#endregion

		#region Private methods
		private void WatchSocket(UnixSocket socket, int generation)
		{
			while (true)
			{
				bool readable = socket.Poll(WatchInterval, SelectMode.SelectRead);
				lock (fLock)
				{
					if (generation != fWatchGeneration)
						return;
					if (readable)
						Imports.IntDNSServiceProcessResult(_dnsServicePointer);
				}
			}
		}
		#endregion
	}
}
