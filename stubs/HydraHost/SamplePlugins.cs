// Sample plug-ins for the example host (stand-in, see Program.cs): a named one with a custom
// interface, one without a name, and a licensed one, which the Hydra licence check refuses.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using BranoMex.Hydra;
using BranoMex.Hydra.CrossPlatform;
using BranoMex.Hydra.Internal;

namespace HydraHost
{
    [Guid("3F9A430C-4365-423A-B363-944709EE33D5")]
    public interface IGreeting
    {
        string Greet(string name);
    }

    [Plugin(Name = "Greeter", UserData = "sample")]
    public class GreeterPlugin : IPlugin, IHYCrossPlatformPlugin, IGreeting
    {
        private readonly int fInstanceID = PluginServices.GetNextID();

        public IHYCrossPlatformHost Host { get; set; }
        public string Greet(string name) { return "Hello, " + name; }
        public override string ToString() { return String.Format("{0} #{1}, host {2}", GetType().Name, fInstanceID, Host); }
    }

    public class UnnamedPlugin : IPlugin
    {
        private readonly int fInstanceID = PluginServices.GetNextID();

        public override string ToString() { return GetType().Name + " #" + fInstanceID; }
    }

    [LicenseProvider(typeof(ROLicenseProvider))]
    public class LicensedPlugin : IPlugin
    {
        private readonly License fLicense;

        public LicensedPlugin()
        {
            fLicense = LicenseManager.Validate(typeof(LicensedPlugin), this);
        }
    }
}
