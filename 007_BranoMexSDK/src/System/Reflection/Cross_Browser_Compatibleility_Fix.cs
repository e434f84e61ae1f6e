using System;
using System.Runtime.InteropServices;

using BranoMex.SDK;
    
namespace BranoMex.SDK {
    public class InvalidClientIdHandlerArgs : EventArgs {
        private bool fReconnect;
        /// <summary>
        /// Reconnect starts false, so a handler must set it to true to ask for a reconnect.
        /// </summary>
        public InvalidClientIdHandlerArgs()
            : base() {
            fReconnect = false;
        }
        public bool Reconnect {
            get {
                return fReconnect;
            }
            set {
                fReconnect = value;
            }
        }
    }

    public class SuperHttpDisconnectedHandlerArgs : EventArgs {
        private readonly Exception fException;
        /// <summary>
        /// The exception may be null; it is stored as given.
        /// </summary>
        public SuperHttpDisconnectedHandlerArgs(Exception e)
            : base() {
            fException = e; ;
        }
        public Exception Exception {
            get { return fException; }
        }

    }

    public class SoapFaultArgs : EventArgs
    {
      private readonly System.Xml.Linq.XNode fFaultNode;
      private readonly string fFaultCode;
      private readonly string fFaultActor;
      private readonly string fFaultString;
      private readonly string fFaultDetail;

      /// <summary>
      /// All five values are stored as given, with no null checks.
      /// </summary>
      public SoapFaultArgs(System.Xml.Linq.XNode node, string code, string actor, string message, string detail)
        : base()
      {
        fFaultNode = node;
        fFaultCode = code;
        fFaultActor = actor;
        fFaultString = message;
        fFaultDetail = detail;
      }

      private System.Xml.Linq.XNode FaultNode
      {
        get { return fFaultNode; }
      }

      private string FaultCode
      {
        get { return fFaultCode; }
      }

      private string FaultActor
      {
        get { return fFaultActor; }
      }

      private string FaultString
      {
        get { return fFaultString; }
      }

      private string FaultDetail
      {
        get { return fFaultDetail; }
      }
    }
}

namespace BranoMex.SDK.Exceptions {
  public class SuperChannelTooLargeException : SuperChannelException
  {
    public SuperChannelTooLargeException(string message) : base (message)
    {
      // nothing more to do
    }
  }
}
