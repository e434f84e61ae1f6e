#if !COMPACTFRAMEWORK
using System.Web;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Data;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Server.Exceptions;
#endif
#if !WINFX
using BranoMex.SDK.Server;
#endif

namespace BranoMex.DataAbstract.Server
{
    public delegate void RestOnGetSchemaDataTableHandler(object sender, RestOnGetSchemaDataTableArgs e);

    public delegate void RestOnUnknownRequestHandler(object sender, RestOnUnknownRequestArgs e);

    public delegate void RestOnProcessTargetUrlHandler(object sender, RestOnProcessTargetUrlArgs e);

    public delegate void RestOnLoginNeededHandler(object sender, RestOnLoginNeededArgs e);
}
