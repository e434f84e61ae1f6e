using BranoMex.DataAbstract.Schema;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Diagnostics;


namespace BranoMex.DataAbstract.Server
{
}
