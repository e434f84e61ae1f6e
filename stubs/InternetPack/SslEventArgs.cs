// Event arguments of the TLS options (SslConnectionFactory), moved down unchanged from 007
// src/Misc.cs so that the InternetPack stand-in below 007 can raise them.
using System;
using System.Security;

namespace BranoMex.SDK
{
  public class SslNeedPasswordEventArgs : EventArgs
  {
    public SecureString Password
    {
      get;
      set;
    }

    /// <summary>
    /// The getter always returns null, so plain text is never read back from this object.
    /// </summary>
    public string PasswordString
    {
      get { return null; }
      set { 
        // Null clears Password. An empty string gives an empty SecureString, not null.
        if (value == null)
          Password = null;
        else
        {
          // A fresh SecureString is built on every set, one character at a time.
          Password = new SecureString();
          for (int i = 0; i < value.Length; i++)
            Password.AppendChar(value[i]);
        }
      }
    }
  }

  public class SslValidateCertificateEventArgs : EventArgs
  {
    private System.Security.Cryptography.X509Certificates.X509Certificate fCertificate;
    private System.Security.Cryptography.X509Certificates.X509Chain fChain;
    private System.Net.Security.SslPolicyErrors fSslPolicyErrors;
    /// <summary>
    /// Cancel starts false because it is not set in the constructor.
    /// </summary>
    private bool fCancel;

    public SslValidateCertificateEventArgs(System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                           System.Security.Cryptography.X509Certificates.X509Chain chain,
                                           System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
      fCertificate = certificate;
      fChain = chain;
      fSslPolicyErrors = sslPolicyErrors;
    }

    public System.Security.Cryptography.X509Certificates.X509Certificate Certificate
    {
      get { return fCertificate; }
      private set { fCertificate = value; }
    }

    public System.Security.Cryptography.X509Certificates.X509Chain Chain
    {
      get { return fChain; }
      private set { fChain = value; }
    }

    public System.Net.Security.SslPolicyErrors SslPolicyErrors
    {
      get { return fSslPolicyErrors; }
      private set { fSslPolicyErrors = value; }
    }

    public bool Cancel
    {
      get { return fCancel; }
      set { fCancel = value; }
    }
  }
}
