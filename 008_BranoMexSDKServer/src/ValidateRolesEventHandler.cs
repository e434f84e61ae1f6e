/*
 * Delegate signature for handlers of role validation events.
 */
namespace BranoMex.SDK.Server
{
    public delegate void ValidateRolesEventHandler(object sender, ValidateRolesEventArgs e);
}
