using System;

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// A failure reported by the DNS-SD library; ErrorType holds its error code when there is one.
	/// </summary>
	public class DNSServiceException : Exception
	{
		private readonly DNSServiceErrorType fErrorType;

		public DNSServiceException(string message)
			: base(message)
		{
			fErrorType = DNSServiceErrorType.kDNSServiceErr_Unknown;
		}

		public DNSServiceException(string function, DNSServiceErrorType errorType)
			: base(String.Format("{0} failed: {1}", function, errorType))
		{
			fErrorType = errorType;
		}

		public DNSServiceErrorType ErrorType
		{
			get { return fErrorType; }
		}
	}
}
