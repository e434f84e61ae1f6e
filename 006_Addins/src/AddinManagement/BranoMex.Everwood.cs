/*
 * Finds plug-in assemblies through registry value names under the current user hive, loads them,
 * and calls static hooks on their marked types; it also parses and compares license records and
 * defines event data for component installs. LoadRegisteredAddins reads three Load keys and hands
 * each loaded assembly to RegisterAddins, which calls Register on types carrying AddinAttribute.
 * InstallPendingComponents reads three Install keys through InstallFromKey, which calls
 * InstallComponents and then deletes each processed value. If an install pass throws, a one-shot
 * WinForms timer re-runs it, and the static retryTimer and retryCount fields hold this state
 * between passes. LicenseInfo builds its fields from key=value lines or from explicit arguments,
 * and Supersedes ranks two licenses against each other.
 */
namespace AddinManagement
{
    using System;
    using System.Collections.Specialized;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;

    /// <summary>
    /// Marker found by RegisterAddins, which compares the exact attribute type, so an attribute
    /// class derived from this one is not recognised.
    /// </summary>
    public class AddinAttribute : Attribute
    {
    }

    /// <summary>
    /// Marker found by InstallComponents, which also compares the exact type, so derived attribute
    /// classes are ignored.
    /// </summary>
    public class InstallAttribute : Attribute
    {
    }

    public class AddinManager
    {
        /// <summary>
        /// Holds the timer armed by the latest failed install pass; the tick handler disposes and
        /// clears it, so each failure causes at most one retry.
        /// </summary>
        private static Timer retryTimer;

        /// <summary>
        /// Counts retry ticks for the life of the process and is never reset. Once it passes five,
        /// later ticks return without installing, even though new failures still arm timers.
        /// </summary>
        private static int retryCount;

