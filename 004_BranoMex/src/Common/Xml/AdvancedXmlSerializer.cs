namespace BranoMex.Common.Xml
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Globalization;
  using System.IO;
  using System.Reflection;
  using System.Xml;
  using BranoMex.DataAbstract.Xml;

  /// <summary>
  /// Writes an object's public read/write properties as child elements of its node and fills an
  /// existing object back from such a node. Lists are written item by item as their
  /// XmlListOptions say; child objects are written as nested elements. Properties marked XmlSkip,
  /// indexers and interface-typed properties are left out.
  /// </summary>
  public class AdvancedXmlSerializer
  {
    #region Helpers
    private static T FindAttribute<T>(IEnumerable<BaseXmlAttribute> attributes) where T : BaseXmlAttribute
    {
      if (attributes != null)
        foreach (BaseXmlAttribute attribute in attributes)
          if (attribute is T)
            return (T)attribute;
      return null;
    }

    private static XmlListOptionsAttribute GetListOptions(Type listType, IEnumerable<BaseXmlAttribute> propertyAttributes)
    {
      // An XmlListOptions on the property wins over one on the list's class. When neither is
      // present, defaults are built.
      XmlListOptionsAttribute result = FindAttribute<XmlListOptionsAttribute>(propertyAttributes)
        ?? FindAttribute<XmlListOptionsAttribute>(listType.GetCustomAttributes<BaseXmlAttribute>(true));
      if (result == null)
      {
        Type itemType = null;
        // The base types are walked to the first one with a single generic argument, so a class
        // deriving from List<Foo> gets Foo. With none, ItemType stays null and ReadList then reads
        // nothing.
        for (Type t = listType; t != null && itemType == null; t = t.BaseType)
          if (t.IsGenericType && t.GetGenericArguments().Length == 1)
            itemType = t.GetGenericArguments()[0];
        result = new XmlListOptionsAttribute(itemType, XmlListGroupingOptions.GroupUnderRoot, "Items", XmlItemNamingOptions.PreserveClassName, "Item", false);
      }
      return result;
    }

    private static string GetElementName(Type type)
    {
      XmlRename rename = FindAttribute<XmlRename>(type.GetCustomAttributes<BaseXmlAttribute>(true));
      if (rename != null)
        return rename.Name;
      string result = type.Name;
      // The generic arity suffix is dropped: "List`1" becomes "List".
      int idx = result.IndexOf('`');
      return idx >= 0 ? result.Substring(0, idx) : result;
    }

    private static bool IsScalar(Type type)
    {
      return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
        || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
    }

    /// <summary>
    /// The properties written and read for a type: public, readable, not indexed, not skipped by
    /// the class or the property, not declared by Component and not typed as an interface.
    /// </summary>
    private static IEnumerable<PropertyInfo> GetSerializableProperties(Type type)
    {
      IEnumerable<BaseXmlAttribute> classAttributes = type.GetCustomAttributes<BaseXmlAttribute>(true);
      // A class-level XmlSkip with a Name hides that property, inherited ones included, matched
      // case-insensitively.
      Dictionary<string, object> skipped = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
      foreach (BaseXmlAttribute attribute in classAttributes)
        if (attribute is XmlSkip && ((XmlSkip)attribute).Name != null)
          skipped[((XmlSkip)attribute).Name] = null;

      foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
      {
        if (skipped.ContainsKey(property.Name) || !property.CanRead || property.GetIndexParameters().Length > 0)
          continue;
        // Component's own properties are left out. Interface, object and Type properties are also
        // left out, since reading back could not create a concrete value for them.
        if (property.DeclaringType == typeof(System.ComponentModel.Component) || property.PropertyType.IsInterface
          || property.PropertyType == typeof(object) || property.PropertyType == typeof(Type))
          continue;
        if (FindAttribute<XmlSkip>(property.GetCustomAttributes<BaseXmlAttribute>(true)) != null)
          continue;
        yield return property;
      }
    }

    private static string GetPropertyElementName(PropertyInfo property)
    {
      XmlRename rename = FindAttribute<XmlRename>(property.GetCustomAttributes<BaseXmlAttribute>(true));
      return rename != null ? rename.Name : property.Name;
    }

    private static string ValueToString(object value, XmlValueMap map)
    {
      string result;
      // The text is culture-independent: bools are "True" or "False", DateTime uses the round-trip
      // "o" format, and enums are written by member name.
      if (value is bool)
        result = (bool)value ? "True" : "False";
      else if (value is DateTime)
        result = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
      else if (value is IFormattable)
        result = ((IFormattable)value).ToString(value is Enum ? "G" : null, CultureInfo.InvariantCulture);
      else
        result = Convert.ToString(value, CultureInfo.InvariantCulture);
      // The value map applies after formatting here; StringToValue applies it before parsing, in
      // the reverse direction.
      return map != null ? map.MapToXml(result) : result;
    }

    /// <summary>
    /// Enum text is taken as mapped, as a member name, as a number, or as a member name behind a
    /// lower-case prefix ("datString", "jtInner").
    /// </summary>
    private static object StringToValue(string text, Type type, XmlValueMap map)
    {
      if (map != null)
        text = map.MapFromXml(text);
      if (type.IsEnum)
      {
        try
        {
          return Enum.Parse(type, text, true);
        }
        catch (ArgumentException)
        {
          // Leading lower-case letters are skipped, so "datString" becomes "String". Text in all
          // lower case leaves "", which makes Enum.Parse throw.
          int i = 0;
          while (i < text.Length && char.IsLower(text[i]))
            i++;
          return Enum.Parse(type, text.Substring(i), true);
        }
      }
      if (type == typeof(string))
        return text;
      // Only "True", "Yes" (any case) and "1" give true; any other text, unparsable text included,
      // gives false.
      if (type == typeof(bool))
        return string.Equals(text, "True", StringComparison.OrdinalIgnoreCase) || text == "1"
          || string.Equals(text, "Yes", StringComparison.OrdinalIgnoreCase);
      if (type == typeof(DateTime))
        return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
      if (type == typeof(Guid))
        return new Guid(text);
      if (type == typeof(TimeSpan))
        return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
      // Unparsable text makes Convert.ChangeType throw; nothing is caught here.
      return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static XmlDocument GetDocument(XmlNode node)
    {
      return node is XmlDocument ? (XmlDocument)node : node.OwnerDocument;
    }
    #endregion

    #region Writing
    /// <summary>
    /// Writes the class's XML attributes ([Xml(name, value)] and dynamic ones) on the element.
    /// </summary>
    private static void WriteClassAttributes(object value, XmlElement element)
    {
      foreach (BaseXmlAttribute attribute in value.GetType().GetCustomAttributes<BaseXmlAttribute>(true))
      {
        // TargetObject is set before Value is read below. An attribute with an empty Value writes
        // nothing.
        if (attribute is XmlDynamicAttribute)
          ((XmlDynamicAttribute)attribute).TargetObject = value;
        IXmlAttributeWithValue withValue = attribute as IXmlAttributeWithValue;
        if (withValue != null && !string.IsNullOrEmpty(withValue.Value))
          element.SetAttribute(withValue.Name, withValue.Value);
      }
    }

    private void WriteList(IEnumerable list, XmlElement node, XmlListOptionsAttribute options)
    {
      XmlElement parent = node;
      // With GroupUnderNode the items go into a wrapper element. Otherwise they sit directly in
      // node, beside the property elements.
      if (options.Grouping == XmlListGroupingOptions.GroupUnderNode && !string.IsNullOrEmpty(options.GroupName))
      {
        parent = node.OwnerDocument.CreateElement(options.GroupName);
        node.AppendChild(parent);
      }
      foreach (object item in list)
      {
        // Null items write nothing, so the list reads back without them.
        if (item == null)
          continue;
        string name = options.Naming == XmlItemNamingOptions.UseCustomName && !string.IsNullOrEmpty(options.ItemName)
          ? options.ItemName : GetElementName(item.GetType());
        XmlElement element = node.OwnerDocument.CreateElement(name);
        parent.AppendChild(element);
        if (IsScalar(item.GetType()))
          element.InnerText = ValueToString(item, null);
        else
          DoSerialize(item, element);
      }
    }

    protected void DoSerialize(object value, XmlElement node)
    {
      WriteClassAttributes(value, node);
      foreach (PropertyInfo property in GetSerializableProperties(value.GetType()))
      {
        object propertyValue = property.GetValue(value, null);
        // A null property writes no element, and reading back then leaves the target's current
        // value in place.
        if (propertyValue == null)
          continue;
        IEnumerable<BaseXmlAttribute> attributes = property.GetCustomAttributes<BaseXmlAttribute>(true);
        XmlElement element = node.OwnerDocument.CreateElement(GetPropertyElementName(property));
        if (IsScalar(property.PropertyType))
        {
          // Read-only scalars are not written because reading could not set them. Read-only lists
          // and child objects are still written, since reading fills them in place.
          if (!property.CanWrite)
            continue;
          element.InnerText = ValueToString(propertyValue, FindAttribute<XmlValueMap>(attributes));
        }
        else if (propertyValue is byte[])
          element.InnerText = Convert.ToBase64String((byte[])propertyValue);
        else if (propertyValue is IEnumerable)
        {
          WriteList((IEnumerable)propertyValue, element, GetListOptions(propertyValue.GetType(), attributes));
          WriteClassAttributes(propertyValue, element);
        }
        else
          DoSerialize(propertyValue, element);
        // The element is appended only after it has been filled; the read-only scalar case above
        // leaves it unattached.
        node.AppendChild(element);
      }
      // When the object is itself a list, its items follow its properties in the same node. A
      // string is excluded because it enumerates its characters.
      if (value is IEnumerable && !(value is string))
        WriteList((IEnumerable)value, node, GetListOptions(value.GetType(), null));
    }

    /// <summary>
    /// Into a document: a root element named after the class (or its XmlRename) is created.
    /// Into an element: the properties become its children.
    /// </summary>
    public void Serialize(object value, XmlNode node)
    {
      XmlElement element = node as XmlElement;
      // For a document (or any other non-element node), a root element is created first.
      if (element == null)
      {
        XmlDocument document = GetDocument(node);
        element = document.CreateElement(GetElementName(value.GetType()));
        node.AppendChild(element);
      }
      DoSerialize(value, element);
    }

    public void Serialize(object value, Stream stream)
    {
      XmlDocument document = new XmlDocument();
      // The declaration says utf-8, and the encoding below writes no byte order mark.
      document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
      Serialize(value, document);
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.Encoding = new System.Text.UTF8Encoding(false);
      using (XmlWriter writer = XmlWriter.Create(stream, settings))
        document.Save(writer);
    }

    public void Serialize(object value, string filename)
    {
      // FileMode.Create overwrites an existing file.
      using (FileStream stream = new FileStream(filename, FileMode.Create))
        Serialize(value, stream);
    }
    #endregion

    #region Reading
    private void ReadList(IList list, XmlElement node, XmlListOptionsAttribute options)
    {
      XmlNode parent = node;
      if (options.Grouping == XmlListGroupingOptions.GroupUnderNode && !string.IsNullOrEmpty(options.GroupName))
        parent = node[options.GroupName];
      if (parent == null || options.ItemType == null)
        return;
      foreach (XmlNode child in parent.ChildNodes)
      {
        XmlElement element = child as XmlElement;
        if (element == null)
          continue;
        if (options.Naming == XmlItemNamingOptions.UseCustomName && !string.IsNullOrEmpty(options.ItemName))
        {
          if (element.Name != options.ItemName)
            continue;
        }
        else if (parent == node && element.Name != GetElementName(options.ItemType))
          continue;
        object item;
        if (IsScalar(options.ItemType))
          item = StringToValue(element.InnerText, options.ItemType, null);
        else
        {
          // Non-public parameterless constructors are allowed; an item type without one makes this
          // throw.
          item = Activator.CreateInstance(options.ItemType, true);
          DoDeserialize(item, element);
        }
        // Items are appended, so reading into a list that already has items keeps them.
        list.Add(item);
      }
    }

    protected void DoDeserialize(object value, XmlElement node)
    {
      foreach (PropertyInfo property in GetSerializableProperties(value.GetType()))
      {
        XmlElement element = node[GetPropertyElementName(property)];
        if (element == null)
          continue;
        IEnumerable<BaseXmlAttribute> attributes = property.GetCustomAttributes<BaseXmlAttribute>(true);
        Type type = property.PropertyType;
        if (IsScalar(type))
        {
          // Empty text leaves a non-string property unchanged; for a string it sets "".
          if (element.InnerText.Length == 0 && type != typeof(string))
            continue;
          // GetSetMethod() returns only a public setter, so properties with private setters are
          // not set.
          if (property.CanWrite && property.GetSetMethod() != null)
            property.SetValue(value, StringToValue(element.InnerText, type, FindAttribute<XmlValueMap>(attributes)), null);
          continue;
        }
        if (type == typeof(byte[]))
        {
          if (property.CanWrite)
            property.SetValue(value, Convert.FromBase64String(element.InnerText), null);
          continue;
        }
        // A complex property whose element has no child element, text only or empty, is left as it
        // is.
        if (!element.HasChildNodes || !(element.FirstChild is XmlElement))
          continue;
        // An existing instance is filled in place. A new one is created only when the value is
        // null, the property is writable and its type is not abstract.
        object propertyValue = property.GetValue(value, null);
        if (propertyValue == null)
        {
          if (!property.CanWrite || type.IsAbstract)
            continue;
          propertyValue = Activator.CreateInstance(type, true);
          property.SetValue(value, propertyValue, null);
        }
        if (propertyValue is IList)
          ReadList((IList)propertyValue, element, GetListOptions(propertyValue.GetType(), attributes));
        else
          DoDeserialize(propertyValue, element);
      }
      if (value is IList)
        ReadList((IList)value, node, GetListOptions(value.GetType(), null));
    }

    /// <summary>
    /// From a document its root element is read; from an element its children are.
    /// </summary>
    public void Deserialize(object value, XmlNode node)
    {
      XmlElement element = node is XmlDocument ? ((XmlDocument)node).DocumentElement : node as XmlElement;
      if (element == null)
        throw new ROException("No XML element to read from");
      DoDeserialize(value, element);
    }

    public void Deserialize(object value, Stream stream)
    {
      XmlDocument document = new XmlDocument();
      // With no resolver, no external DTD or entity is fetched while loading.
      document.XmlResolver = null;
      document.Load(stream);
      Deserialize(value, document);
    }

    public void Deserialize(object value, string filename)
    {
      using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
        Deserialize(value, stream);
    }

    public void DeserializeXml(object value, string xml)
    {
      XmlDocument document = new XmlDocument();
      document.XmlResolver = null;
      document.LoadXml(xml);
      Deserialize(value, document);
    }
    #endregion
  }
}
