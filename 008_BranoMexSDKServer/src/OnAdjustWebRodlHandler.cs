/*
 * Lets an ASP.NET handler replace the RODL stream for an HttpContext.
 */
using System.IO;
using System.Web;

namespace BranoMex.SDK.Server {
  public delegate void OnAdjustWebRodlHandler(object sender, HttpContext request, ref Stream rodlStream);
}
