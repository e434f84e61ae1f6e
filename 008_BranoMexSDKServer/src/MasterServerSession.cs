/*
 * Keeps one session's named values in a lazily created Hashtable and turns them into and out of a
 * flat stream of variants, so that a remote session store can hold them. SaveToStream writes the
 * entry count followed by alternating keys and values, and LoadFromStream reads the same layout
 * back, replacing any current values. Several ISession members are fixed: Timeout is 0 and ignores
 * writes, Expired and ISession.Disposed are false, and Touch does nothing. The public Disposed
 * property, by contrast, reports whether Dispose was called. Created, LastAccessed and IsNew are
 * set by the session manager that builds the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Collections.ObjectModel;

namespace BranoMex.SDK.Server
{
	internal class MasterServerSession : ISession
	{
		public MasterServerSession(Guid sessionId)
		{
			fSessionID = sessionId;
		}

		public void Dispose()
		{
			fDisposed = true;
		}

		/// <summary>
		/// Both accessors create the table on first use, so reading a name that was never set
		/// returns null rather than failing.
		/// </summary>
		object ISession.this[string name]
		{
			get
			{
				if (fValues == null)
					fValues = new Hashtable();
				return fValues[name];
			}
			set
			{
				if (fValues == null)
					fValues = new Hashtable();
				fValues[name] = value;
			}
		}

		public void Remove(string name)
		{
			if (fValues != null)
				fValues.Remove(name);
		}

		ReadOnlyCollection<String> ISession.Names
		{
			get 
			{
				List<String> tmpList = new List<String>();

				if (fValues != null)
					foreach(String key in fValues.Keys)
						tmpList.Add(key);

				return new ReadOnlyCollection<String>(tmpList);
			}
		}

		public string[] Roles
		{
			get
			{
				// Roles are stored as an ordinary value under the ___Roles key, so they travel
				// with the other values through SaveToStream. A missing value, or anything that is
				// not a string array, yields the shared empty array.
				string[] result = ((ISession)this)["___Roles"] as string[];
                if (result == null)
                    return SessionRolesHelper.EmptyStringArray;
                else
                    return result;
			}
			set
			{
				((ISession)this)["___Roles"] = value;
			}
		}

		int ISession.Count
		{
			get { return fValues == null ? 0 : fValues.Count; }
		}

		DateTime ISession.Created
		{
			get { return fCreated; }
		}

		DateTime ISession.LastAccessed
		{
			get { return fLastAccessed; }
		}

		int ISession.Timeout
		{
			get { return 0; }
			set { }
		}

		bool ISession.Expired
		{
			get { return false; }
		}

		bool ISession.Disposed
		{
			get { return false; }
		}

		public Guid SessionID
		{
			get { return fSessionID; }
		}

		void ISession.Touch()
		{
			;
		}

		public bool Disposed
		{
			get { return fDisposed; }
		}

		public DateTime Created
		{
			get { return fCreated; }
			set { fCreated = value; }
		}

		public DateTime LastAccessed
		{
			get { return fLastAccessed; }
			set { fLastAccessed = value; }
		}

		public void LoadFromStream(Stream stream)
		{
			// An empty stream leaves the current values untouched. The count is accepted as int,
			// short or long; a long is truncated to int, and any other type means zero entries.
			if (stream.Length > 0)
			{
				object countValue = Helpers.VariantHelpers.ReadVariantFromStream(stream);
        		int count;
				if (countValue is int)
					count = (int)countValue;
				else if (countValue is short)
					count = (short)countValue;
				else if (countValue is long)
					count = (int)(long)countValue;
				else
					count = 0;
        		if (fValues == null)
        			fValues = new Hashtable();
        		else
        			fValues.Clear();
        		for (int i = 0; i < count; i++)
        		{
        			object key = Helpers.VariantHelpers.ReadVariantFromStream(stream);
        			object value = Helpers.VariantHelpers.ReadVariantFromStream(stream);
        			// Hashtable.Add throws on a duplicate key, so a stream with a repeated key
        			// fails partway through, leaving only the entries read so far.
        			fValues.Add(key, value);
        		}
			}
		}

		public void SaveToStream(Stream stream)
		{
			if (fValues == null)
				Helpers.VariantHelpers.WriteVariantToStream(0, stream);
			else
			{
				Helpers.VariantHelpers.WriteVariantToStream(fValues.Count, stream);
				foreach(DictionaryEntry entry in fValues)
				{
					Helpers.VariantHelpers.WriteVariantToStream(entry.Key, stream);
					Helpers.VariantHelpers.WriteVariantToStream(entry.Value, stream);
				}
			}
		}

		public bool IsNew
		{
			get { return fIsNew; }
			set { fIsNew = value; }
		}

		#region Private members
		private readonly Guid fSessionID;
		private Hashtable fValues;
		private bool fDisposed;
		private DateTime fCreated;
		private DateTime fLastAccessed;
		private bool fIsNew;
		#endregion
	}
}
