/*
 * Exposes configuration-file ServerMessage entries as a basic-map collection that can be read by
 * position or key, added to and removed from. Each entry is keyed by its Type value, and the typed
 * getters cast base results back to ServerMessageElement.
 */
using System;
using System.Configuration;

namespace BranoMex.SDK.Server 
{
    /// <summary>
    /// BasicMap means items sit directly under the parent tag, without add, remove or clear
    /// directives.
    /// </summary>
    [ConfigurationCollection( typeof( ServerMessageElement ), CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = ELEMENT_NAME)]
    public class ServerMessageCollection : ConfigurationElementCollection
    {
        internal const string ELEMENT_NAME = "ServerMessage";

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }


        protected override String ElementName
        {
            get { return ELEMENT_NAME; }
        }


        /// <summary>
        /// The comparison is exact and case-sensitive.
        /// </summary>
        protected override bool IsElementName(String elementName)
        {
            return elementName == ELEMENT_NAME;
        }


        /// <summary>
        /// Entries sharing a Type count as the same key.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((ServerMessageElement)element).Type;
        }


        protected override ConfigurationElement CreateNewElement()
        {
            return new ServerMessageElement();
        }


        public new ServerMessageElement this[Int32 index]
        {
            get { return (ServerMessageElement)BaseGet(index); }
        }


        public new ServerMessageElement this[Object type]
        {
            get { return (ServerMessageElement)BaseGet(type); }
        }


        public void Add(ServerMessageElement serverMessageElement)
        {
            BaseAdd(serverMessageElement);
        }


        /// <summary>
        /// Removes by key, so whichever stored entry has this Type goes, not necessarily this
        /// instance.
        /// </summary>
        public void Remove(ServerMessageElement serverMessageElement)
        {
            BaseRemove(GetElementKey(serverMessageElement));
        }


        public ServerMessageElement GetItemAt(int index)
        {
            return (ServerMessageElement)BaseGet(index);
        }


        /// <summary>
        /// The key is the enum value's name text.
        /// </summary>
        public ServerMessageElement GetItemByKey(ServerMessageType type)
        {
            return (ServerMessageElement)BaseGet(type.ToString());
        }
    }
}
