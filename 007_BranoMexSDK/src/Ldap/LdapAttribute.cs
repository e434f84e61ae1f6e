/*
 * Holds the values of one named LDAP attribute, either all strings or all byte arrays depending on
 * the Binary flag. Each typed accessor checks the flag and throws ArgumentException on a mismatch.
 * Changing the flag discards existing values, so set Binary before adding any.
 */
namespace BranoMex.SDK.Ldap
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class LdapAttribute
	{
		/// <summary>
		/// Stored as object so one list serves both kinds; only the Binary flag decides which cast
		/// readers apply.
		/// </summary>
		private readonly List<object> fValues;
		private string fKey;
		private bool fBinary;

		public LdapAttribute(string key)
		{
			fKey = key;
			fValues = new List<object>();
		}

		public string Key 
		{ 
			get { return fKey; } 
			set { fKey = value; } 
		}

		public bool Binary
		{ 
			get { return fBinary; } 
			set 
			{
				// Setting the same value keeps the list, and only a real change clears it.
				if (fBinary == value) return;
				fValues.Clear();
				fBinary = value;	
			}
		}

		public int Count
		{
			get { return fValues.Count; }
		}

		public byte[] SingleBinaryValue
		{
			// With no values this returns null instead of throwing.
			get { if (!fBinary) throw new ArgumentException("Values are not binary"); return ((byte[])(fValues.ElementAtOrDefault(0))); }
		}

		public string SingleStringValue
		{
			get { if (fBinary) throw new ArgumentException("Values are not String values"); return ((string)(fValues.ElementAtOrDefault(0))); }
		}

		public void RemoveAt(int index)
		{
			fValues.RemoveAt(index);
		}

		public void Remove(string item)
		{
			fValues.Remove(item);
		}

		/// <summary>
		/// There is no Binary check here, and arrays match by reference, so an equal copy is not
		/// removed.
		/// </summary>
		public void Remove(byte[] item)
		{
			fValues.Remove(item);
		}

		public void Add(string item)
		{
			if (fBinary) throw new ArgumentException("Values are not String values");
			fValues.Add(item);
		}

		public void Add(byte[] item)
		{
			if (!fBinary) throw new ArgumentException("Values are not binary");
			fValues.Add(item);
		}

		public string GetString(int index)
		{
			if (fBinary) throw new ArgumentException("Values are not String values");
			// An index outside 0 to Count-1 throws from the list.
			return (string) (fValues[index]);
		}

		public byte[] GetBinary(int index)
		{
			if (!fBinary) throw new ArgumentException("Values are not binary");
			return (byte[])(fValues[index]);
		}

	    public void SetString(int index, string value)
		{
			if (fBinary) throw new ArgumentException("Values are not String values");
			fValues[index] = value;
		}

	    public void SetBinary(int index, byte[] value)
		{
			if (!fBinary) throw new ArgumentException("Values are not binary");
			fValues[index] = value;
		}
	}
}
