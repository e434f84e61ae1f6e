using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

namespace BranoMex.SDK
{
  public class ROLicense : License
  {
    public ROLicense(string aKey)
    {
      fLicenseKey = aKey;
    }

    private readonly string fLicenseKey;
    public override string LicenseKey { get { return fLicenseKey; } }

    public override void Dispose()
    {
    }
  }


  internal class ROLicenseManager
  {
    /// <summary>
    /// Maps an assembly's full name to its license table. Only assemblies whose resource parsed are
    /// added.
    /// </summary>
    private static readonly Hashtable fAssemblyCache = new Hashtable();

    public static string GetSavedLicense(Type componentType, Assembly componentAssembly)
    {
      if (componentType == null || componentAssembly == null)
        return null;

      // First see whether it's in our cache
      if (fAssemblyCache.ContainsKey(componentAssembly.FullName))
      {
        var licenses = (Hashtable)fAssemblyCache[componentAssembly.FullName];
        return (string)licenses[componentType.AssemblyQualifiedName];
      }

      // Not in cache, try loading it from the file
      lock (fAssemblyCache) // don't allow the license file to be opened more than once at a time
      {
        // first check if another thread snuck it in while we were blocked
        if (fAssemblyCache.ContainsKey(componentAssembly.FullName))
        {
          var licenses = (Hashtable)fAssemblyCache[componentAssembly.FullName];
          return (string)licenses[componentType.AssemblyQualifiedName];
        }

        try
        {
          // Try to find the compiled license file resource
          var assemblyFileName = Path.GetFileName(componentAssembly.Location);
          // Embedded license resources are named after the assembly's file name plus ".licenses".
          var licenseResourceName = assemblyFileName + ".licenses";
          var licenseFileStream = componentAssembly.GetManifestResourceStream(licenseResourceName);
          if (licenseFileStream == null)
          {
            // We failed to find the license file as a resource. Try again, with case insensitive checking
            var allEmbeddedResources = componentAssembly.GetManifestResourceNames();
            if (allEmbeddedResources != null)
            {
              foreach (var embeddedResource in allEmbeddedResources)
              {
                if (string.Compare(embeddedResource, licenseResourceName, true, CultureInfo.InvariantCulture) == 0)
                {
                  licenseFileStream = componentAssembly.GetManifestResourceStream(embeddedResource);
                  break;
                }
              }
            }
          }

          if (licenseFileStream != null)
          {
            // Both stack-walk modifiers are reverted in the finally block, so they cover only the
            // Deserialize call.
            new SecurityPermission(SecurityPermissionFlag.SerializationFormatter).PermitOnly();       // set up security
            new SecurityPermission(SecurityPermissionFlag.SerializationFormatter).Assert();           // and even more

            object o;

            try
            {
              IFormatter formatter = new BinaryFormatter();
              o = formatter.Deserialize(licenseFileStream);
            }
            finally
            {
              CodeAccessPermission.RevertAssert();                                                     // lower back our assertion
              CodeAccessPermission.RevertPermitOnly();
            }

            // 0-filename, 1-table
            if (o != null && o is object[] && ((object[])o).Length >= 2)
            {
              if (((object[])o)[0] != null && ((object[])o)[0] is string &&
                 string.Compare(((object[])o)[0].ToString(), assemblyFileName, true, CultureInfo.InvariantCulture) == 0)
              {
                // If the second element is not a Hashtable, the cast throws and the catch below
                // returns null.
                var licenses = (Hashtable)((object[])o)[1];
                if (licenses != null)
                  fAssemblyCache.Add(componentAssembly.FullName, licenses);
              }
            }
          }
        }
        catch (Exception)
        {
          // Nothing is cached on failure, so the next call reads the resource again.
          return null;
        }
      }

      // Is it there now?
      if (!fAssemblyCache.ContainsKey(componentAssembly.FullName))
        return null;

      var aLicense = (Hashtable)fAssemblyCache[componentAssembly.FullName];
      return (string)aLicense[componentType.AssemblyQualifiedName];
    }
  }

  public class ROLicenseProvider : LicenseProvider
  {
    private const string TRIAL_MESSAGE = @"This application was built with a trial version of BranoMex SDK or Data Abstract.
Please visit http://www.vendor.example/ to obtain a full license.
If you already own a license, you can use the Import License menu in Service Builder or Schema Modeler to import it, and then rebuild.";
    private const string EVENTLOG_SOURCE = "Application";

    private static readonly Dictionary<string, ROLicense> fResponseCache = new Dictionary<string, ROLicense>();
    private static bool fShownDialog;

    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
      ROLicense rosLic = null;

