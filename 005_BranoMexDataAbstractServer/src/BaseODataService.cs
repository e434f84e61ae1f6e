#if !COMPACTFRAMEWORK
using System.Web;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Data;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Server.Exceptions;


namespace BranoMex.DataAbstract.Server
{
    public delegate void ODataOnGetServiceSchemaHandler(object sender, ODataOnGetServiceSchemaArgs e);
}
#endif
