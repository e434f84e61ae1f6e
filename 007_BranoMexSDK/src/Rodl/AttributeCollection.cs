/*
 * Keeps a RODL entity's string name/value attributes and copies them to and from JSON objects and
 * XML nodes. In JSON they form one object of string pairs, stored under a caller-given property
 * name. In XML each attribute becomes a child element named by its key, holding the value in a
 * "Value" attribute. The load methods add or overwrite entries and never clear existing ones, so
 * loading twice merges both sources.
 */
using System;
using System.Collections;
using BranoMex.SDK.Json;
using System.Xml;

namespace BranoMex.SDK.Rodl {
  /// <summary>
  /// Maps an XML attribute to a rodl attribute.
  ///</summary>
  ///
  public class AttributeCollection : System.Collections.Specialized.StringDictionary {
    /// <summary>
    /// Loads attribute collection from given JsonObject.
    ///</summary>
    ///
    /// <param name="node">The JsonObject to process.</param>
    ///
    public void LoadFromJson(JsonObject node) {
      // A null node leaves the collection unchanged.
      if (node != null) {
        for (int i = 0; i < node.Count; i++) {
          // Pairs whose key or value isn't a JSON string are skipped; a repeated key overwrites
          // the earlier value.
          if (node.GetKey(i).Type != JsonObjectType.String) continue;
          if (node.GetValue(i).Type != JsonObjectType.String) continue;
          this[((JsonString)node.GetKey(i)).Value] = ((JsonString)node.GetValue(i)).Value;
        }
      }

    }

    /// <summary>
    /// Saves attribute collection to given JsonObject.
    ///</summary>
    ///
    /// <param name="node">The target JsonObject.</param>
    ///
    public void SaveToJson(JsonObject node, string name) {
      JsonObject collNode = new JsonObject();
      // StringDictionary stores keys in lowercase, so a key loaded as "Documentation" is written
      // back as "documentation".
      ICollection keys = this.Keys;
      if (keys != null) {
        IEnumerator enumerator = keys.GetEnumerator();
        if (enumerator != null)
          try {
            while (enumerator.MoveNext()) {
              string key = (string)enumerator.Current;
              collNode.Add(new JsonString(key), new JsonString(this[key]));
            }
          }
          finally {
            if (enumerator is IDisposable)
              (enumerator as IDisposable).Dispose();
          }
      }

      // An empty collection adds no property at all, so readers see the name missing rather than
      // an empty object.
      if (collNode.Count > 0) {
        node.Add(new JsonString(name), collNode);
      }

    }

    /// <summary>
    /// Loads attribute collection from given XmlNode.
    ///</summary>
    ///
    /// <param name="node">The XmlNode to process.</param>
    ///
    public void LoadFromXmlNode(System.Xml.XmlNode node) {
      System.Xml.XmlNodeList childNodes = node.ChildNodes;
      if (childNodes != null) {
        System.Collections.IEnumerator enumerator = childNodes.GetEnumerator();
        if (enumerator != null)
          try {
            while (enumerator.MoveNext()) {
              System.Xml.XmlNode childNode = (System.Xml.XmlNode)enumerator.Current;
              // Non-element children such as text or comments have no attribute collection and are
              // passed over.
              if (childNode.Attributes == null)
                continue;
              System.Xml.XmlAttribute valueAttribute = childNode.Attributes["Value"];
              if (valueAttribute != null) {
                // Children without a "Value" attribute are ignored.
                this[childNode.LocalName] = valueAttribute.Value;
              }
            }
          }
          finally {
            if (enumerator is IDisposable)
              (enumerator as IDisposable).Dispose();
          }
      }

    }

    /// <summary>
    /// Saves attribute collection to given XmlNode.
    ///</summary>
    ///
    /// <param name="node">The target XmlNode.</param>
    ///
    public void SaveToXmlNode(System.Xml.XmlNode node) {
      ICollection keys = this.Keys;
      if (keys != null) {
        System.Collections.IEnumerator enumerator = keys.GetEnumerator();
        try {
          while (enumerator.MoveNext()) {
            string key = (string)enumerator.Current;
            // Elements are created through the target's OwnerDocument, so the node passed in must
            // belong to a document.
            XmlElement xmlNode = node.OwnerDocument.CreateElement(key);
            node.AppendChild(xmlNode);

            XmlAttribute attribute = node.OwnerDocument.CreateAttribute("Value");
            attribute.Value = this[key];
            xmlNode.Attributes.Append(attribute);
            node.AppendChild(xmlNode);
          }
        }
        finally {
          if (enumerator is IDisposable)
            (enumerator as IDisposable).Dispose();
        }
      }
    }

    public AttributeCollection() { }
  }

}
