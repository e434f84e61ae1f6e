/*
 * Lets a handler replace the RODL stream for an async HTTP request through the ref parameter.
 */
using System.IO;
using BranoMex.SDK.Http;

namespace BranoMex.SDK.Server
{
  public delegate void OnAdjustAsyncHttpRodlHandler(SuperHttpServerChannel server, HttpHeaders headers, ref Stream rodl);
}
