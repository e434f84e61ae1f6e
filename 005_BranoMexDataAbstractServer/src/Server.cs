using System.Security.Cryptography;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract.Session;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Runtime;

namespace BranoMex.DataAbstract.Server
{
}
