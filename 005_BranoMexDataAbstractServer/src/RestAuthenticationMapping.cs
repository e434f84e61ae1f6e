/*
 * Pools Guids per string ID in first-in first-out order: ReleaseGuid appends one, and AcquireGuid
 * takes the oldest, skipping any whose session the global SessionManager no longer finds. A
 * reader-writer lock guards the dictionary, and each entry is locked on its own for list changes.
 * Entries idle for more than ten minutes are dropped by Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
	/// <summary>
	/// LastUse is stamped on every acquire and release, so Cleanup can age the entry out.
	/// </summary>
	class RestAuthenticationMappingEntry : List<Guid>
	{
		public DateTime LastUse { get; set; }

		public RestAuthenticationMappingEntry()
		  : base()
		{
		}

		public RestAuthenticationMappingEntry(int capacity)
		  : base(capacity)
		{
		}

		public RestAuthenticationMappingEntry(IEnumerable<Guid> collection)
		  : base(collection)
		{
		}
	}

	public class RestAuthenticationMapping
	{
		public RestAuthenticationMapping()
		  : base()
		{
		}

		Dictionary<String, RestAuthenticationMappingEntry> fData = new Dictionary<string, RestAuthenticationMappingEntry>();
		ReaderWriterLock fLock = new ReaderWriterLock();

		Guid IntAcquireGuid(String aID)
		{
			RestAuthenticationMappingEntry lEntry = null;

			fLock.AcquireReaderLock(-1);
			try
			{
				if (!fData.TryGetValue(aID, out lEntry))
				{
					LockCookie lCookie = fLock.UpgradeToWriterLock(-1);
					try
					{
						// The second lookup is needed because upgrading the lock can let another
						// thread add the same ID first, and adding it again would throw on the
						// duplicate key.
						if (!fData.TryGetValue(aID, out lEntry))
						{
							lEntry = new RestAuthenticationMappingEntry();
							fData.Add(aID, lEntry);
						}
					}
					finally
					{
						fLock.DowngradeFromWriterLock(ref lCookie);
					}
				}
			}
			finally
			{
				fLock.ReleaseReaderLock();
			}
			Guid lResult;
			lock (lEntry)
			{
				lEntry.LastUse = DateTime.UtcNow;
				if (lEntry.Count > 0)
				{
					lResult = lEntry[0];
					lEntry.RemoveAt(0);
				}
				else
					lResult = Guid.Empty;
			}
			fCleanupCounter++;
			// The counter starts at 0, so the 101st call raises it to 101 and runs Cleanup.
			if (fCleanupCounter > 100)
			{
				fCleanupCounter = 0;
				Cleanup();
			}
			return lResult;
		}

		int fCleanupCounter;

		public void Cleanup()
		{
			fLock.AcquireWriterLock(-1);
			try
			{
				DateTime lThreshold = DateTime.UtcNow.AddMinutes(-10);
				// Keys are gathered first because a Dictionary cannot be changed while it is being
				// enumerated.
				LinkedList<string> lScrap = new LinkedList<string>();
				foreach (KeyValuePair<String, RestAuthenticationMappingEntry> r in fData)
					if (r.Value.LastUse < lThreshold)
						lScrap.AddLast(r.Key);
				foreach (String r in lScrap)
					fData.Remove(r);
			}
			finally
			{
				fLock.ReleaseWriterLock();
			}
		}

		public void ReleaseGuid(String aID, Guid aGuid)
		{
			RestAuthenticationMappingEntry lEntry = null;

			fLock.AcquireReaderLock(-1);
			try
			{
				if (!fData.TryGetValue(aID, out lEntry))
				{
					LockCookie lCookie = fLock.UpgradeToWriterLock(-1);
					try
					{
						if (!fData.TryGetValue(aID, out lEntry))
						{
							lEntry = new RestAuthenticationMappingEntry();
							fData.Add(aID, lEntry);
						}
					}
					finally
					{
						fLock.DowngradeFromWriterLock(ref lCookie);
					}
				}
			}
			finally
			{
				fLock.ReleaseReaderLock();
			}
			lock (lEntry)
			{
				lEntry.LastUse = DateTime.UtcNow;
				lEntry.Add(aGuid);
			}
		}

		public Guid AcquireGuid(String aID)
		{
			while (true)
			{
				var lResult = IntAcquireGuid(aID);

				if (lResult == Guid.Empty)
					return lResult;

				// A Guid whose session is gone, or any Guid when no global manager exists, is
				// discarded. E.g. a pool of [A, B] where A has expired returns B and leaves the
				// pool empty.
				if (SessionManager.GlobalSessionManager != null)
				{
					var lSession = SessionManager.GlobalSessionManager.GetExistingSession(lResult, false);
					if (lSession != null)
					{
						SessionManager.GlobalSessionManager.ReleaseSession(lSession);
						return lResult;
					}
				}
			}
		}
	}
}
