using Xunit;

namespace BranoMex.Tests.Channels
{
  /// <summary>
  /// Tests that run a NetworkServer in this process: the server's managers are the process's
  /// (Engine), so these tests run one after another.
  /// </summary>
  [CollectionDefinition("Network server")]
  public class NetworkServerCollection
  {
  }
}
