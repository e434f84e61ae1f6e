using System;
using System.Runtime.InteropServices;

using BranoMex.SDK;
    
#if SILVERLIGHT // the framework has these; Silverlight lacked them
namespace System.Reflection {
    /// <summary>
    /// AllowMultiple lets several of these attributes sit on one target, each with its own Exclude
    /// and ApplyToMembers settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public class ObfuscationAttribute : Attribute {

        private bool fExclude;
        private bool fApplyToMembers;

        /// <summary>
        /// Defaults are Exclude false and ApplyToMembers true.
        /// </summary>
        public ObfuscationAttribute() : base() {
            Exclude = false;
            ApplyToMembers = true;
        }
        public bool Exclude {
            get {
                return fExclude;
            }
            set {
                fExclude = value;
            }
        }
        public bool ApplyToMembers {
            get {
                return fApplyToMembers;
            }
            set {
                fApplyToMembers = value;
            }
        }

    } }

#endif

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

      public System.Xml.Linq.XNode FaultNode
      {
        get { return fFaultNode; }
      }

      public string FaultCode
      {
        get { return fFaultCode; }
      }

      public string FaultActor
      {
        get { return fFaultActor; }
      }

      public string FaultString
      {
        get { return fFaultString; }
      }

      public string FaultDetail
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

#if SILVERLIGHT // the framework has these; Silverlight lacked them
namespace System.Security.Cryptography {

    [ComVisible(true)]
    public abstract class MD5 : HashAlgorithm {
        /// <summary>
        /// HashSizeValue is in bits, so 128 gives a 16-byte digest from every subclass.
        /// </summary>
        protected MD5() {
            HashSizeValue = 128;
        }

        // public methods

        public static new MD5 Create() {
            // The name passed here is resolved as a type name, so it resolves to this abstract MD5
            // class itself when no other type of that name is found first.
            return MD5.Create("System.Security.Cryptography.MD5");
        }

        public static new MD5 Create(String algName) {
            // Type.GetType returns null for a name it cannot resolve, and Activator.CreateInstance
            // then throws rather than returning null.
            Type t = Type.GetType(algName);

            return (MD5)Activator.CreateInstance(t, null);
        }
    }
}
#endif
