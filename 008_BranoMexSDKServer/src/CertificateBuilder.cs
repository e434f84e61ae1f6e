using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Shared parts of the self-signed certificate builders: a valid subject text, the purpose
  /// (server or client authentication) and a validity from yesterday for ten years.
  /// </summary>
  public abstract class CertificateBuilder : ICertificateBuilder
  {
    private const string SERVER_AUTHENTICATION_OID = "1.3.6.1.5.5.7.3.1";
    private const string CLIENT_AUTHENTICATION_OID = "1.3.6.1.5.5.7.3.2";

    public abstract byte[] Export(string subject, string issuer, string password, bool isServer);

    /// <summary>
    /// Drops the characters that would break a distinguished name (",", "=", "+", quotes...).
    /// </summary>
    protected static string FilterStringValue(string value)
    {
      if (String.IsNullOrEmpty(value))
        return "localhost";
      var result = new System.Text.StringBuilder(value.Length);
      foreach (var c in value)
      {
        if (",=+<>#;\"\\".IndexOf(c) < 0)
          result.Append(c);
      }
      return result.ToString().Trim();
    }

    protected static string GetCertificatePurpose(bool isServer)
    {
      return isServer ? SERVER_AUTHENTICATION_OID : CLIENT_AUTHENTICATION_OID;
    }

    protected static DateTime GetCertificateStartDate()
    {
      return DateTime.UtcNow.Date.AddDays(-1);
    }

    protected static DateTime GetCertificateEndDate()
    {
      return DateTime.UtcNow.Date.AddYears(10);
    }
  }
}
