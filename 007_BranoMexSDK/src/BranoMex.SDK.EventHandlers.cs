/*
 * Declares the handler signatures for SDK events covering message setup and teardown, message
 * parameters, stream operations and web requests and responses, each taking a sender and an
 * event-args object.
 */
namespace BranoMex.SDK {
    using System;
    
    
    /// <summary>
    /// This handler takes plain System.EventArgs, so it carries no extra data.
    /// </summary>
    public delegate void FinalizeMessageEventHandler(object sender, System.EventArgs e);
    
    public delegate void InitializeMessageEventHandler(object sender, InitMessageEventArgs e);
    
    public delegate void MessageParamEventHander(object sender, MessageParamEventArgs e);
    
    public delegate void StreamOperationEventHandler(object sender, StreamOperationEventArgs e);

    public delegate void WebHaveRequestEventHandler(object sender, WebHaveRequestEventArgs e);

    public delegate void WebHaveResponseEventHandler(object sender, WebHaveResponseEventArgs e);

}
