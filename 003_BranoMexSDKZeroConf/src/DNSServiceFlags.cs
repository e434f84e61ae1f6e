using System;
using mDNSImports;

namespace BranoMex.SDK.ZeroConf {
	/// <summary>
	///  Constants for the flags parameter are bit values 
	///  which can be combined
	/// </summary>
	[Flags]
	internal enum DNSServiceFlags : uint
	{
		/// <summary>
		/// Set when more replies are queued, so a caller can hold off updating until the last one.
		/// </summary>
		kDNSServiceFlagsMoreComing = 0x1,
		kDNSServiceFlagsAdd = 0x2,
		kDNSServiceFlagsDefault = 0x04,
		kDNSServiceFlagsBrowseDomains = 0x40,
		kDNSServiceFlagsRegistrationDomains = 0x80
	};

}
