/*
 * Message settings used when the configuration lists none: binary messages, no AES password, and a
 * size limit of 5242880, which is 5 × 1024 × 1024.
 */
namespace BranoMex.SDK.Server
{
    internal sealed class DefaultMessageConfiguration : IServerMessageConfiguration
    {
        public ServerMessageType MessageType { get; set; } = ServerMessageType.Bin;
        public string AesPassword { get; set; } = string.Empty;
        public int MaxMessageSize { get; set; } = 5242880;
        public bool JsonWrapResult { get; set; } = false;
        public SoapMode SoapMode { get; set; } = SoapMode.DocumentLiteral;
    }
}
