/*
 * Creates a self-signed RSA certificate for one subject and returns it as password-protected PFX
 * bytes. The public Export override resolves the configured hash name, builds a CN-only subject
 * and an enhanced key usage extension from GetCertificatePurpose, and takes validity dates from
 * the base class. EnrollCertificate then signs the request with a new 4096-bit key.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BranoMex.SDK.Server
{
    sealed class NetCoreCertificateBuilder : CertificateBuilder
    {
        readonly string _hashAlgorithmName;

        public NetCoreCertificateBuilder(string hashAlgorithm) {
            _hashAlgorithmName = hashAlgorithm;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "sha256" or null reaches the default branch and
        /// throws ArgumentException before any key is generated.
        /// </summary>
        HashAlgorithmName GetHashAlgorithm(String hashAlgorithmName) {
            switch (hashAlgorithmName) {
                case "MD5":
                    return HashAlgorithmName.MD5;
                case "SHA1":
                    return HashAlgorithmName.SHA1;
                case "SHA256":
                    return HashAlgorithmName.SHA256;
                case "SHA384":
                    return HashAlgorithmName.SHA384;
                case "SHA512":
                    return HashAlgorithmName.SHA512;
                default:
                    throw new ArgumentException($"Unknown Hash algorithm: {hashAlgorithmName}", nameof(hashAlgorithmName));
            }
        }

        X500DistinguishedName CreateDistinguishedName(string subject) {
            // The subject passes through FilterStringValue and becomes the only relative name, so
            // "alpha" yields "CN=alpha".
            return new X500DistinguishedName($"CN={FilterStringValue(subject)}");
        }

        X509EnhancedKeyUsageExtension CreateKeyUseSection(bool isServer) {
            var oidValue = new Oid(GetCertificatePurpose(isServer));
            var oidCollection = new OidCollection {
                oidValue
            };
            // The extension is marked critical and carries exactly one purpose OID, chosen by
            // isServer.
            return new X509EnhancedKeyUsageExtension(oidCollection, true);
        }

        X509Certificate2 EnrollCertificate(X500DistinguishedName subjectName, HashAlgorithmName hashAlgorithm, X509EnhancedKeyUsageExtension keyUseSection, System.DateTime certificateStartDate, System.DateTime certificateEndDate) {
            // CreateSelfSigned returns a certificate holding its own private key, so disposing
            // this key afterwards leaves the result usable.
            using (RSA key = RSA.Create(4096)) {
                var certificateRequest = new CertificateRequest(subjectName, key, hashAlgorithm, RSASignaturePadding.Pkcs1);
                // Marks the certificate as not a certificate authority, with no path length
                // constraint, non-critical.
                certificateRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                // Limits the key to signatures and non-repudiation, so it cannot be used for key
                // encipherment.
                certificateRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature, false));
                certificateRequest.CertificateExtensions.Add(keyUseSection);
                certificateRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(certificateRequest.PublicKey, false));
                return certificateRequest.CreateSelfSigned(certificateStartDate, certificateEndDate);
            }
        }

        byte[] Export(X509Certificate2 certificate, string password) {
            // The PFX includes the private key, encrypted under the given password.
            return certificate.Export(X509ContentType.Pfx, password);
        }

        public override byte[] Export(string subject, string issuer, string password, bool isServer) {
            var certificateDistinguishedName = CreateDistinguishedName(subject);
            var certificateHashAlgorithm = GetHashAlgorithm(_hashAlgorithmName);
            var keyUseSection = CreateKeyUseSection(isServer);
            var certificateStartDate = GetCertificateStartDate();
            var certificateEndDate = GetCertificateEndDate();
            var certificate = EnrollCertificate(certificateDistinguishedName, certificateHashAlgorithm, keyUseSection, certificateStartDate, certificateEndDate);
            return Export(certificate, password);
        }
    }
}
