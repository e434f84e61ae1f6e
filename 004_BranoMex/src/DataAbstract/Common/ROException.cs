/*
 * Defines a base exception for the data layer and an XML-specific subclass. The constructors that
 * take args format the message with string.Format before handing it to Exception.
 */
using System;

namespace BranoMex.DataAbstract.Common
{
	/// <summary>
	/// Base exception.
	/// </summary>
	public class ROException : Exception
	{
		#region Construction
		protected ROException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context)
		{
		}
		public ROException(string message) : base(message) {}
		/// <summary>
		/// For example, message "Name {0} exists" with args ["A"] gives "Name A exists"; a
		/// placeholder index past the end of args makes string.Format throw FormatException.
		/// </summary>
		public ROException(string message, object[] args) : base(string.Format(message,args)) {}
		#endregion
	}
	internal class ROXmlException : ROException
	{
		#region Construction
		public ROXmlException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context)
		{
		}
		public ROXmlException(string message) : base(message) {}
		public ROXmlException(string message, object[] args) : base(message,args) {}
		#endregion
	}
}
