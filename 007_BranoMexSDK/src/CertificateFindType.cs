/*
 * Lists three ways to look up a certificate, pinned to values 0 to 2.
 */
namespace BranoMex.SDK
{
	public enum CertificateFindType
	{
		ByThumbprint = 0,
		BySerialNumber = 1,
		BySubject = 2
	}
}
