/*
 * Lets a handler replace the RODL stream for an HttpListener request.
 */
using System.IO;
using System.Net;

namespace BranoMex.SDK.Server
{
  public delegate void OnHttpSysAdjustRodlHandler(object sender, HttpListenerContext context, ref Stream rodlStream);
}
