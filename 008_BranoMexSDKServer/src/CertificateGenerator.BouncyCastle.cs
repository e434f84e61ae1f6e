using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace BranoMex.SDK.Server
{
    /// <summary>
    /// Builds the same self-signed certificate as NetCoreCertificateBuilder through the BouncyCastle
    /// library, for runtimes whose class library has no CertificateRequest (Mono).
    /// </summary>
    sealed class BouncyCastleCertificateBuilder : CertificateBuilder
    {
        readonly string _hashAlgorithmName;

        public BouncyCastleCertificateBuilder(string hashAlgorithm) {
            _hashAlgorithmName = hashAlgorithm;
        }

        public override byte[] Export(string subject, string issuer, string password, bool isServer) {
            // Only these names are accepted, because each forms "<name>WITHRSA" for the signature
            // factory. Others throw before the costly key generation.
            switch (_hashAlgorithmName) {
                case "MD5": case "SHA1": case "SHA256": case "SHA384": case "SHA512":
                    break;
                default:
                    throw new ArgumentException($"Unknown Hash algorithm: {_hashAlgorithmName}", "hashAlgorithmName");
            }
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            // A 4096-bit RSA key can take seconds to generate.
            keyGenerator.Init(new KeyGenerationParameters(random, 4096));
            AsymmetricCipherKeyPair key = keyGenerator.GenerateKeyPair();

            var name = new X509Name("CN=" + FilterStringValue(subject));
            var generator = new X509V3CertificateGenerator();
            // The serial number is a random 120-bit probable prime, so it is positive and unlikely
            // to repeat.
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            // Issuer and subject are the same name and the certificate is signed with its own
            // private key, so it is self-signed.
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(GetCertificateStartDate());
            generator.SetNotAfter(GetCertificateEndDate());
            generator.SetPublicKey(key.Public);
            // BasicConstraints(false) marks it as an end certificate, not a CA.
            generator.AddExtension(X509Extensions.BasicConstraints, false, new BasicConstraints(false));
            generator.AddExtension(X509Extensions.KeyUsage, false, new KeyUsage(KeyUsage.NonRepudiation | KeyUsage.DigitalSignature));
            // This extension is marked critical, so the certificate is accepted only for the
            // purpose GetCertificatePurpose returns.
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(new[] { new DerObjectIdentifier(GetCertificatePurpose(isServer)) }));
            generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, X509ExtensionUtilities.CreateSubjectKeyIdentifier(key.Public));
            var certificate = generator.Generate(new Asn1SignatureFactory(_hashAlgorithmName + "WITHRSA", key.Private, random));

            var store = new Pkcs12StoreBuilder().Build();
            // The alias is the filtered subject, and the chain holds just this certificate.
            store.SetKeyEntry(FilterStringValue(subject), new AsymmetricKeyEntry(key.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = new MemoryStream()) {
                store.Save(stream, password.ToCharArray(), random);
                return stream.ToArray();
            }
        }
    }
}
