/*
 * Keeps string name/value pairs that are read from and written to XML child elements. Each element
 * is named by its key and holds its value in a "Value" attribute.
 */
using System.Collections.Specialized;
using System.Xml;

namespace BranoMex.SDK.Rodl.Base
{
	public class AttributeCollection : System.Collections.Specialized.StringDictionary
	{

		public void LoadFromNode(XmlNode node)
		{
            foreach (XmlNode entityNode in node.ChildNodes)
            {
                // Child nodes without attributes, such as text or comment nodes, have a null
                // Attributes collection and are skipped.
                XmlAttribute valueNode = entityNode.Attributes != null ? entityNode.Attributes["Value"] : null;

                if (valueNode != null)
                {
                    // StringDictionary lowercases its keys, so a later child whose name differs
                    // only in case overwrites an earlier one, and saved element names come out
                    // lowercase.
                    this[entityNode.LocalName] = valueNode.Value;
                }
            }
		}

		public void SaveToNode(XmlNode node)
		{
            foreach (string key in this.Keys)
            {
                XmlElement attributeNode = node.OwnerDocument.CreateElement(key);
                node.AppendChild(attributeNode);

                XmlAttribute valueNode = node.OwnerDocument.CreateAttribute("Value");
                valueNode.Value = this[key];

                attributeNode.Attributes.Append(valueNode);
                node.AppendChild(attributeNode);
            }
		}
	}
}
