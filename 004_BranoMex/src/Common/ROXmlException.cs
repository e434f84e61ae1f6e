/*
 * Internal XML exception whose constructors forward to ROException.
 */
namespace BranoMex.Common
{
  using System.Runtime.Serialization;


  internal class ROXmlException : ROException
  {
    #region Construction / Destruction

    public ROXmlException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    public ROXmlException(string message) : base(message) { }
    public ROXmlException(string message, object[] args) : base(message, args) { }

    #endregion
  }
}
