using System.Web;
#if !COMPACTFRAMEWORK
using System.Security.Principal;
#endif

using BranoMex.SDK;
using BranoMex.SDK.Server;

using Data = BranoMex.DataAbstract.Data;
using Schema = BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
    public delegate void LoginEventHandler(BaseLoginService sender, LoginEventArgs e);
    public delegate void LogoutEventHandler(BaseLoginService sender, LogoutEventArgs e);
    public delegate void MultiDbLoginEventHandler(BaseLoginService sender, MultiDbLoginEventArgs e);
}