        /// <summary>
        /// Treats each value name under the key as an assembly file path and ignores the value
        /// data. A missing key does nothing, and paths whose file does not exist are skipped
        /// silently. A failure in one assembly is shown in a message box and the loop moves on to
        /// the next path.
        /// </summary>
        public static void LoadAddinsFromKey(string keyName)
        {
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyName);
            if (registryKey != null)
            {
                string[] valueNames = registryKey.GetValueNames();
                for (int i = 0; i < valueNames.Length; i++)
                {
                    string path = valueNames[i];
                    if (System.IO.File.Exists(path))
                    {
                        try
                        {
                            // Adding the addin's folder to the domain's private probing path lets
                            // the runtime find dependencies that sit beside the addin when they
                            // are resolved by name.
                            AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(path));
                            Assembly asm = Assembly.LoadFrom(path);
                            RegisterAddins(asm);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(String.Format("There was a problem loading Everwood addin assembly '{0}':\n\n({1}) {2}\n\n{3}", System.IO.Path.GetFileName(path), e.GetType().FullName, e.Message, e.StackTrace.ToString()), "Everwood Addin Manager");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys are read in order: the shared key, then the one named after the application, then
        /// the one named after its version. A path listed under more than one key has
        /// RegisterAddins run once for each listing.
        /// </summary>
        public static void LoadRegisteredAddins()
        {
            LoadAddinsFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Load");
            LoadAddinsFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Load\\" + BranoMex.Everwood.IdeServices.Instance.ApplicationName);
            LoadAddinsFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Load\\" + BranoMex.Everwood.IdeServices.Instance.ApplicationVersion);
        }

        /// <summary>
        /// Disposing the timer before anything else makes it fire only once, and a further failure
        /// arms a fresh timer.
        /// </summary>
        private static void RetryTimerTick(object sender, EventArgs e)
        {
            try
            {
                retryTimer.Dispose();
                retryTimer = null;
                retryCount++;
                // Example: after the first failure, ticks that bring the count to 1 through 5 each
                // retry, about 10 seconds apart. The tick that brings it to 6 stops, so there are
                // five retries at most.
                if (retryCount > 5)
                    return;
                InstallPendingComponents();
            }
            catch (Exception ex)
            {
                MessageBox.Show(WelcomeText.ErrorInstallingComponentAssemblies(ex.Message), "Everwood Addin Manager");
            }
        }

        /// <summary>
        /// An exception from any key stops the keys after it and arms a 10000 ms timer without
        /// reporting the error. Values that were already handled have been deleted, so a retry
        /// picks up only the entries that remain.
        /// </summary>
        public static void InstallPendingComponents()
        {
            try
            {
                InstallFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Install");
                InstallFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Install\\" + BranoMex.Everwood.IdeServices.Instance.ApplicationName);
                InstallFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Install\\" + BranoMex.Everwood.IdeServices.Instance.ApplicationVersion);
            }
            catch
            {
                retryTimer = new Timer();
                retryTimer.Tick += new EventHandler(RetryTimerTick);
                retryTimer.Interval = 10000;
                retryTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Opens the key writable because each handled value is deleted. The value name is the
        /// assembly path, and the value data, turned into a string, is the target passed to
        /// InstallComponents.
        /// </summary>
        public static void InstallFromKey(string keyName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true);
            if (key != null)
            {
                string[] valueNames = key.GetValueNames();
                if (valueNames.Length > 0)
                {
                    // The status form appears only when the key has at least one value, and the
                    // finally block dismisses it even when loading or installing throws.
                    BranoMex.Everwood.StatusForm sf = new BranoMex.Everwood.StatusForm();
                    try
                    {
                        sf.ShowStatus(null, WelcomeText.InstallingNewComponentsInto(BranoMex.Everwood.IdeServices.Instance.ApplicationVersion));
                        for (int i = 0; i < valueNames.Length; i++)
                        {
                            string path = valueNames[i];
                            if (System.IO.File.Exists(path))
                            {
                                AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(path));
                                Assembly asm = Assembly.LoadFrom(path);
                                InstallComponents(asm, key.GetValue(path).ToString());
                            }
                            // Entries whose file no longer exists are deleted too. If LoadFrom or
                            // InstallComponents throws, this line is not reached, so that entry
                            // and the ones after it stay for the retry.
                            key.DeleteValue(path);
                        }
                    }
                    finally
                    {
                        sf.Dismiss();
                    }
                }
            }
        }
        
        public AddinManager()
        {
        }

        /// <summary>
        /// Adds the folder of the assembly that contains AddinManager to the probing path, so
        /// assemblies placed beside it can be resolved.
        /// </summary>
        public static void AppendAssemblyFolderToPath()
        {
            AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(typeof(AddinManager).Assembly.Location));
        }

        /// <summary>
        /// Walks the control tree depth first. The property is looked up on each control's runtime
        /// type and set only where that lookup finds it, so any ButtonBase or TabPage without such
        /// a property is left unchanged.
        /// </summary>
        public static void ApplyVisualStyleToControls(System.Windows.Forms.Control control)
        {
            if (control == null)
                return;

            if ((control is System.Windows.Forms.ButtonBase) || (control is System.Windows.Forms.TabPage))
            {
                System.Reflection.PropertyInfo prop = control.GetType().GetProperty("UseVisualStyleBackColor");
                if (prop != null)
                    prop.SetValue(control, true, null);
            }
            
            if (control.Controls == null)
                return;

            // Recurses into every child, so nested containers such as panels inside tab pages are
            // covered as well.
            for (int i = 0; i < control.Controls.Count; i++)
                ApplyVisualStyleToControls(control.Controls[i]);
        }

        /// <summary>
        /// Calls Register once per exported type marked with AddinAttribute. A failure in one type
        /// is shown in a message box and does not stop the others. Non-public types are never
        /// examined.
        /// </summary>
        public static void RegisterAddins(System.Reflection.Assembly assembly)
        {
            Type[] types = assembly.GetExportedTypes();
            if (types != null)
            {
                for (int i = 0; i < types.Length; i++)
                {
                    Type type = types[i];
                    object[] attributes = type.GetCustomAttributes(true);
                    if (attributes != null)
                    {
                        for (int i0 = 0; i0 < attributes.Length; i0++)
                        {
                            Attribute attribute = (Attribute)attributes[i0];
                            if (attribute.GetType() == typeof(AddinAttribute))
                            {
                                try
                                {
                                    // The target type needs a public static method named Register
                                    // that can be called with no arguments; the target object is
                                    // null because the method is static.
                                    type.InvokeMember("Register", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, null);
                                }
                                catch (Exception e)
                                {
                                    // Exceptions thrown inside the invoked method arrive wrapped
                                    // in TargetInvocationException, so the inner exception is
                                    // shown. Failures in the lookup itself, such as
                                    // MissingMethodException, have no inner exception, so e itself
                                    // is shown.
                                    MessageBox.Show(String.Format("There was a problem initializing Everwood addin '{0}':\n\n({1}) {2}\n\n{3}", type.Name, (e.InnerException ?? e).GetType().FullName, (e.InnerException ?? e).Message, (e.InnerException ?? e).StackTrace), "Everwood Addin Manager");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The message and the assembly tab for the target are sent to IdeServices before any
        /// Install method runs, once per assembly even when no type carries InstallAttribute.
        /// Exceptions from these calls or from GetExportedTypes are not caught here; they reach
        /// InstallFromKey and then the retry logic.
        /// </summary>
        public static void InstallComponents(System.Reflection.Assembly assembly, String target)
        {
            BranoMex.Everwood.IdeServices.Instance.ShowMessage(WelcomeText.InstallingFor(target));
            BranoMex.Everwood.IdeServices.Instance.AddAssemblyTab(assembly, target);
            Type[] types = assembly.GetExportedTypes();
            if (types != null)
            {
                for (int i = 0; i < types.Length; i++)
                {
                    Type type = types[i];
                    object[] attributes = type.GetCustomAttributes(true);
                    if (attributes != null)
                    {
                        for (int i0 = 0; i0 < attributes.Length; i0++)
                        {
                            Attribute attribute = (Attribute)attributes[i0];
                            if (attribute.GetType() == typeof(InstallAttribute))
                            {
                                try
                                {
                                    // Needs a public static parameterless Install method. As with
                                    // Register, a failure is shown in a message box and the loop
                                    // continues.
                                    type.InvokeMember("Install", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, null);
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show(String.Format("There was a problem installing Everwood component assembly '{0}':\n\n({1}) {2}\n\n{3}", type.Name, (e.InnerException ?? e).GetType().FullName, (e.InnerException ?? e).Message, (e.InnerException ?? e).StackTrace), "Everwood Addin Manager");
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds one license, either parsed from text lines or built from explicit values. Accessor
    /// methods expose the fields read-only, and Supersedes compares two licenses.
    /// </summary>
    class LicenseInfo
    {
        string id;
        int licenseCount;
        bool isManual;
        DateTime releaseDate;
        DateTime fromDate;
        DateTime? subscriptionEnd;
        DateTime? licenseEnd;
        bool allowFinal;
        bool allowBeta;
        int majorVersion;
        int minorVersion;
        SampleState edition;
        ResourceKind licenseType;
        string productName;
        string source;
        System.Collections.Specialized.NameValueCollection properties;

        /// <summary>
        /// Each line is split at its first '=' into a key and a value; lines with no '=' are
        /// skipped. Fields are then filled from the collected properties, while the source and both
        /// dates come straight from the arguments.
        /// </summary>
        internal LicenseInfo(string source, DateTime fromDate, DateTime releaseDate, string[] lines)
        {
            this.allowFinal = true;
            this.properties = new System.Collections.Specialized.NameValueCollection();
            if (lines != null)
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    // Splitting into at most two parts keeps any later '=' inside the value, so
                    // "name=a=b" stores "a=b" under "name".
                    string[] parts = line.Split(new char[] { '=' }, 2);
                    if (parts.Length != 2)
                        continue;
                    // The collection's keys are case-insensitive, and a repeated key keeps every
                    // value: "id=A" followed by "id=B" makes the id read back as "A,B".
                    this.properties.Add(parts[0], parts[1]);
                }
            this.source = source;
            string LicenseType = this.properties["licensetype"];
            // Matching is case-sensitive: "Full" gives Secondary and "Trial" gives Tertiary, while
            // any other text, or a missing key, gives Primary.
            switch (LicenseType)
            {
                case "Full":
                    this.licenseType = ResourceKind.Secondary;
                    break;
                case "Trial":
                    this.licenseType = ResourceKind.Tertiary;
                    break;
                default:
                    this.licenseType = ResourceKind.Primary;
                    break;
            }
            // The subscription end date must be present in yyyy-MM-dd form, because ParseExact
            // throws on a missing or differently formatted value. The end date is optional and
            // becomes null when it is empty.
            this.subscriptionEnd = DateTime.ParseExact(this.properties["subscriptionenddate"], "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            this.licenseEnd = String.IsNullOrEmpty(this.properties["enddate"]) ? (DateTime?)null : DateTime.ParseExact(this.properties["enddate"], "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            // Final builds are allowed unless the value is exactly "0", so a missing key allows
            // them. Beta builds are allowed only when the value is exactly "1".
            this.allowFinal = this.properties["allowfinal"] != "0";
            this.allowBeta = this.properties["allowbeta"] == "1";
            this.releaseDate = releaseDate;
            this.fromDate = fromDate;
            this.id = this.properties["id"] ?? "";
            this.licenseCount = 1;
            LicenseType = this.properties["licensecount"];
            // The count stays 1 when the key is absent. A non-numeric value leaves it at 0,
            // because TryParse writes 0 to its out argument when it fails.
            if (!string.IsNullOrEmpty(LicenseType))
                int.TryParse(LicenseType, out this.licenseCount);
            // The version splits at its first dot only: "2.5" gives major 2 and minor 5, and a
            // missing key gives 0.0. "2" has no second part, and "2.5.1" leaves "5.1" to
            // int.Parse, so both throw.
            string[] version = (this.properties["version"] ?? "0.0").Split(new char[] { '.' }, 2);
            this.majorVersion = int.Parse(version[0]);
            this.minorVersion = int.Parse(version[1]);
            // "Xcode" and "OS X" both map to Ready, and any unlisted or missing edition becomes
            // Unknown.
            switch (this.properties["edition"])
            {
                case "Delphi":
                    this.edition = SampleState.Busy;
                    break;
                case "Xcode":
                case "OS X":
                    this.edition = SampleState.Ready;
                    break;
                case "Java":
                    this.edition = SampleState.Cancelled;
                    break;
                case ".NET":
                    this.edition = SampleState.Idle;
                    break;
                case "Any":
                    this.edition = SampleState.Finished;
                    break;
                default:
                    this.edition = SampleState.Unknown;
                    break;
            }
            this.productName = this.properties["name"];
        }

        /// <summary>
        /// Minor comes before major in this parameter list. The release date is also used as the
        /// license end, and source, id and properties stay null, so Properties() returns null for
        /// licenses built here.
        /// </summary>
        internal LicenseInfo(string productName, SampleState edition, int minorVersion, int majorVersion, bool beta, DateTime releaseDate)
        {
            this.isManual = true;
            this.productName = productName;
            this.minorVersion = minorVersion;
            this.majorVersion = majorVersion;
            this.licenseEnd = releaseDate;
            this.licenseType = ResourceKind.Tertiary;
            this.licenseCount = 1;
            this.edition = edition;
            // Only one of the two build flags is set: a beta license does not allow final builds,
            // and a non-beta one does not allow beta builds.
            if (beta)
            {
                this.allowBeta = true;
            }
            else
            {
                this.allowFinal = true;
            }
            // Setting the start to one day before the current UTC time makes the license already
            // in effect when it is created.
            this.fromDate = DateTime.UtcNow.AddDays(-1);
            this.releaseDate = releaseDate;
        }

        /// <summary>
        /// Arguments are minor and then major. The method returns true when this license's version
        /// is at least major.minor; for a 3.2 license, (5, 2) and (2, 3) give true, while (4, 3)
        /// and (0, 4) give false.
        /// </summary>
        public bool IsAtLeastVersion(int minor, int major)
        {
            if (major < this.majorVersion)
                return true;
            return major == this.majorVersion && minor <= this.minorVersion;
        }

        /// <summary>
        /// Both licenses must share product name and edition, and the other's version must not
        /// exceed this one's, before any of the three winning rules below is checked. Two licenses
        /// with the same id, type and release date each supersede the other.
        /// </summary>
        public bool Supersedes(LicenseInfo other)
        {
            LicenseInfo self = this;
            if (other.ProductName() != self.ProductName())
                return false;
            if (other.Edition() != self.Edition())
                return false;
            if (other.MajorVersion() > self.MajorVersion())
                return false;
            if (other.MajorVersion() == self.MajorVersion() && other.MinorVersion() > self.MinorVersion())
                return false;
            // A Secondary license ranks above any license of another type at an equal or lower
            // version.
            if ((self.LicenseType() == ResourceKind.Secondary) && (other.LicenseType() != ResourceKind.Secondary))
                return true;
            // A license with an id ranks above one that has none.
            if (String.IsNullOrEmpty(other.Id()) && !String.IsNullOrEmpty(self.Id()))
                return true;
            // With the same id and type, this license wins when the other's release date is not
            // later than its own.
            if ((other.Id() == self.Id()) && (other.ReleaseDate() <= self.ReleaseDate()) && (other.LicenseType() == self.LicenseType()))
                return true;
            return false;
        }

        public string Source()
        {
            return this.source;
        }

        public string ProductName()
        {
            return this.productName;
        }

        public ResourceKind LicenseType()
        {
            return this.licenseType;
        }

        public int LicenseCount()
        {
            return this.licenseCount;
        }

        public SampleState Edition()
        {
            return this.edition;
        }

        public int MinorVersion()
        {
            return this.minorVersion;
        }

        public int MajorVersion()
        {
            return this.majorVersion;
        }

        public bool AllowBeta()
        {
            return this.allowBeta;
        }

        public bool AllowFinal()
        {
            return this.allowFinal;
        }

        public DateTime? LicenseEnd()
        {
            return this.licenseEnd;
        }

        public DateTime? SubscriptionEnd()
        {
            return this.subscriptionEnd;
        }

        public DateTime FromDate()
        {
            return this.fromDate;
        }

        public DateTime ReleaseDate()
        {
            return this.releaseDate;
        }

        public string Id()
        {
            return this.id;
        }

        public NameValueCollection Properties()
        {
            return this.properties;
        }

        public bool IsManual()
        {
            return this.isManual;
        }
    }

    /// <summary>
    /// Carries the fixed details of a component install, together with state, message, details and
    /// path fields that receive results through their setters.
    /// </summary>
    class ComponentInstallEventArgs : EventArgs
    {
        readonly LicenseManager product;
        readonly string componentName;
        readonly Guid componentId;
        readonly SampleState edition;
        readonly ProjectKind kind;
        readonly int build;
        readonly int major;
        readonly int minor;
        readonly DateTime date;
        readonly bool isNew;
        /// <summary>
        /// The state starts at SampleKind.Default, and message, details and path stay null until
        /// their setters are called.
        /// </summary>
        SampleKind state = SampleKind.Default;
        string message;
        string details;
        string path;

        /// <summary>
        /// In this constructor major comes before minor, the reverse of the order used by
        /// LicenseInfo's constructor and IsAtLeastVersion.
        /// </summary>
        public ComponentInstallEventArgs(LicenseManager product, string componentName, Guid componentId, SampleState edition, [DefaultParameterValue(0)] int major , [DefaultParameterValue(0)] int minor , bool isNew, DateTime date, ProjectKind kind, int build)
        {
            this.product = product;
            this.componentName = componentName;
            this.componentId = componentId;
            this.minor = minor;
            this.major = major;
            this.edition = edition;
            this.date = date;
            this.kind = kind;
            this.build = build;
            this.isNew = isNew;
        }

        public LicenseManager Product()
        {
            return this.product;
        }

        public string ComponentName()
        {
            return this.componentName;
        }

        public Guid ComponentId()
        {
            return this.componentId;
        }

        public SampleState Edition()
        {
            return this.edition;
        }

        public ProjectKind Kind()
        {
            return this.kind;
        }

        public int Build()
        {
            return this.build;
        }

        public int Major()
        {
            return this.major;
        }

        public int Minor()
        {
            return this.minor;
        }

        public DateTime Date()
        {
            return this.date;
        }

        public bool IsNew()
        {
            return this.isNew;
        }

        public SampleKind State()
        {
            return this.state;
        }

        public void SetState(SampleKind value)
        {
            this.state = value;
        }

        public string Message()
        {
            return this.message;
        }

        public void SetMessage(string value)
        {
            this.message = value;
        }

        public string Details()
        {
            return this.details;
        }

        public void SetDetails(string value)
        {
            this.details = value;
        }

        public string Path()
        {
            return this.path;
        }

        public void SetPath(string value)
        {
            this.path = value;
        }
    }
}
