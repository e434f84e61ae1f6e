/*
 * Holds the ServerMessage child elements of the section as a BasicMap keyed by each element's Type
 * string. ConfigurationParser enumerates it in file order. The indexers and helpers read by
 * position or by key, and Add and Remove go through the base collection using the same key.
 */
using System.Configuration;
namespace BranoMex.SDK.Server.Configuration {
  /// <summary>
  /// Represents ServerChannel messages list
  /// </summary>
  [ConfigurationCollection(typeof(ServerMessageElement), 
    CollectionType = ConfigurationElementCollectionType.BasicMap, 
    AddItemName = ELEMENT_NAME)]
  public class ServerMessageCollection : ConfigurationElementCollection {
    /// <summary>
    /// With BasicMap and this name, each entry is written directly as a ServerMessage element,
    /// without add, remove or clear tags.
    /// </summary>
    internal const string ELEMENT_NAME = "ServerMessage";

    #region ConfigurationElementCollection Members
    public override ConfigurationElementCollectionType CollectionType {
      get { return ConfigurationElementCollectionType.BasicMap; }
    }

    protected override string ElementName {
      get { return ELEMENT_NAME; }
    }

    protected override bool IsElementName(string elementName) {
      return elementName == ELEMENT_NAME;
    }

    protected override object GetElementKey(ConfigurationElement element) {
      return ((ServerMessageElement)element).Type;
    }    

    protected override ConfigurationElement CreateNewElement() {
      return new ServerMessageElement();
    }
    #endregion

    #region Custom members
    public ServerMessageElement this[int index] {
      get { return (ServerMessageElement) BaseGet(index); }      
    }

    /// <summary>
    /// An int argument binds to the positional indexer above, so only non-int keys such as the Type
    /// string reach this lookup.
    /// </summary>
    public new ServerMessageElement this[object type] {
      get { return (ServerMessageElement) BaseGet(type);  }
    }
    
    public void Add(ServerMessageElement serverMessageElement) {
      BaseAdd(serverMessageElement);
    }
    
    public void Remove(ServerMessageElement serverMessageElement) {
      // Removal goes by key, so any element with the same Type string removes the stored entry,
      // not only the same instance.
      BaseRemove(GetElementKey(serverMessageElement));
    }
    
    public ServerMessageElement GetItemAt(int index) {
      return (ServerMessageElement) BaseGet(index);
    }    

    /// <summary>
    /// The key stored is the Type string, so the enum is looked up by its name; BaseGet returns
    /// null when no entry matches.
    /// </summary>
    public ServerMessageElement GetItemByKey(ServerMessageType type) {
      return (ServerMessageElement) BaseGet(type.ToString());
    }
    #endregion
  }
}
