namespace BranoMex.Common.Xml
{
  using System;
  using System.Collections.Specialized;
  using BranoMex.DataAbstract.Xml;
  using BranoMex.SDK.Helpers;

  /// <summary>
  /// Base of the attributes that steer AdvancedXmlSerializer and AdvancedJsonSerializer.
  /// </summary>
  public abstract class BaseXmlAttribute : Attribute
  {
  }

  /// <summary>
  /// On a property: the property is not serialized. On a class: the named property is not.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
  public class XmlSkip : BaseXmlAttribute
  {
    private readonly string fName;

    public XmlSkip() { }

    public XmlSkip(string name)
    {
      fName = name;
    }

    public string Name
    {
      get { return fName; }
    }
  }

  /// <summary>
  /// Serializes a class or property under another element name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
  public class XmlRename : BaseXmlAttribute
  {
    private readonly string fName;

    public XmlRename(string name)
    {
      fName = name;
    }

    public string Name
    {
      get { return fName; }
    }
  }

  /// <summary>
  /// How the items of a list are written: under the list's own node or under a group node, and
  /// with their class name or a fixed item name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
  public class XmlListOptionsAttribute : BaseXmlAttribute
  {
    public XmlListOptionsAttribute(Type itemType)
      : this(itemType, XmlListGroupingOptions.GroupUnderRoot, "Items", XmlItemNamingOptions.PreserveClassName, "Item", false)
    {
    }

    public XmlListOptionsAttribute(Type itemType, XmlListGroupingOptions grouping, string groupName,
      XmlItemNamingOptions naming, string itemName, bool writeItemType)
    {
      ItemType = itemType;
      Grouping = grouping;
      GroupName = groupName;
      Naming = naming;
      ItemName = itemName;
      WriteItemType = writeItemType;
    }

    public Type ItemType { get; private set; }
    public XmlListGroupingOptions Grouping { get; private set; }
    public string GroupName { get; private set; }
    public XmlItemNamingOptions Naming { get; private set; }
    public string ItemName { get; private set; }
    public bool WriteItemType { get; private set; }
  }

  /// <summary>
  /// Maps property values to the text written in XML: "Inner=jtInner, Cross=jtCross".
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
  public class XmlValueMap : BaseXmlAttribute
  {
    private readonly NameValueCollection fToXml = new NameValueCollection();
    private readonly NameValueCollection fFromXml = new NameValueCollection();

    public XmlValueMap(string valueMapping)
    {
      string[] values = valueMapping.Split(',');
      for (int i = 0; i < values.Length; i++)
      {
        string name, value;
        StringHelpers.SplitNameValuePair(values[i].Trim(), '=', out name, out value);
        fToXml.Add(name.Trim(), value.Trim());
        fFromXml.Add(value.Trim(), name.Trim());
      }
    }

    public string MapToXml(string value)
    {
      return fToXml[value] ?? value;
    }

    public string MapFromXml(string value)
    {
      return fFromXml[value] ?? value;
    }
  }

  /// <summary>
  /// An XML attribute whose value the serialized object gives at write time (through
  /// IXmlAttributeValueProvider).
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
  public class XmlDynamicAttribute : BaseXmlAttribute, IXmlAttributeWithValue
  {
    private readonly string fName;

    public XmlDynamicAttribute(string name)
    {
      fName = name;
    }

    public string Name
    {
      get { return fName; }
    }

    public object TargetObject { get; set; }

    public string Value
    {
      get
      {
        IXmlAttributeValueProvider provider = TargetObject as IXmlAttributeValueProvider;
        return provider != null ? provider.GetXmlAttributeValue(null, fName) : null;
      }
    }
  }
}

namespace BranoMex.DataAbstract.Schema
{
  using System;
  using BranoMex.Common.Xml;
  using BranoMex.DataAbstract.Xml;

  /// <summary>
  /// A fixed XML attribute written on the element of the marked class: [Xml("Type", "TDADataset")].
  /// Named Xml (not XmlAttribute) so that it does not clash with System.Xml.XmlAttribute.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
  public class Xml : BaseXmlAttribute, IXmlAttributeWithValue
  {
    private readonly string fName;
    private readonly string fValue;

    public Xml(string name, string value)
    {
      fName = name;
      fValue = value;
    }

    public string Name
    {
      get { return fName; }
    }

    public string Value
    {
      get { return fValue; }
    }

    public override object TypeId
    {
      get { return this; }
    }
  }
}
