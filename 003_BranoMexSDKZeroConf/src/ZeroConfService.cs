using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// A service found by ZeroConfBrowser. Resolve or TryResolve fill in where it runs: host, port,
	/// TXT record and addresses.
	/// </summary>
	public class ZeroConfService
	{
		private readonly string fDomain;
		private readonly string fName;
		private readonly string fType;
		private string fTxtRecordStr;

		public ZeroConfService(string domain, string name, string type)
		{
			fDomain = domain;
			fName = name;
			fType = type;
		}

		public string Domain { get { return fDomain; } }
		public string Name { get { return fName; } }
		public string Type { get { return fType; } }

		public string FullDomainName { get; internal set; }
		public string HostTarget { get; internal set; }
		public int Port { get; internal set; }
		public IDictionary<string, byte[]> TxtRecord { get; internal set; }
		public IPAddress[] Addresses { get; internal set; }
		public bool Resolved { get; internal set; }

		/// <summary>
		/// The TXT record as "key=value" entries joined with ", ", built from TxtRecord when first read.
		/// </summary>
		public string TxtRecordStr
		{
			get
			{
				if (fTxtRecordStr == null && TxtRecord != null)
				{
					StringBuilder text = new StringBuilder();
					foreach (KeyValuePair<string, byte[]> pair in TxtRecord)
					{
						if (text.Length > 0)
							text.Append(", ");
						text.Append(pair.Key);
						if (pair.Value != null)
							text.Append('=').Append(Encoding.UTF8.GetString(pair.Value));
					}
					fTxtRecordStr = text.ToString();
				}
				return fTxtRecordStr;
			}
			internal set { fTxtRecordStr = value; }
		}

		/// <summary>
		/// Waits up to the timeout for the resolve; Resolved tells whether it succeeded.
		/// </summary>
		public void Resolve(TimeSpan timeout)
		{
			new ZeroConfResolveEngine(this).Resolve(timeout);
		}

		public bool TryResolve(TimeSpan timeout)
		{
			return new ZeroConfResolveEngine(this).TryResolve(timeout);
		}

		public override string ToString()
		{
			return fName + " " + fType + " " + fDomain;
		}
	}
}
