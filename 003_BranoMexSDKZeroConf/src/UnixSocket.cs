/*
 * Wraps a raw socket descriptor and waits on it with select, either blocking through Poll or
 * asynchronously through BeginPoll and EndPoll.
 */
using System;
using System.Net.Sockets;
using mDNSImports;

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// The UnixSocket wraps a Unix socket to provide BSD-compatible socket facilities
	/// to .NET assemblies.
	/// </summary>
	internal class UnixSocket {
		#region Private delegates
		private delegate bool AsyncPollCaller(TimeSpan? microSeconds, SelectMode mode);
		#endregion

		#region Fields
		private readonly int fSocket;
		#endregion

		#region Constructors
		public UnixSocket(int socket) {
			fSocket = socket;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Only SelectRead and SelectWrite build a descriptor set; any other mode leaves both sets
		/// null and returns false. A null time passes a null timeval, which makes select wait
		/// without limit.
		/// </summary>
		public bool Poll(TimeSpan? time, SelectMode mode)
		{
			fd_set reads = null;
			if ( mode == SelectMode.SelectRead ) {
				reads = new fd_set();
				reads.FD_ZERO();
				reads.FD_SET(fSocket); 
			}
			fd_set writes = null;
			if ( mode == SelectMode.SelectWrite ) {
				writes = new fd_set();
				writes.FD_ZERO();
				writes.FD_SET(fSocket);
			}
			TimeVal timeVal;
			if ( !time.HasValue ) {
				timeVal = null;
			}
			else {
				timeVal = new TimeVal();
				// Whole seconds go to tv_sec and the millisecond part to tv_usec, so 2.5 s becomes
				// 2 s and 500000 µs.
				timeVal.tv_sec = (int)time.Value.TotalSeconds;
				timeVal.tv_usec = time.Value.Milliseconds * 1000;
			}
			Imports.IntSelect(fSocket + 1, reads, writes, null, timeVal);
			fd_set polled = reads ?? writes;
			return polled != null && polled.FD_ISSET(fSocket);
		}

		public IAsyncResult BeginPoll(TimeSpan? timeout, SelectMode mode, AsyncCallback callback) {
			AsyncPollCaller del = Poll;
			// The delegate itself is passed as state so that EndPoll can recover it from
			// AsyncState to call EndInvoke.
			return del.BeginInvoke(timeout, mode, callback, del);
		}

		public bool EndPoll(IAsyncResult asyncResult) {
			AsyncPollCaller del = (AsyncPollCaller)asyncResult.AsyncState;
			return del.EndInvoke(asyncResult);
		}
		#endregion
	}
}
