using System;
using System.Runtime.InteropServices;
using BranoMex.SDK.ZeroConf;

namespace mDNSImports
{
	/// <summary>
	/// P/Invoke declarations over the DNS-SD C API (dns_sd.h). The library is Bonjour's dnssd.dll;
	/// under Mono, BranoMex.SDK.ZeroConf.dll.config maps it to libdns_sd.so.1 (Avahi's compatibility
	/// library on Linux). Strings cross as UTF-8, as the API wants.
	/// </summary>
	internal static class Imports
	{
		private const string DnsSdLibrary = "dnssd.dll";

		[DllImport(DnsSdLibrary, EntryPoint = "DNSServiceRegister")]
		public static extern DNSServiceErrorType IntDNSServiceRegister(out IntPtr sdRef,
			DNSServiceFlags flags, uint interfaceIndex,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string name,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string regtype,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string domain,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string host,
			ushort port, ushort txtLen, byte[] txtRecord,
			DNSServiceRegisterReply callBack, IntPtr context);

		[DllImport(DnsSdLibrary, EntryPoint = "DNSServiceBrowse")]
		public static extern DNSServiceErrorType IntDNSServiceBrowse(out IntPtr sdRef,
			DNSServiceFlags flags, uint interfaceIndex,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string regtype,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string domain,
			DNSServiceBrowseReply callBack, IntPtr context);

		[DllImport(DnsSdLibrary, EntryPoint = "DNSServiceResolve")]
		public static extern DNSServiceErrorType IntDNSServiceResolve(out IntPtr sdRef,
			DNSServiceFlags flags, uint interfaceIndex,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string name,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string regtype,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string domain,
			DNSServiceResolveReply callBack, IntPtr context);

		[DllImport(DnsSdLibrary, EntryPoint = "DNSServiceRefSockFD")]
		public static extern int IntDNSServiceRefSockFD(IntPtr sdRef);

		[DllImport(DnsSdLibrary, EntryPoint = "DNSServiceProcessResult")]
		public static extern DNSServiceErrorType IntDNSServiceProcessResult(IntPtr sdRef);

		[DllImport(DnsSdLibrary, EntryPoint = "DNSServiceRefDeallocate")]
		public static extern void IntDNSServiceRefDeallocate(IntPtr sdRef);

		[DllImport("libc", EntryPoint = "select", SetLastError = true)]
		private static extern int select(int nfds, [In, Out] fd_set readfds, [In, Out] fd_set writefds,
			[In, Out] fd_set exceptfds, [In, Out] TimeVal timeout);

		/// <summary>
		/// POSIX select only looks at the descriptors below nfds, so nfds is raised to the highest
		/// descriptor in the sets plus one (a Winsock-style caller passes the number of sets). On an
		/// error, such as a signal of the runtime breaking the wait, POSIX leaves the sets as they
		/// were; they are emptied so that no descriptor reads as ready.
		/// </summary>
		public static int IntSelect(int nfds, fd_set readfds, fd_set writefds, fd_set exceptfds, TimeVal timeout)
		{
			fd_set[] sets = new fd_set[] { readfds, writefds, exceptfds };
			foreach (fd_set set in sets)
				if (set != null)
					nfds = Math.Max(nfds, set.HighestFd() + 1);
			int result = select(nfds, readfds, writefds, exceptfds, timeout);
			if (result < 0)
				foreach (fd_set set in sets)
					if (set != null)
						set.FD_ZERO();
			return result;
		}
	}
}

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// A descriptor set in the layout of glibc's fd_set (FD_SETSIZE bits in 64-bit words).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal sealed class fd_set
	{
		private const int FD_SETSIZE = 1024;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = FD_SETSIZE / 64)]
		private long[] fds_bits = new long[FD_SETSIZE / 64];

		public void FD_ZERO()
		{
			Array.Clear(fds_bits, 0, fds_bits.Length);
		}

		public void FD_SET(int fd)
		{
			fds_bits[fd / 64] |= 1L << (fd % 64);
		}

		public bool FD_ISSET(int fd)
		{
			return (fds_bits[fd / 64] & (1L << (fd % 64))) != 0;
		}

		public int HighestFd()
		{
			for (int fd = FD_SETSIZE - 1; fd >= 0; fd--)
				if (FD_ISSET(fd))
					return fd;
			return -1;
		}
	}

	/// <summary>
	/// struct timeval as the 64-bit C library lays it out.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal sealed class TimeVal
	{
		public long tv_sec;
		public long tv_usec;
	}
}
