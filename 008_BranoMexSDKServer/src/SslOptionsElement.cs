/*
 * Reads the SslOptions element into ISslOptionsConfiguration: whether to generate a certificate,
 * whether to use TLS, and the certificate's file name, subject and thumbprint. All five attributes
 * are optional and default to false or the empty string, the same values
 * DefaultSslOptionsConfiguration returns, so an empty element and the parser's fallback give the
 * same settings.
 */
using System.Configuration;

namespace BranoMex.SDK.Server
{
    public class SslOptionsElement : ConfigurationElement, ISslOptionsConfiguration
    {
        private const string PROPERTY_NAME_GENERATE_CERTIFICATE = "generateCertificate";
        private const string PROPERTY_NAME_USE_TLS = "useTLS";
        private const string PROPERTY_NAME_CERTIFICATE_FILE = "certificateFile";
        private const string PROPERTY_NAME_CERTIFICATE_SUBJECT = "certificateSubject";
        private const string PROPERTY_NAME_CERTIFICATE_THUMBPRINT = "certificateThumbprint";

        [ConfigurationProperty(PROPERTY_NAME_GENERATE_CERTIFICATE, IsRequired = false, DefaultValue = false)]
        public bool GenerateCertificate
        {
            get { return (bool)this[PROPERTY_NAME_GENERATE_CERTIFICATE]; }
            set { this[PROPERTY_NAME_GENERATE_CERTIFICATE] = value; }
        }

        /// <summary>
        /// Both network configurations pass UseTLS and the three certificate strings into their
        /// Security object; GenerateCertificate is not among them.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_USE_TLS, IsRequired = false, DefaultValue = false)]
        public bool UseTLS
        {
            get { return (bool)this[PROPERTY_NAME_USE_TLS]; }
            set { this[PROPERTY_NAME_USE_TLS] = value; }
        }

        /// <summary>
        /// The attribute is certificateFile although the property is CertificateFileName.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_CERTIFICATE_FILE, IsRequired = false, DefaultValue = "")]
        public string CertificateFileName
        {
            get { return (string)this[PROPERTY_NAME_CERTIFICATE_FILE]; }
            set { this[PROPERTY_NAME_CERTIFICATE_FILE] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_CERTIFICATE_SUBJECT, IsRequired = false, DefaultValue = "")]
        public string CertificateSubject
        {
            get { return (string)this[PROPERTY_NAME_CERTIFICATE_SUBJECT]; }
            set { this[PROPERTY_NAME_CERTIFICATE_SUBJECT] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_CERTIFICATE_THUMBPRINT, IsRequired = false, DefaultValue = "")]
        public string CertificateThumbprint
        {
            get { return (string)this[PROPERTY_NAME_CERTIFICATE_THUMBPRINT]; }
            set { this[PROPERTY_NAME_CERTIFICATE_THUMBPRINT] = value; }
        }
    }
}
