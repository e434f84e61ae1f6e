/*
 * Reads the SessionManager element: the manager type as a string exposed as SessionManagerType, a
 * timeout, and the Olympia application id, host and port. ConfigurationParser uses this element
 * only when its type string is non-empty; otherwise it substitutes
 * DefaultSessionManagerConfiguration.
 */
using System;
using System.Configuration;

namespace BranoMex.SDK.Server
{
    public class SessionManagerElement : ConfigurationElement, ISessionManagerConfiguration
    {
        private const string PROPERTY_NAME_TYPE = "type";
        private const string PROPERTY_NAME_TIMEOUT = "timeout";
        private const string PROPERTY_NAME_OLYMPIA_ID = "id";
        private const string PROPERTY_NAME_OLYMPIA_PORT = "olympiaPort";
        private const string PROPERTY_NAME_OLYMPIA_HOST = "olympiaHost";

        /// <summary>
        /// A type that does not name a SessionManagerType member reads as Memory, matched without
        /// regard to case; the setter writes the member name back as text.
        /// </summary>
        public SessionManagerType ManagerType
        {
            get { return EnumParser.Parse<SessionManagerType>(Type, SessionManagerType.Memory); }
            set { Type = value.ToString(); }
        }

        /// <summary>
        /// Marked required; ConfigurationParser also tests it for null or empty to choose between
        /// this element and the defaults.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_TYPE, IsRequired = true)]
        public string Type
        {
            get { return (string) this[PROPERTY_NAME_TYPE]; }
            set { this[PROPERTY_NAME_TYPE] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_TIMEOUT, IsRequired = false, DefaultValue = 600)]
        public int Timeout
        {
            get { return (int) this[PROPERTY_NAME_TIMEOUT]; }
            set { this[PROPERTY_NAME_TIMEOUT] = value; }
        }

        /// <summary>
        /// No default is declared: an absent id reads as the empty Guid. Unlike
        /// DefaultSessionManagerConfiguration, which makes a new Guid on every read, this value
        /// stays the same between reads.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_OLYMPIA_ID, IsRequired = false)]
        public Guid OlympiaApplicationId
        {
            // The as cast turns a stored value that is not a Guid into null, which the ?? step
            // then maps to Guid.Empty.
            get { return this[PROPERTY_NAME_OLYMPIA_ID] as Guid? ?? Guid.Empty; }
            set { this[PROPERTY_NAME_OLYMPIA_ID] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_OLYMPIA_HOST, IsRequired = false, DefaultValue = "127.0.0.1")]
        public string OlympiaHost
        {
            get { return (string)this[PROPERTY_NAME_OLYMPIA_HOST]; }
            set { this[PROPERTY_NAME_OLYMPIA_HOST] = value; }
        }

        /// <summary>
        /// Validated to 1–65535 like the channel port; the default 8011 goes with the default host
        /// 127.0.0.1.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_OLYMPIA_PORT, IsRequired = false, DefaultValue = 8011)]
        [IntegerValidator(MinValue = 1, MaxValue = 65535)]
        public int OlympiaPort
        {
            get { return (int)this[PROPERTY_NAME_OLYMPIA_PORT]; }
            set { this[PROPERTY_NAME_OLYMPIA_PORT] = value; }
        }
    }
}
