namespace BranoMex.DataAbstract;

using System;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using Properties;
using BranoMex.SDK;
using Server;

/// <summary>
/// Client component that encapsulates the <see cref="IDataAbstractLocalServiceAccess"/> interface.
/// </summary>
[ToolboxBitmap(typeof(RemoteCommand), "Glyphs.RemoteCommand.bmp")]
[LicenseProvider(typeof(ROLicenseProvider))]
public class LocalCommand : BaseCommand
{
    private string fServiceName = string.Empty;
    
    private License fLicense;
    
    /// <summary>
    /// Creates a new LocalCommand instance.
    /// </summary>
    public LocalCommand() => this.fLicense = LicenseManager.Validate(typeof(LocalCommand), this);
    
    /// <summary>
    /// Creates a new LocalCommand instance as a child of the specified container.
    /// </summary>
    public LocalCommand(IContainer container) : base(container) => this.fLicense = LicenseManager.Validate(typeof(LocalCommand), this);
    
    /// <summary>
    /// Creates a new LocalCommand instance with the specified service name.
    /// </summary>
    public LocalCommand(string serviceName) : this() => this.ServiceName = serviceName;
    
    /// <summary>
    /// Creates a new LocalCommand instance with the specified service instance.
    /// </summary>
    public LocalCommand(IDataAbstractLocalServiceAccess serviceInstance) : this() => this.ServiceInstance = serviceInstance;
    
    /// <summary>
    /// Lazily acquires a service from LDAHelper for the current SessionID and ServiceName, and
    /// marks it as owned so it is released later. At design time it returns null and acquires
    /// nothing.
    /// </summary>
    [Browsable(false)]
    public IDataAbstractLocalServiceAccess ServiceInstance
    {
        get
        {
            if (this.fServiceInstance == null)
            {
                if ((LicenseManager.UsageMode == LicenseUsageMode.Designtime) || this.DesignMode)
                    return null;
                this.fServiceInstance = LDAHelper.Acquire(this.SessionID, this.ServiceName);
                this.fServiceInstanceNeedsRelease = true;
            }
            return this.fServiceInstance;
        }
        set
        {
            // Only instances acquired here are released; instances assigned from outside are never
            // released by this component.
            if (this.fServiceInstanceNeedsRelease && (this.fServiceInstance != null))
                LDAHelper.Release(this.SessionID, this.ServiceName, this.fServiceInstance);
            this.fServiceInstance = value;
            this.fServiceInstanceNeedsRelease = false;
        }
    }
    private IDataAbstractLocalServiceAccess? fServiceInstance;
    private bool fServiceInstanceNeedsRelease;
    
    /// <summary>
    /// Goes through ServiceInstance, which acquires a service on first use, so SessionID and
    /// ServiceName must be set before executing.
    /// </summary>
    protected override int DoExecute(
        string commandName,
        BranoMex.DataAbstract.Server.DataParameter[] parameters)
    => this.ServiceInstance.ExecuteCommand(commandName, parameters);

    protected override int DoExecute(string commandName,
        BranoMex.DataAbstract.Server.DataParameter[] parameters,
        out BranoMex.DataAbstract.Server.DataParameter[] outParameters)
    => this.ServiceInstance.ExecuteCommandEx(commandName, parameters, out outParameters);

    [Category("Communication")]
    public string ServiceName
    {
        get => this.fServiceName;
        set
        {
            // Releases any owned instance before the name changes, since Release is keyed by the
            // current name. The next access then acquires a service under the new name.
            this.ServiceInstance = null!;
            this.fServiceName = value;
        }
    }

    /// <summary>
    /// The ID of the Session this instance currently connects to.
    /// </summary>
    [Browsable(false)]
    public Guid SessionID { get; set; }
}
