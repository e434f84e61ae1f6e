/*
 * TLS settings: an enable switch plus a certificate located by file name, subject, thumbprint or
 * store name.
 */
namespace BranoMex.SDK.Server
{
  public interface ISecurityConfiguration
  {
    bool EnableTLS
    {
      get;
      set;
    }

    string CertificateFileName
    {
      get;
      set;
    }

    string CertificateSubject
    {
      get;
      set;
    }

    string CertificateThumbprint
    {
      get;
      set;
    }

    string CertificateStore
    {
      get;
      set;
    }
  }
}
