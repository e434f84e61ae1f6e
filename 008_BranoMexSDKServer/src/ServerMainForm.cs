/*
 * Desktop window for an INetworkServer. It overrides ServerBaseForm's start, stop and active check
 * to call the server, and adds a clickable logo picture box. The constructor stores the server
 * before anything else and starts it immediately once the form is set up. The logo comes from the
 * first source that yields a stream: an embedded ServerLogo.png in the entry assembly, then a
 * default image in the BranoMex.DataAbstract assembly, then one in BranoMex.SDK. The form is then
 * resized by the difference between that image and the designer-sized picture box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using BranoMex.SDK.Forms;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  public class ServerMainForm : ServerBaseForm
  {
    private const String CUSTOM_LOGO_NAME = @"ServerLogo.png";
    private const String DA_ASSEMBLY_NAME = @"BranoMex.DataAbstract";
    private const String DA_LOGO_NAME = @"BranoMex.DataAbstract.Resources.PoweredByDAServer.png";
    private const String SDK_ASSEMBLY_NAME = @"BranoMex.SDK";
    private const String SDK_LOGO_NAME = @"BranoMex.SDK.Resources.PoweredByROServer.png";


    #region Designer features

    public ServerMainForm(string serverName, INetworkServer server) : base()
    {
      if (server == null)
        throw new ArgumentNullException("server");

      // fServer must be set before DoStartServer runs, because that calls the overridden
      // StartServer and IsServerActive.
      fServer = server;

      InitializeComponent();
      ServerName = serverName;
      SetFormIcons();
      SetServerLogo();

      DoStartServer();
    }

    private void SetFormIcons()
    {
      Assembly entryAssembly = Assembly.GetEntryAssembly();
    	if (entryAssembly == null)
    		return;

    	try
    	{
    		StringBuilder buffer = new StringBuilder(entryAssembly.Location);
    		UInt16 iconIndex;
    		// Gets the icon tied to the executable's path through a native call. Any exception is
    		// swallowed, leaving the form and tray icons as they were.
    		IntPtr iconHandle = ApplicationServerNativeMethods.ExtractAssociatedIcon(Handle, buffer, out iconIndex);
    		Icon icon = Icon.FromHandle(iconHandle);
    		Icon = icon;
    		TrayIcon = icon;
    	}
    	catch (System.Exception)
    	{ }
    }

    private void SetServerLogo()
    {
      // Image.FromStream throws on a null stream, so at least one of the three logo sources must
      // be present.
      Image serverLogo = Image.FromStream(LoadServerLogo());

      // Example: a 300x60 logo replacing the 212x48 designer box adds 12 to the height and 88 to
      // the width.
      this.Height = this.Height + serverLogo.Height - ServerLogoImage.Height;
      this.Width = this.Width + serverLogo.Width - ServerLogoImage.Width;

      ServerLogoImage.Image = serverLogo;
    }

    private static Stream LoadServerLogo()
    {
      // The null-coalescing chain tries sources in order and stops at the first non-null stream.
      return TryLoadCustomServerLogo()
          ?? TryLoadDefaultServerLogo(DA_ASSEMBLY_NAME, DA_LOGO_NAME)
          ?? TryLoadDefaultServerLogo(SDK_ASSEMBLY_NAME, SDK_LOGO_NAME);
    }

    private static Stream TryLoadCustomServerLogo()
    {
      Assembly entryAssembly;
      try
      {
        entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
        if (entryAssembly == null)
          return null;

        String[] resourceNames = entryAssembly.GetManifestResourceNames();
        if (resourceNames != null)
        {
          for (int i = 0; i < resourceNames.Length; i++)
          {
            String resourceName = resourceNames[i];
            // Any resource name ending in ServerLogo.png matches, ignoring case and whatever
            // namespace prefix precedes it, and the first one found is returned.
            if (!resourceName.EndsWith(CUSTOM_LOGO_NAME, StringComparison.OrdinalIgnoreCase))
              continue;
            return entryAssembly.GetManifestResourceStream(resourceName);
          }
        }
      }
      catch (NotSupportedException)
      { }

      return null;
    }

    private static Stream TryLoadDefaultServerLogo(String assemblyName, String resourceName)
    {
      foreach (Assembly assembly in ReflectionHelpers.GetUserAssemblies(false))
      {
        // Only the first loaded assembly with this simple name is checked. If it lacks the
        // resource, the null stream is returned without trying others.
        if (assembly.GetName().Name != assemblyName)
          continue;
        return assembly.GetManifestResourceStream(resourceName);
      }

      return null;
    }

    private void ServerLogoImage_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Process.Start("http://www.vendor.example");
    }
    #endregion

    #region Methods

    protected override void StartServer()
    {
      fServer.Start();
    }

    protected override void StopServer()
    {
      fServer.Stop();
    }

    protected override bool IsServerActive
    {
      get
      {
        return fServer.IsActive;
      }
    }

    /// <summary>
    /// Disposes only this form's own components; the base then disposes its own and stops the
    /// server.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    #endregion

    #region Controls

    private void InitializeComponent()
    {
      this.ServerLogoImage = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.ServerLogoImage)).BeginInit();
      this.SuspendLayout();
      // 
      // ServerLogoImage
      // 
      this.ServerLogoImage.Cursor = System.Windows.Forms.Cursors.Hand;
      this.ServerLogoImage.Location = new System.Drawing.Point(13, 13);
      this.ServerLogoImage.Name = "ServerLogoImage";
      this.ServerLogoImage.Size = new System.Drawing.Size(212, 48);
      this.ServerLogoImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.ServerLogoImage.TabIndex = 0;
      this.ServerLogoImage.TabStop = false;
      this.ServerLogoImage.Click += new System.EventHandler(this.ServerLogoImage_Click);
      // 
      // ServerMainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(238, 74);
      this.Controls.Add(this.ServerLogoImage);
      this.Name = "ServerMainForm";
      this.Text = "ServerMainForm";
      ((System.ComponentModel.ISupportInitialize)(this.ServerLogoImage)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private System.ComponentModel.IContainer components = null;
    private readonly INetworkServer fServer;
    private PictureBox ServerLogoImage;
  }
}
