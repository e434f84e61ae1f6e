namespace BranoMex.SDK.Server
{
    /// <summary>
    /// Used when the section lists no message formats. It gives binary messages with no AES
    /// password, no result wrapping and DocumentLiteral SOAP mode.
    /// </summary>
    internal sealed class DefaultMessageConfiguration : IServerMessageConfiguration
    {
        public ServerMessageType MessageType
        {
            get { return ServerMessageType.Bin; }
        }
        public string AesPassword
        {
            get { return string.Empty; }
        }
        public int MaxMessageSize
        {
            // 5242880 = 5 × 1024 × 1024, which is also the maxMessageSize default of
            // ServerMessageElement.
            get { return 5242880; }
        }
        public bool WrapResult
        {
            get { return false; }
        }
        public SoapMode SoapMode
        {
            get { return SoapMode.DocumentLiteral; }
        }
    }
}
