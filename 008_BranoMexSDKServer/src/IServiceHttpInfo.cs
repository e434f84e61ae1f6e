using System.IO;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A service that can serve raw HTTP content for a path.
  /// </summary>
  public interface IServiceHttpInfo : IROService
  {
    /// <summary>
    /// Returns additional raw content given by service. Supports all raw content services (rodl, rodljs) and will delegate other paths 
    /// to the service for serving custom content. e.g. roindex.htm.
    /// </summary>
    /// <param name="path">Identifies what is requested by client. Custom service could use it to identify what kind of content to return. 
    /// e.g. if some file requested or what part of the web site.</param>
    /// <param name="closeStream">Will be true if content provider must close stream, or false you need to close it when you 
    /// completed with it. It's recommended to close/dispose streams instantly after completed in order to use less resources if it's 
    /// not automatically done by underlying code, e.g. if you read content from a file. If you return original content the system will 
    /// take care of closing the content. </param>
    /// <param name="contentType">May be set to suggest client what kind of content it's sending. If not set it will be automatically 
    /// detected. </param>
    /// <returns>A raw byte stream with requested data (or null if not supported). If the underlying stream supports seek (.Position 
    /// property) it may be requested multiple times, and content must not be changed unless ReloadContent has been called. See 
    /// closeStream parameter.</returns>
    Stream GetContentStream(string path, out bool closeStream, out string contentType);
  }
}
