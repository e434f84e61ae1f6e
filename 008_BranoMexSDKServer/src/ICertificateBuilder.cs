/*
 * Builds a certificate from a subject, issuer and password and exports it as bytes, for server or
 * client use.
 */
namespace BranoMex.SDK.Server
{
  public interface ICertificateBuilder
  {
    byte[] Export(string subject, string issuer, string password, bool isServer);
  }
}
