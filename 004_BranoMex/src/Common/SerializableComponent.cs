/*
 * A component that loads and saves itself as XML or JSON by forwarding each call to one of two
 * aggregate helpers built around itself. Loading from a stream, file or string first sniffs the
 * first non-BOM byte to choose the format and stores it in FileFormat. Saving then uses whatever
 * FileFormat holds, so by default a loaded document is written back in the format it came in.
 */
namespace BranoMex.Common
{
  using System.IO;

  using BranoMex.SDK.Exceptions;
  using System.ComponentModel;
  using System.Xml;
  using BranoMex.Common.Xml;
  using BranoMex.Common.Json;

  public class SerializableComponent : BaseComponent, IXmlSerializable, IJsonSerializable
  {
    /// <summary>
    /// Xml until a load or the setter changes it.
    /// </summary>
    private SerializableFormat fFileFormat = SerializableFormat.Xml;

    private readonly XmlSerializableAggregateObject fXmlSerialization;
    private readonly JsonSerializableAggregateObject fJsonSerialization;

    [XmlSkip]
    private IXmlSerializable XmlSerialization
    {
      get { return fXmlSerialization; }
    }

    [XmlSkip]
    private IJsonSerializable JsonSerialization
    {
      get { return fJsonSerialization; }
    }

    /// <summary>
    /// Both constructors create the helpers, so neither helper field is ever null.
    /// </summary>
    public SerializableComponent()
    {
      fXmlSerialization = new XmlSerializableAggregateObject(this);
      fJsonSerialization = new JsonSerializableAggregateObject(this);
    }

    public SerializableComponent(IContainer container) : base(container)
    {
      fXmlSerialization = new XmlSerializableAggregateObject(this);
      fJsonSerialization = new JsonSerializableAggregateObject(this);
    }

    private void SetFileFormatFromStream(Stream stream)
    {
      // Seeking is required to put the stream back, so the chosen loader reads from the start.
      if (!stream.CanSeek)
      {
        throw new SerializerException("Cannot detect file format from a non-seekable stream.");
      }

      long oldpos = stream.Position;
      char beginchar;
      try
      {
        beginchar = (char)(ushort)stream.ReadByte();
        // Skips a UTF-8 byte order mark (EF BB BF). A partial mark leaves its last byte read in
        // beginchar, and leading whitespace is rejected as well.
        if (beginchar == /*utf-8 marker*/0xef)
        {
          beginchar = (char)(ushort)stream.ReadByte();
          if (beginchar == /*utf-8 marker*/0xbb)
          {
            beginchar = (char)(ushort)stream.ReadByte();
            if (beginchar == /*utf-8 marker*/0xbf)
            {
              beginchar = (char)(ushort)stream.ReadByte();
            }
          }
        }
      }
      finally
      {
        // The position is restored even if a read throws.
        stream.Position = oldpos;
      }

      switch (beginchar)
      {
        case '{': FileFormat = SerializableFormat.Json; break;
        case '<': FileFormat = SerializableFormat.Xml; break;
        default: throw new SerializerException("Unexpected file format for schema.");
      }
    }

    /// <summary>
    /// Setting this before a save converts the output, for example loading XML and saving JSON.
    /// </summary>
    public SerializableFormat FileFormat
    {
      get { return fFileFormat; }
      set { fFileFormat = value; }
    }

    public void LoadFromFile(string filename)
    {
      // FileStream is seekable, as detection requires.
      using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
      {
        LoadFromStream(fs);
      }
    }

    public void LoadFromStream(Stream stream)
    {
      // Detection must come first. It either sets Json or Xml or throws, so one branch below
      // always runs.
      SetFileFormatFromStream(stream);

      switch (fFileFormat)
      {
        case SerializableFormat.Json:
          ((IJsonSerializable)this).LoadFromStream(stream);
          break;
        case SerializableFormat.Xml:
          ((IXmlSerializable)this).LoadFromStream(stream);
          break;
      }
    }

