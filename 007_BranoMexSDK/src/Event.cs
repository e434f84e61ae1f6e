/*
 * Defines the event-argument classes that pass data from where the SDK raises an event to its
 * handlers: an exception, the details of a message being initialized, an LDAP client, a login
 * request and a processed message envelope. Most values are set once by a constructor and can only
 * be read. A few properties also have setters, so a handler can change them after the event is
 * raised: the exception on InitMessageEventArgs, LoginSuccessful, and the envelope, stream and
 * action on MessageEnvelopeProcessedEventArgs.
 */
namespace BranoMex.SDK
{
    using System;

    /// <summary>Event arguments for the Exeption event.</summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor and exposed without a setter, so handlers can read it but
        /// not replace it.
        /// </summary>
        private readonly System.Exception fException;

        public ExceptionEventArgs(System.Exception exception)
        {
            fException = exception;
        }

        /// <summary>The exception that occured.</summary>
        public System.Exception Exception
        {
            get { return fException; }
        }
    }

    /// <summary>Event arguments for the InitError event.</summary>
    public class InitMessageEventArgs : EventArgs
    {
        private readonly IChannel fChannel;
        private readonly string fInterfaceName;
        private readonly string fMessageName;
        /// <summary>
        /// Unlike the other three fields this one is not readonly, because the Exception property
        /// has a setter; a handler can swap in a different exception or set it to null.
        /// </summary>
        private System.Exception fException;

        public InitMessageEventArgs(IChannel channel, string interfaceName, string messageName, Exception ex)
        {
            fChannel = channel;
            fInterfaceName = interfaceName;
            fMessageName = messageName;
            fException = ex;
        }

        /// <summary>The channel being used</summary>
        public IChannel Channel
        {
            get { return fChannel; }
        }

        /// <summary>The interface being used (e.g. "Service")</summary>
        public string InterfaceName
        {
            get { return fInterfaceName; }
        }

        /// <summary>The message name, (e.g. "Hello")</summary>
        public string MessageName
        {
            get { return fMessageName; }
        }

        /// <summary>The exception to be thrown to the client, if any</summary>
        public Exception Exception
        {
            get { return fException; }
            set { fException = value; }
        }
    }

    /// <summary>Event arguments for the LdapEventArgs.</summary>
    public class LdapEventArgs : EventArgs
    {
        private readonly Ldap.LdapClient fClient;

        public LdapEventArgs(Ldap.LdapClient client)
        {
            fClient = client;
        }

        /// <summary>The LdapClient instance.</summary>
        public Ldap.LdapClient Client
        {
            get { return fClient; }
        }
    }


    /// <summary>Event arguments for the LoginNeeded event.</summary>
    public class LoginNeededEventArgs : RequestExceptionEventArgs
    {
        private bool fLoginSuccessful;

        /// <summary>
        /// The exception is stored by the RequestExceptionEventArgs base constructor; this class
        /// adds only the login flag.
        /// </summary>
        public LoginNeededEventArgs(Exception exception)
            : base(exception)
        {
            // Starts as false, so if no handler sets it, the flag still reports that no login
            // succeeded.
            fLoginSuccessful = false;
        }

        /// <summary>Set to true after successful login.</summary>
        public bool LoginSuccessful
        {
            get { return fLoginSuccessful; }
            set { fLoginSuccessful = value; }
        }
    }

    /// <summary>Event arguments for the MessageEnvelopeProcessedEventArgs.</summary>
    public class MessageEnvelopeProcessedEventArgs : EventArgs
    {
        /// <summary>
        /// None of these fields is readonly and each has a public setter, so a handler can replace
        /// the envelope, the stream or the action it was given.
        /// </summary>
        private MessageEnvelope fEnvelope;
        private System.IO.Stream fStream;
        private MessageEnvelopeAction fAction;

        public MessageEnvelopeProcessedEventArgs(MessageEnvelope envelope, System.IO.Stream stream, MessageEnvelopeAction action)
        {
            fEnvelope = envelope;
            fStream = stream;
            fAction = action;
        }

        public MessageEnvelope Envelope
        {
            get { return fEnvelope; }
            set { fEnvelope = value; }
        }

        public System.IO.Stream Stream
        {
            get { return fStream; }
            set { fStream = value; }
        }

        public MessageEnvelopeAction Action
        {
            get { return fAction; }
            set { fAction = value; }
        }
    }
}
