using System;
using System.Security.Cryptography.X509Certificates;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Loads a certificate from a file (PFX or DER/PEM) or from a certificate store of the current
  /// user or the machine ("LocalMachine\My"; the user's "My" store by default).
  /// </summary>
  internal static class CertificateLoader
  {
    public static X509Certificate2 LoadFromFile(string fileName, string password)
    {
      return new X509Certificate2(fileName, password, X509KeyStorageFlags.Exportable);
    }

    public static X509Certificate2 LoadFromStore(CertificateFindType findType, string value, string store)
    {
      var location = StoreLocation.CurrentUser;
      var name = "My";
      if (!String.IsNullOrEmpty(store))
      {
        var parts = store.Split('\\', '/');
        if (parts.Length > 1)
        {
          location = (StoreLocation)Enum.Parse(typeof(StoreLocation), parts[0], true);
          name = parts[1];
        }
        else
          name = parts[0];
      }

      X509FindType x509FindType;
      switch (findType)
      {
        case CertificateFindType.ByThumbprint: x509FindType = X509FindType.FindByThumbprint; break;
        case CertificateFindType.BySerialNumber: x509FindType = X509FindType.FindBySerialNumber; break;
        default: x509FindType = X509FindType.FindBySubjectName; break;
      }

      var x509Store = new X509Store(name, location);
      x509Store.Open(OpenFlags.ReadOnly);
      try
      {
        var found = x509Store.Certificates.Find(x509FindType, value, false);
        return found.Count > 0 ? found[0] : null;
      }
      finally
      {
        x509Store.Close();
      }
    }
  }
}
