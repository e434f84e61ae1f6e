/*
 * Defines class-level attributes that only store values for reflection to read: a bare server
 * marker, a repeatable server protocol name, and a single client channel type.
 */
namespace BranoMex.SDK
{
    using System;
    
    #region Server Attributes
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute() : base()
        {
        }
    }

    /// <summary>
    /// AllowMultiple lets one class list several protocols, one attribute each; Inherited = false
    /// keeps derived classes from reporting them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ProtocolAttribute : Attribute
    {
        public ProtocolAttribute(String protocol) : base()
        {
            Protocol = protocol;
        }

        public String Protocol { get; set; }
    }
    #endregion

    #region Client Attributes
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DefaultClientChannelAttribute : Attribute
    {
        public DefaultClientChannelAttribute(Type channelType)  : base()
        {
            // Stored as given, without checking for null.
            ChannelType = channelType;
        }

        public Type ChannelType { get; set; }
    }
    #endregion
}
