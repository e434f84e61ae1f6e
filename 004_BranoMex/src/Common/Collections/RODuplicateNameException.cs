/*
 * Internal exception for duplicate names. All of its constructors forward to ROException, and the
 * args overload formats the message there.
 */
namespace BranoMex.Common.Collections
{
  using System.Runtime.Serialization;

  using BranoMex.Common;

  class RODuplicateNameException : ROException
  {
    #region Construction / Destruction

    public RODuplicateNameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    public RODuplicateNameException(string message) : base(message) { }
    public RODuplicateNameException(string message, object[] args) : base(message, args) { }

    #endregion
  }
}
