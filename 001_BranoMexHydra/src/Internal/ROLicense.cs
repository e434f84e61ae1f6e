using System;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;


namespace BranoMex.Hydra.Internal
{
	public class ROLicense : License
	{
		public ROLicense(string aKey)
			: base()
		{
			fLicenseKey = aKey;
		}

		private string fLicenseKey;

		#region License Members

		public override string LicenseKey
		{
			get 
			{
				return fLicenseKey;
			}
		}

		public override void Dispose()
		{
		}


		#endregion
	}

	public class ROLicenseProvider : LicenseProvider
	{
		#region LicenseProvider Members

		static bool fShownDialog = false;

		public override License GetLicense(LicenseContext context, Type aType, object anInstance, bool aAllowExceptions)
		{
			if (context != null)
			{
				if (context.UsageMode == LicenseUsageMode.Runtime)
				{
					// Hydra Providers are created at designtime and saved so asking for license saved for them is not a good idea.
					// But we need to check if one exists in this appdomain (runappdomain = Runtime appdomain).
					string lKeyString = null;
					if (anInstance != null)
					{
						lKeyString = ROLicenseManager.GetSavedLicense(aType, anInstance.GetType().Assembly);
					}
					// For IPlugin instances only the license saved in the instance's own assembly
					// counts; the host and the assembly scan are not tried.
					if (String.IsNullOrEmpty(lKeyString) && !(anInstance is IPlugin))
					{
						// Dirty hack, try to ask the host for the license, if fails, fall back to another method.
						// This will work in compiled exe too.
						lKeyString = context.GetSavedLicenseKey(aType, null);
						if (String.IsNullOrEmpty(lKeyString))
						{
							// Last resort, loop all loaded assemblies to check if we can find a license.
							// At runtime the usualyl the case since the compiler removes reference for assemblies not used.
							Assembly[] lAssemblies = AppDomain.CurrentDomain.GetAssemblies();
							// The first loaded assembly that holds a non-empty key for this type
							// is used.
							for (int i = 0; i < lAssemblies.Length; i++)
							{
								if (lAssemblies[i] != null)
								{
									lKeyString = ROLicenseManager.GetSavedLicense(aType, lAssemblies[i]);
									if (!String.IsNullOrEmpty(lKeyString))
										break;
								}
							}
						}
					}
					// A found key still has to match this exact type, assembly and version before
					// a license is returned.
					if ((lKeyString != null && lKeyString.Length > 0) && ValidateKey(lKeyString, aType))
						return new ROLicense(lKeyString);
				}

				if (context.UsageMode == LicenseUsageMode.Designtime)
				{   
					string lKeyString = CreateKey(aType);
					if (!String.IsNullOrEmpty(lKeyString))
					{
						// Set before validation so that a trial key seen at design time does not
						// show the runtime notice.
						fShownDialog = true;
						if (ValidateKey(lKeyString, aType))
						{													
							ROLicense lLicense = new ROLicense(lKeyString);
							context.SetSavedLicenseKey(aType, lLicense.LicenseKey);
							return lLicense;
						}

					}
				}
			}
			// Reached when no context is given, no key is found, or validation fails.
			if (aAllowExceptions)
				throw new LicenseException(aType, anInstance);
			return null;
		}

		#endregion

		#region Private stuff

		bool ValidateKey(string aKey, Type aType)
		{
			bool lResult = false;
			// The key holds pipe-separated pieces: full type name, assembly name, public key token
			// read as a little-endian Int64, four-part version, and a trial marker. Fewer than
			// five pieces is always rejected.
			string[] lPieces = aKey.Split('|');
			if (lPieces.Length < 5)
				return lResult;
			AssemblyName lAssemblyName = aType.Assembly.GetName();
			// Check type
			if (lPieces[0] == aType.Namespace + "." + aType.Name)
				if(lPieces[1] == lAssemblyName.Name)
					if (long.Parse(lPieces[2]) == BitConverter.ToInt64(lAssemblyName.GetPublicKeyToken(), 0))
						if (lPieces[3] == lAssemblyName.Version.ToString(4))
							lResult = true;
			// The trial check runs whether or not the other pieces matched. The notice appears at
			// most once per process because the flag is static.
			if (lPieces[4] == "trial")
			{
				if (!fShownDialog)
				MessageBox.Show("This application was built with a trial version of BranoMex Hydra.\rPlease visit http://www.vendor.example/hy to obtain a full license.");
				fShownDialog = true;
			}
			return lResult;
		}

		string CreateKey(Type aType)
		{
			var lAsmWithGenerator = Assembly.Load("BranoMex.Hydra.DesignTime, Version=6.7.0.1355, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098");
            var lGeneratorType = lAsmWithGenerator?.GetType("BranoMex.Hydra.Designtime.HydraExternalLicenseGenerator");

			if (lGeneratorType == null)
				throw new LicenseException(GetType(), this, "Failure to load BranoMex.Hydra.DesignTime, Version=6.7.0.1355, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098 required for license compiling");

			try
			{
				// The generator is called through reflection, so this assembly carries no
				// compile-time reference to the design-time assembly.
				return lGeneratorType.InvokeMember("GenerateLicense", BindingFlags.InvokeMethod|BindingFlags.Public|BindingFlags.Static, null, null, new object[] { aType}) as string;
			}
			catch (System.Reflection.TargetInvocationException ex)
			{
				// Unwraps the reflection wrapper so callers see the generator's own exception.
				throw ex.InnerException;
			}
		}
		#endregion
	}
}
