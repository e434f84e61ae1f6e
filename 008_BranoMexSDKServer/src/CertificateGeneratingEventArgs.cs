/*
 * Event data for certificate generation: subject, issuer and hash algorithm start from the
 * constructor values and stay writable, so a handler can change any of them before use.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class CertificateGeneratingEventArgs : EventArgs
    {
        private string fSubject;
        private string fIssuer;
        private string fHashAlgorithm;

        /// <summary>
        /// The three strings are stored as given, with no check for null or empty values.
        /// </summary>
        public CertificateGeneratingEventArgs(string subject, string issuer, string hashAlgorithm)
        {
            fSubject = subject;
            fIssuer = issuer;
            fHashAlgorithm = hashAlgorithm;
        }

        public string Subject
        {
            get { return fSubject; }
            set { fSubject = value; }
        }

        public string Issuer
        {
            get { return fIssuer; }
            set { fIssuer = value; }
        }

        public string HashAlgorithm
        {
            get { return fHashAlgorithm; }
            set { fHashAlgorithm = value; }
        }
    }
}
