/*
 * Lets a handler replace the RODL stream returned for an HTTP server request.
 */
using System.IO;

namespace BranoMex.SDK.Server {
  public delegate void OnAdjustRodlHandler(object sender, HttpServerRequest request, ref Stream rodlStream);
}
