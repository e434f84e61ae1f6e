using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
#if !iOS && !ANDROID && !COMPACTFX45
using System.Drawing.Design;
#else
#endif

#if !(CF || SILVERLIGHT || NETFX_CORE || BUILDING_TRIAL)
namespace BranoMex.Common.Xml {
  public class XmlSerializableAggregateObject : IXmlSerializable {
    private readonly object fContainer;
    public XmlSerializableAggregateObject(object container) {
      if (container == null)
        throw new DataAbstract.Common.ROException("An aggregate object requires a container");
      fContainer = container;
    }
    public void LoadFromXml(XmlNode xml) {
        var handler = new AdvancedXmlSerializer();
        handler.Deserialize(this.Container, xml);
    }
    public void LoadFromFile(string filename) {
      var handler = new AdvancedXmlSerializer();
      handler.Deserialize(this.Container, filename);
    }
    public void LoadFromStream(Stream stream) {
      var handler = new AdvancedXmlSerializer();
      handler.Deserialize(this.Container, stream);
    }

    public void SaveToXml(XmlNode xml) {
      var handler = new AdvancedXmlSerializer();
      handler.Serialize(this.Container, xml);
    }

    public void SaveToFile(string filename) {
      var handler = new AdvancedXmlSerializer();
      handler.Serialize(this.Container, filename);
    }

    public void SaveToStream(Stream stream) {
      var handler = new AdvancedXmlSerializer();
      handler.Serialize(this.Container, stream);
    }

    public object Container {
      get { return fContainer; }
    }
  }

  public static class NodeHelper {

    public static string GetValueAsString(XmlNode aNode, string aDefault="") {
      if (aNode != null)
        return Convert.ToString(aNode.Value);
      else
        return aDefault;
    }

    public static Int16 GetValueAsInt16(XmlNode aNode, Int16 aDefault = 0) {
      if (aNode != null)
        return Convert.ToInt16(aNode.Value);
      else
        return aDefault;
    }

    public static Int32 GetValueAsInt32(XmlNode aNode, Int32 aDefault = 0) {
      if (aNode != null)
        return Convert.ToInt32(aNode.Value);
      else
        return aDefault;
    }

    public static Int64 GetValueAsInt64(XmlNode aNode, Int64 aDefault = 0) {
      if (aNode != null)
        return Convert.ToInt64(aNode.Value);
      else
        return aDefault;
    }

    public static Double GetValueAsDouble(XmlNode aNode, Double aDefault = 0) {
      if (aNode != null)
        return Convert.ToDouble(aNode.Value, System.Globalization.CultureInfo.InvariantCulture);
      else
        return aDefault;
    }

    public static Boolean GetValueAsBoolean(XmlNode aNode, Boolean aDefault = false) {
      if (aNode != null) {
        var value = aNode.Value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
        return String.Equals(value, "TRUE") || String.Equals(value, "YES");
      }
      else
        return aDefault;
    }

    public static Byte GetValueAsByte(XmlNode aNode, Byte aDefault = 0) {
      if (aNode != null)
        return Convert.ToByte(aNode.Value);
      else
        return aDefault;
    }

    public static DateTime GetValueAsDateTime(XmlNode aNode, DateTime aDefault) {
      if (aNode != null)
        return Convert.ToDateTime(aNode.Value);
      else
        return aDefault;
    }
    public static Char GetValueAsChar(XmlNode aNode, Char aDefault = '\0') {
      if (aNode != null)
        return Convert.ToChar(aNode.Value);
      else
        return aDefault;
    }

    public static Decimal GetValueAsDecimal(XmlNode aNode, Decimal aDefault = 0) {
      if (aNode != null)
        return Convert.ToDecimal(aNode.Value, System.Globalization.CultureInfo.InvariantCulture);
      else
        return aDefault;
    }

    public static SByte GetValueAsSByte(XmlNode aNode, SByte aDefault = 0) {
      if (aNode != null)
        return Convert.ToSByte(aNode.Value);
      else
        return aDefault;
    }

