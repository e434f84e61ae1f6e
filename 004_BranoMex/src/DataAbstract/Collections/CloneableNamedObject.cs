/*
 * Defines an exception for duplicate names, built on the project's base exception, and a
 * NamedObject subclass that can be copied through ICloneable. Clone builds a new
 * CloneableNamedObject and passes itself to CloneFrom, which copies the name across.
 */
using System;

namespace BranoMex.DataAbstract.Collections
{
	/// <summary>
	/// Exception.
	/// </summary>
	internal class RODuplicateNameException : Common.ROException
	{
		#region Construction
		public RODuplicateNameException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context)
		{
		}
		public RODuplicateNameException(string message) : base(message)
		{
		}
		/// <summary>
		/// The message is a format string and args fill its placeholders, as the base constructor
		/// formats them.
		/// </summary>
		public RODuplicateNameException(string message, object[] args) : base(message, args)
		{
		}
		#endregion

	}
	/// <summary>
	/// Cloneable NamedObject.
	/// </summary>
	public class CloneableNamedObject : NamedObject, ICloneable
    {
        protected virtual void CloneFrom(object source)
        {
            // The cast throws InvalidCastException when source is not a CloneableNamedObject.
            Name = ((CloneableNamedObject)source).Name;
        }
        public virtual object Clone()
        {
            var result = new CloneableNamedObject();
            // Only the name is copied, and the result's own type is always CloneableNamedObject.
            result.CloneFrom(this);
            return result;
        }
        #region Construction
        public CloneableNamedObject()
		{
		}
		public CloneableNamedObject(string name, INameChangeNotification notification = null) : base(name,notification)
		{
		}
        #endregion
    }
}
