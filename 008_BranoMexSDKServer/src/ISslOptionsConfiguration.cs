namespace BranoMex.SDK.Server
{
    /// <summary>
    /// Implemented by SslOptionsElement for config-file values and by
    /// DefaultSslOptionsConfiguration for built-in values.
    /// </summary>
    public interface ISslOptionsConfiguration
    {
        bool GenerateCertificate { get; }
        bool UseTLS { get; }

        string CertificateFileName { get; }
        string CertificateSubject { get; }
        string CertificateThumbprint { get; }
    }
}