    public static Single GetValueAsSingle(XmlNode aNode, Single aDefault = 0) {
      if (aNode != null)
        return Convert.ToSingle(aNode.Value, System.Globalization.CultureInfo.InvariantCulture);
      else
        return aDefault;
    }

    public static UInt16 GetValueAsUInt16(XmlNode aNode, UInt16 aDefault = 0) {
      if (aNode != null)
        return Convert.ToUInt16(aNode.Value);
      else
        return aDefault;
    }
    public static UInt32 GetValueAsUInt32(XmlNode aNode, UInt32 aDefault = 0) {
      if (aNode != null)
        return Convert.ToUInt32(aNode.Value);
      else
        return aDefault;
    }

    public static UInt64 GetValueAsUInt64(XmlNode aNode, UInt64 aDefault = 0) {
      if (aNode != null)
        return Convert.ToUInt64(aNode.Value);
      else
        return aDefault;
    }
    /// <summary>
    /// Returns the "Value" attribute of the node if present, otherwise its InnerText.
    /// </summary>
    /// <param name="node">XML Node to retrieve a string for</param>
    /// <returns></returns>
    public static string GetValueOrInnerAsString(XmlNode aNode, string aDefault = "") {
      var attr = aNode != null ? aNode.Attributes["Value"] : null;
      if (attr != null)
        return attr.Value;
      if (aNode != null)
        return aNode.InnerText;
      return aDefault;
    }
  }
  /// <summary>
  /// A set of static helper functions to make manipulating the DOM a bit easier.
  /// </summary>
  public static class DOMHelper {

    /// <summary>
    /// Sets the root node of the XML document
    /// </summary>
    /// <param name="anXmlDocument">The instance of the XmlDocument that will have the root node added to it</param>
    /// <param name="aNodeName">The name of the node to be added</param>
    /// <returns>The XmlNode that has been added</returns>
    public static XmlNode AddRootNode(XmlDocument anXmlDocument, string aNodeName) {
      var node = anXmlDocument.CreateElement(aNodeName);
      anXmlDocument.AppendChild(node);

      return node;
    }

    /// <summary>
    /// Creates a child node with the specified name and value and appends it to the parent node.
    /// </summary>
    /// <param name="aParentNode">The node that the child will be added to</param>
    /// <param name="aNodeName">The name of the child to add</param>
    /// <param name="aNodeValue">The value of the new node</param>
    /// <returns>The new node</returns>
    public static XmlNode AddChildNode(XmlNode aParentNode, string aNodeName, string aNodeValue) {
      XmlDocument doc;
      if (aParentNode is XmlDocument)
        doc = aParentNode as XmlDocument;
      else
        doc = aParentNode.OwnerDocument;
      var node = doc.CreateElement(aNodeName);
      if (aNodeValue != "")
        node.InnerText = aNodeValue;
      aParentNode.AppendChild(node);
      return node;
    }

    /// <summary>
    /// Adds an attribute with the specified name and value.
    /// - If the attribute already exists, the value for the attribute is replaced.
    /// - If the attribute does not already exists, the attribute is created
    /// </summary>
    /// <param name="aNode">The node that the attributes should be added to</param>
    /// <param name="anAttributeName">The name of the attribute to add</param>
    /// <param name="anAttributeValue">The value of the attribute</param>
    /// <returns>The new attribute</returns>
    public static XmlAttribute AddAttribute(XmlNode aNode, string anAttributeName, string anAttributeValue) {
      var att = aNode.OwnerDocument.CreateAttribute(anAttributeName);
      att.Value = anAttributeValue;
      aNode.Attributes.Append(att);
      return att;
    }

    /// <summary>
    /// Creates a XmlDocument and initializes it with the given root node (if the node has a name)
    /// </summary>
    /// <param name="aRootNodeName">The name of the root node to create (may be an empty string)</param>
    /// <returns>A XML document with a configured root node</returns>
    public static XmlDocument CreateXmlDocument(string aRootNodeName) {
      XmlNode root;
      var doc = new XmlDocument();
      if (aRootNodeName != "") {
        root = doc.CreateElement(aRootNodeName);
        doc.AppendChild(root);
      }
      return doc;
    }
  }
}
#endif
