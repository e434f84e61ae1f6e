using System.Collections.Generic;
using System.IO;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Provides RODL information for assisting servers to provide their RODL data.
  /// </summary>
  public interface IRodlProvider
  {
    /// <summary>
    /// Returns a collection of RODL file streams for merging into the common RODL information of a server.
    /// </summary>
    /// <returns>A collection of RODL file streams.</returns>
    ICollection<Stream> GetRodls();
  }
}