      if (context != null)
      {
        // If we're running outside of the designer
        if (context.UsageMode == LicenseUsageMode.Runtime)
        {
          // We cache responses. If we already have one, don't do all the extra work to check
          lock (fResponseCache)
          {
            // Only successful results are cached, so a type without a valid key is searched again
            // on every call.
            if (fResponseCache.ContainsKey(type.FullName))
              return fResponseCache[type.FullName];
          }

          string strPrivate = null;

          // First, check if there's a file in our assembly - this ties component licences to specific applications
          if (instance != null)
          {
            // Uses the instance's assembly rather than the type's, so the key comes from the
            // assembly using the component.
            strPrivate = ROLicenseManager.GetSavedLicense(type, instance.GetType().Assembly);
          }

          // Is there something saved in our app.config?
          if (string.IsNullOrEmpty(strPrivate))
          {
            try
            {
              // A UriFormatException from the context counts as no saved key.
              strPrivate = context.GetSavedLicenseKey(type, null);
            }
            catch (UriFormatException)
            {
            }
            // ok, let's scan all loaded assemblies, and try to read their licenses
            if (string.IsNullOrEmpty(strPrivate) && (Assembly.GetEntryAssembly() == null)) // don't scan if we have an exe with an entry assembly - no need to
            {
              Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
              for (int i = 0; i < assemblies.Length; i++)
              {
                Assembly asm = assemblies[i];
                if (asm != null)
                {
                  strPrivate = ROLicenseManager.GetSavedLicense(type, asm);
                  if (!string.IsNullOrEmpty(strPrivate))
                    break;
                }
              }
            }

            // still no license? Let's check whether we have an entry assembly after all, then scan *its* assemblies, 
            // and use the ones from there.
            if (string.IsNullOrEmpty(strPrivate) && (Assembly.GetEntryAssembly() != null))
            {
              strPrivate = ROLicenseManager.GetSavedLicense(type, Assembly.GetEntryAssembly());

              if (string.IsNullOrEmpty(strPrivate))
              {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length; i++)
                {
                  Assembly asm = assemblies[i];
                  if (asm != null)
                  {
                    strPrivate = ROLicenseManager.GetSavedLicense(type, asm);
                    if (!string.IsNullOrEmpty(strPrivate))
                      break;
                  }
                }
              }
            }
          }

          // Validate the key 
          if (!string.IsNullOrEmpty(strPrivate) && (ValidateKey(strPrivate, type)))
          {
            rosLic = new ROLicense(strPrivate);
            lock (fResponseCache)
            {
              if (!fResponseCache.ContainsKey(type.FullName))
                fResponseCache.Add(type.FullName, rosLic);
            }
          }
        }

        // Otherwise, we're in the designer - generate a license key
        if (context.UsageMode == LicenseUsageMode.Designtime)
        {
          string strKey = CreateKey(type);

          if (!string.IsNullOrEmpty(strKey))
          {
            // Set before validation so the trial notice never appears at design time.
            fShownDialog = true;
            if (ValidateKey(strKey, type))
            {
              rosLic = new ROLicense(strKey);
              context.SetSavedLicenseKey(type, rosLic.LicenseKey);
            }
          }
        }
      }

      // When allowExceptions is false, a missing or invalid key yields null instead.
      if ((rosLic == null) && (allowExceptions))
        throw new LicenseException(type, instance, "No valid license has been found for the type " + type);

      return rosLic;
    }

    public static void ShowTrialMessage()
    {
      if (!fShownDialog)
      {
        if (Environment.UserInteractive)
          System.Windows.Forms.MessageBox.Show(TRIAL_MESSAGE);
        else
        {
          try
          {
            using (var logRecorder = new EventLog(EVENTLOG_SOURCE))
            {
              logRecorder.Source = EVENTLOG_SOURCE;
              logRecorder.WriteEntry(TRIAL_MESSAGE, EventLogEntryType.Information, 101, 1);
            }
          }
          catch (Exception)
          {
          }
        }
      }

      // Set even when the log write fails, so the notice is attempted at most once per process.
      fShownDialog = true;
    }


    private bool ValidateKey(string key, Type type)
    {
      if (key == null)
        return false;

      var parts = key.Split('|');
      if (parts.Length < 5)
        return false;

      var assemblyName = type.Assembly.GetName();

      if ((parts[0] == type.Namespace + "." + type.Name) &&
         (parts[1] == assemblyName.Name) &&
         (long.Parse(parts[2]) == BitConverter.ToInt64(assemblyName.GetPublicKeyToken(), 0)) &&
         (parts[3] == assemblyName.Version.ToString(4)))
      {
        if (parts[4] == "trial")
          ShowTrialMessage();

        return true;
      }

      return false;
    }

    private string CreateKey(Type type)
    {
      AssemblyName aName = typeof(ROLicenseProvider).Assembly.GetName();
      // Same version, culture and token as this assembly; only the name changes.
      aName.Name = "BranoMex.SDK.Designtime";

      Assembly aAssembly = Assembly.Load(aName);
      Type aType = (aAssembly != null) ? aAssembly.GetType("BranoMex.SDK.Designtime.BranoMexSDKExternalLicenseGenerator") : null;

      if ((aAssembly == null) || (aType == null))
        throw new LicenseException(GetType(), this, "Failure to load " + aName + " required for license compiling");

      // Because of the loading, we have to late-bind to GenerateLicense
      string strPublicKey;

      try
      {
        strPublicKey = (string)aType.InvokeMember("GenerateLicense",
          BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public,
          null,
          null,
          new object[] { type });
      }
      catch (TargetInvocationException targetEx)
      {
        // Rethrows the generator's own exception instead of the reflection wrapper.
        throw targetEx.InnerException;
      }

      return strPublicKey;
    }
  } 

}
