using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Windows.Forms;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The application server's start: reads the command line, then shows help, installs or
  /// uninstalls the service, or sets up the NetworkServer from the ServerConfiguration section
  /// (or its defaults) and runs it as a console program, a window (ServerMainForm) or a service
  /// (ApplicationService). The exe's Main only calls Run.
  /// </summary>
  public class ApplicationServer
  {
    private readonly AppInfo fAppInfo = new AppInfo();

    public ApplicationServer() : this(null, null)
    {
    }

    public ApplicationServer(string applicationName) : this(applicationName, null)
    {
    }

    public ApplicationServer(string applicationName, string rodlNamespace)
    {
      // With no arguments, the application, server and service names all take the assembly name,
      // and RodlNamespace follows ApplicationName.
      ApplicationName = applicationName ?? fAppInfo.AssemblyName;
      RodlNamespace = rodlNamespace ?? ApplicationName;
      ServerName = ApplicationName;
      ServiceName = ApplicationName;
      ServiceDisplayName = ApplicationName;
      ServiceDescription = fAppInfo.AssemblyDescription;
      ServiceAccount = ServiceAccount.LocalSystem;
      ServiceStartMode = ServiceStartMode.Automatic;
      NetworkServer = new NetworkServer();
      ArgumentParser = new ArgumentParser();
    }

    #region Properties

    public string ApplicationName { get; set; }
    public string RodlNamespace { get; set; }
    public string ServerName { get; set; }
    public string ServiceName { get; set; }
    public string ServiceDisplayName { get; set; }
    public string ServiceDescription { get; set; }
    public ServiceAccount ServiceAccount { get; set; }
    public ServiceStartMode ServiceStartMode { get; set; }
    public bool DelayedStart { get; set; }
    public INetworkServer NetworkServer { get; set; }
    public IArgumentParser ArgumentParser { get; set; }

    #endregion

    #region Events

    public event EventHandler<ApplicationServerExceptionEventArgs> UnhandledException;
    public event EventHandler<CertificateGeneratingEventArgs> CertificateGenerating;

    #endregion

    private static bool IsWindows
    {
      get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
    }

    /// <summary>
    /// Under Mono the process runs as a service when started by mono-service; on Windows when it
    /// is not interactive (started by the service control manager).
    /// </summary>
    private static bool IsStartedAsService
    {
      get
      {
        if (IsWindows)
          return !Environment.UserInteractive;
        var args = Environment.GetCommandLineArgs();
        return args.Length > 0 && args[0].EndsWith("mono-service.exe", StringComparison.OrdinalIgnoreCase);
      }
    }

    private ApplicationRunMode fRunMode;

    public int Run(string[] args)
    {
      // This is set before the try so that, when Parse throws, the finally block and
      // HandleException still see console mode. The console is then freed and the error goes to
      // the error output.
      fRunMode = ApplicationRunMode.ConsoleApplication;
      try
      {
        ArgumentParser.Parse(args);
        fRunMode = GetRunMode(ArgumentParser.RunAction);
        // A service runs without a console, so it neither attaches nor allocates one.
        if (IsWindows && fRunMode != ApplicationRunMode.Service)
        {
          // The exe is a windows program: console output goes to the console it was started from,
          // or to a new one in CLI mode.
          if (!ApplicationServerNativeMethods.AttachConsole(ApplicationServerNativeMethods.ATTACH_PARENT_PROCESS) && fRunMode == ApplicationRunMode.ConsoleApplication)
            ApplicationServerNativeMethods.AllocConsole();
        }

        switch (ArgumentParser.RunAction)
        {
          case ApplicationRunAction.ShowHelp:
            ShowHelp();
            return 0;
          case ApplicationRunAction.InstallService:
            return InstallService();
          case ApplicationRunAction.UninstallService:
            return UninstallService();
          default:
            Execute();
            return 0;
        }
      }
      catch (Exception ex)
      {
        // The exit code is 0 when an UnhandledException handler marks the error handled, and 1
        // otherwise.
        return HandleException(ex) ? 0 : 1;
      }
      finally
      {
        // This uses the same condition as the attach step, so the console is freed exactly when
        // one may have been attached or allocated.
        if (IsWindows && fRunMode != ApplicationRunMode.Service)
          ApplicationServerNativeMethods.FreeConsole();
      }
    }

    private static ApplicationRunMode GetRunMode(ApplicationRunAction action)
    {
      // The service check comes first, so /cli and the display test have no effect under the
      // service control manager or mono-service.
      if (IsStartedAsService)
        return ApplicationRunMode.Service;
      // Without a display (no X server under Mono) there is no window to show.
      if (action == ApplicationRunAction.ExecuteWithCLI || (!IsWindows && String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))))
        return ApplicationRunMode.ConsoleApplication;
      return ApplicationRunMode.WindowsApplication;
    }

    protected virtual void ShowHelp()
    {
      Console.WriteLine(fAppInfo.AssemblyName);
      if (!String.IsNullOrEmpty(fAppInfo.AssemblyDescription))
        Console.WriteLine(fAppInfo.AssemblyDescription);
      Console.WriteLine();
      Console.WriteLine("Usage: {0} [/cli] [/install | /uninstall] [/quiet] [/debug] [/help]", fAppInfo.AssemblyName);
      Console.WriteLine("  (no switch)  run as a window, or as a console program when there is no display");
      Console.WriteLine("  /cli         run as a console program; Enter stops the server");
      Console.WriteLine("  /install     install the program as the service '{0}' (Windows)", ServiceName);
      Console.WriteLine("  /uninstall   uninstall the service '{0}' (Windows)", ServiceName);
      Console.WriteLine("  /quiet       show no message boxes");
      Console.WriteLine("  /debug       report errors with their stack trace");
      Console.WriteLine("  /help, /?    show this help");
      Console.WriteLine("Under Mono the service runs through mono-service.");
    }

    private int InstallService()
    {
      if (!IsWindows)
        return ReportServiceControl("Installing a service needs Windows; under Mono start the program with mono-service.", 1);
      ManagedServiceInstaller.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceAccount, ServiceStartMode, DelayedStart);
      return ReportServiceControl(String.Format("Service '{0}' installed.", ServiceName), 0);
    }

    private int UninstallService()
    {
      if (!IsWindows)
        return ReportServiceControl("Uninstalling a service needs Windows.", 1);
      ManagedServiceInstaller.Uninstall(ServiceName);
      return ReportServiceControl(String.Format("Service '{0}' uninstalled.", ServiceName), 0);
    }

    private int ReportServiceControl(string text, int exitCode)
    {
      Console.WriteLine(text);
      // The text always goes to the console; the message box is shown in addition, and only on
      // Windows outside quiet mode.
      if (IsWindows && !ArgumentParser.IsQuietModeEnabled)
        MessageBox.Show(text, ServerName);
      return exitCode;
    }

    private void Execute()
    {
      // The configuration is loaded before the section is read. With no ServerConfiguration
      // section, Instance is null and defaults are used for both the server and SSL settings.
      new ConfigurationLoader(ApplicationName, RodlNamespace).Load();

      var section = ServerConfigurationSection.Instance;
      INetworkServerConfiguration configuration = section != null
        ? new ConfigurationParser().Parse(section)
        : new DefaultNetworkServerConfiguration();
      NetworkServer.SetupServer(configuration);

      ISslOptionsConfiguration sslOptions = section != null ? (ISslOptionsConfiguration)section.SslOptions : new DefaultSslOptionsConfiguration();
      // Only the GenerateCertificate option sets this off. A certificate that SetupServer already
      // loaded, or one named by file, subject or thumbprint, always wins. So this must run after
      // SetupServer.
      if (sslOptions.GenerateCertificate && NetworkServer.Certificate == null && String.IsNullOrEmpty(sslOptions.CertificateFileName)
          && String.IsNullOrEmpty(sslOptions.CertificateSubject) && String.IsNullOrEmpty(sslOptions.CertificateThumbprint))
        GenerateCertificate();

      // The managers exist now (SetupServer made them), so the container gets the real instances.
      var container = Engine.ObjectActivator as IDependencyContainer;
      if (container != null)
        container.RegisterServices().RegisterSDK(NetworkServer);

      switch (fRunMode)
      {
        case ApplicationRunMode.Service:
          ServiceBase.Run(new ApplicationService(ServiceName, NetworkServer));
          break;
        case ApplicationRunMode.WindowsApplication:
          Application.EnableVisualStyles();
          // Exceptions on the UI thread are reported here. The handled result is ignored and the
          // form keeps running.
          Application.ThreadException += (sender, e) => HandleException(e.Exception);
          Application.Run(new ServerMainForm(ServerName, NetworkServer));
          break;
        default:
          RunConsole();
          break;
      }
    }

    private void RunConsole()
    {
      // Start is outside the try, so if it throws, Stop is not called and the exception reaches
      // Run's catch.
      NetworkServer.Start();
      try
      {
        Console.WriteLine("{0} is running on port {1}. Press Enter to stop.", ServerName, NetworkServer.Port);
        // ReadLine also returns at end of input, so redirected input that is empty or closed stops
        // the server at once.
        Console.ReadLine();
      }
      finally
      {
        NetworkServer.Stop();
      }
      Console.WriteLine("{0} stopped.", ServerName);
    }

    private void GenerateCertificate()
    {
      // Subject and issuer default to the assembly name and the hash to SHA256. Handlers may
      // change them before the builder is chosen.
      var args = new CertificateGeneratingEventArgs(fAppInfo.AssemblyName, fAppInfo.AssemblyName, "SHA256");
      var handler = CertificateGenerating;
      if (handler != null)
        handler(this, args);

      // This random 32-hex-digit password only protects the PFX bytes between export and loading
      // here, and it is not kept.
      var password = Guid.NewGuid().ToString("N");
      // The builder is chosen by the presence of CertificateRequest in System.Core. Where it is
      // found, the platform builder is used; otherwise BouncyCastle is.
      ICertificateBuilder builder = Type.GetType("System.Security.Cryptography.X509Certificates.CertificateRequest, System.Core") != null
        ? (ICertificateBuilder)new NetCoreCertificateBuilder(args.HashAlgorithm)
        : new BouncyCastleCertificateBuilder(args.HashAlgorithm);
      var certificate = builder.Export(args.Subject, args.Issuer, password, true);
      // Exportable keeps the private key exportable from the loaded certificate.
      NetworkServer.SetupConnectionSecurity(new X509Certificate2(certificate, password, X509KeyStorageFlags.Exportable));
    }

    /// <summary>
    /// Raises UnhandledException; unless a handler marks it handled, reports the error (a message
    /// box in window mode unless quiet, else the error output). Returns whether it was handled.
    /// </summary>
    private bool HandleException(Exception exception)
    {
      var args = new ApplicationServerExceptionEventArgs(exception);
      var handler = UnhandledException;
      if (handler != null)
        handler(this, args);
      if (args.IsHandled)
        return true;

      // Debug mode reports the full exception text with its stack trace, while otherwise only the
      // message is shown.
      var text = ArgumentParser.IsDebugEnabled ? exception.ToString() : exception.Message;
      if (fRunMode == ApplicationRunMode.WindowsApplication && !ArgumentParser.IsQuietModeEnabled)
        MessageBox.Show(text, ServerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
      else
        Console.Error.WriteLine(text);
      return false;
    }
  }
}
