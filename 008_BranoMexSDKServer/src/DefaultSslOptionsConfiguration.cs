/*
 * SSL settings used when none are configured: TLS off, no certificate generation and empty
 * certificate strings, the same values SslOptionsElement defaults to.
 */
namespace BranoMex.SDK.Server
{
    internal sealed class DefaultSslOptionsConfiguration : ISslOptionsConfiguration
    {
        public bool GenerateCertificate
        {
            get { return false; }
        }
        
        public bool UseTLS
        {
            get { return false; }
        }

        public string CertificateFileName
        {
            get { return ""; }
        }

        public string CertificateSubject
        {
            get { return ""; }
        }

        public string CertificateThumbprint
        {
            get { return ""; }
        }
    }
}