    public void LoadFromString(string aString)
    {
      // Encoding.UTF8.GetBytes writes no byte order mark, and the MemoryStream is seekable.
      using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(aString)))
      {
        LoadFromStream(stream);
      }
    }

    /// <summary>
    /// Goes straight to the JSON loader without detection and leaves FileFormat unchanged.
    /// </summary>
    public void LoadFromJson(string json) { ((IJsonSerializable)this).LoadFromJson(json); }

    /// <summary>
    /// Goes straight to the XML loader without detection and leaves FileFormat unchanged.
    /// </summary>
    public void LoadFromXml(XmlNode xml) { ((IXmlSerializable)this).LoadFromXml(xml); }

    public void SaveToFile(string filename)
    {
      switch (fFileFormat)
      {
        case SerializableFormat.Json: ((IJsonSerializable)this).SaveToFile(filename); break;
        case SerializableFormat.Xml: ((IXmlSerializable)this).SaveToFile(filename); break;
      }
    }

    public void SaveToStream(Stream stream)
    {
      switch (fFileFormat)
      {
        case SerializableFormat.Json: ((IJsonSerializable)this).SaveToStream(stream); break;
        case SerializableFormat.Xml: ((IXmlSerializable)this).SaveToStream(stream); break;
      }
    }

    public string SaveToString()
    {
      using (MemoryStream ms = new MemoryStream())
      {
        switch (fFileFormat)
        {
          case SerializableFormat.Json: ((IJsonSerializable)this).SaveToStream(ms); break;
          case SerializableFormat.Xml: ((IXmlSerializable)this).SaveToStream(ms); break;
        }
        // Rewinds after writing so the reader starts at the first byte. StreamReader decodes as
        // UTF-8 unless it finds a byte order mark.
        ms.Position = 0;
        using (System.IO.StreamReader sr = new System.IO.StreamReader(ms))
        {
          return sr.ReadToEnd();
        }
      }
    }

    /// <summary>
    /// Turns the interface's out parameter into a return value.
    /// </summary>
    public string SaveToJson() { string rv; ((IJsonSerializable)this).SaveToJson(out rv); return rv; }

    public void SaveToXml(XmlNode xml) { ((IXmlSerializable)this).SaveToXml(xml); }

    #region IXmlSerializable Members

    /// <summary>
    /// The explicit members forward to the XML helper, and the public methods reach them by casting
    /// this to the interface.
    /// </summary>
    void IXmlSerializable.LoadFromXml(XmlNode xml) { XmlSerialization.LoadFromXml(xml); }

    void IXmlSerializable.LoadFromFile(string filename) { XmlSerialization.LoadFromFile(filename); }

    void IXmlSerializable.LoadFromStream(Stream stream) { XmlSerialization.LoadFromStream(stream); }

    void IXmlSerializable.SaveToXml(XmlNode xml) { XmlSerialization.SaveToXml(xml); }
    
    void IXmlSerializable.SaveToFile(string filename) { XmlSerialization.SaveToFile(filename); }

    void IXmlSerializable.SaveToStream(Stream stream) { XmlSerialization.SaveToStream(stream); }

    #endregion

    #region IJsonSerializable Members

    /// <summary>
    /// Each member forwards to the JSON helper.
    /// </summary>
    void IJsonSerializable.LoadFromJson(string json) { JsonSerialization.LoadFromJson(json); }

    void IJsonSerializable.LoadFromFile(string filename) { JsonSerialization.LoadFromFile(filename); }

    void IJsonSerializable.LoadFromStream(Stream stream) { JsonSerialization.LoadFromStream(stream); }

    void IJsonSerializable.SaveToJson(out string json) { JsonSerialization.SaveToJson(out json); }

    void IJsonSerializable.SaveToFile(string filename) { JsonSerialization.SaveToFile(filename); }

    void IJsonSerializable.SaveToStream(Stream stream) { JsonSerialization.SaveToStream(stream); }

    #endregion
  }
}
