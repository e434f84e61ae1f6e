/*
 * Waits on a native socket descriptor with select, either synchronously through Poll or on another
 * thread through BeginPoll and EndPoll.
 */
using System;
using System.Net.Sockets;

namespace BranoMex.SDK.ZeroConf.Internal
{
	internal class UnixSocket 
	{
		int fSocket;

		public UnixSocket(int socket)
		{
			fSocket = socket;
		}

		public bool Poll(TimeSpan? time, SelectMode mode)
		{
			fd_set readSet = null, writeSet = null;

			if ((int)mode == (int)SelectMode.SelectRead)
			{
				readSet = new fd_set();
				readSet.FD_ZERO();
				readSet.FD_SET(fSocket);
			}
			if (mode == SelectMode.SelectWrite)
			{
				writeSet = new fd_set();
				writeSet.FD_ZERO();
				writeSet.FD_SET(fSocket);
			}

			TimeVal TimeOut;
			if (time == null)
			    TimeOut = null;
			else
			{
				TimeOut = new TimeVal();
				TimeOut.tv_sec = (int)time.Value.TotalSeconds;
				// The timeout is split into whole seconds plus the millisecond remainder in
				// microseconds: 2.5 s gives tv_sec 2 and tv_usec 500000. A null timeout makes
				// select wait without limit.
				TimeOut.tv_usec = time.Value.Milliseconds*1000;
			}

			// select takes the highest descriptor plus one.
			mDNSImports.Imports.IntSelect(fSocket + 1, readSet, null, null, TimeOut);

			return readSet.FD_ISSET(fSocket);
		}

		public IAsyncResult BeginPoll(TimeSpan? timeout, SelectMode mode, AsyncCallback callback)
		{
			AsyncPollCaller poll = new AsyncPollCaller(this.Poll);
			// The delegate is passed as the async state so that EndPoll can get it back and call
			// EndInvoke.
			return poll.BeginInvoke(timeout, mode, callback, poll);
		}

		public bool EndPoll(IAsyncResult asyncResult)
		{
			AsyncPollCaller caller = (AsyncPollCaller)asyncResult.AsyncState;
			return caller.EndInvoke(asyncResult);
		}



		private delegate bool AsyncPollCaller(TimeSpan? microSeconds, SelectMode mode);
	}
}
