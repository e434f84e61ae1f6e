/*
 * Runs one background worker for a ThreadPool: it adds itself to the owner's thread list, waits on
 * the owner's semaphore, dequeues and runs one callback at a time while adjusting the working
 * count, and removes itself on exit. Stop sets a flag that is only checked after the next wake-up.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BranoMex.SDK
{
	public class PooledThread : IDisposable
	{
		public PooledThread(ThreadPool owner)
		{
			fOwner = owner;

			fThread = new Thread(ThreadMain);
			fThread.IsBackground = true;
			fThread.Start();
		}

		private Thread fThread;
		private ThreadPool fOwner;
		bool fStop;

		public void Stop()
		{
			if (fThread.IsAlive)
			{
				fStop = true;
			}
		}

		void ThreadMain()
		{
			lock (fOwner.fThreads)
			{
				fOwner.fThreads.Add(this);
			}

			try
			{
				while (!fStop)
				{
					fOwner.fSemaphore.WaitOne();

					ThreadPoolCallback lCallback;

					lock (fOwner.fQueue)
					{
						// An empty queue yields null, so a wake-up with no work just loops back to
						// check fStop.
						lCallback = fOwner.fQueue.Count > 0 ? fOwner.fQueue.Dequeue() : null;
					}

					if (lCallback != null)
					{
						fOwner.AdjustWorkingCount(true);
						try
						{
							lCallback(fOwner);

						}
						catch { }
						// Callback exceptions are swallowed, so the count is always decremented
						// and the worker keeps running.
						fOwner.AdjustWorkingCount(false);
					}
				}
			}
			finally
			{

				lock (fOwner.fThreads)
				{
					fOwner.fThreads.Remove(this);
				}

			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Stop();

			fThread.Join();
		}

		#endregion
	}
}
