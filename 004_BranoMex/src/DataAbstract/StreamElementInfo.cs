namespace BranoMex.DataAbstract
{
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using BranoMex.DataAbstract.Schema;

  /// <summary>
  /// One table or delta held in a data packet. Its key is "t#" or "d#" followed by the lower-cased
  /// name, so a table and a delta of the same name do not collide.
  /// </summary>
  public abstract class StreamElementInfo
  {
    private readonly string fName;
    private readonly StreamElementType fElementType;

    protected StreamElementInfo(string name, StreamElementType elementType)
    {
      fName = name;
      fElementType = elementType;
    }

    public string Name { get { return fName; } }
    public StreamElementType ElementType { get { return fElementType; } }

    public string Key
    {
      get { return MakeKey(fName, fElementType); }
    }

    public static string MakeKey(string name, StreamElementType elementType)
    {
      return ((elementType == StreamElementType.Delta ? "d#" : "t#") + name).ToLower(CultureInfo.InvariantCulture);
    }

    public abstract void Write(Bin2StreamWriter writer);
  }

  /// <summary>
  /// Entry of a Bin2 packet's element table: name, element type and the Int32 offset where the
  /// element starts.
  /// </summary>
  public class Bin2ElementInfo : StreamElementInfo
  {
    private readonly long fOffset;
    private readonly object fTag;

    public Bin2ElementInfo(Bin2StreamReader reader, object tag)
      : this(reader.ReadNullableString(), (StreamElementType)reader.ReadInt32(), reader.ReadInt32(), tag)
    {
    }

    public Bin2ElementInfo(string name, StreamElementType elementType, long offset, object tag)
      : base(name, elementType)
    {
      fOffset = offset;
      fTag = tag;
    }

    public long Offset { get { return fOffset; } }
    public object Tag { get { return fTag; } }

    public override void Write(Bin2StreamWriter writer)
    {
      writer.WriteNullableString(Name);
      writer.WriteInt32((int)ElementType);
      writer.WriteInt32((int)fOffset);
    }
  }

  /// <summary>
  /// A streamed field: name, type, size and the index of the column it maps to.
  /// </summary>
  public class FieldInfo
  {
    public string FieldName { get; set; }
    public DataType FieldDataType { get; set; }
    public int FieldSize { get; set; }
    public int MapToFieldIndex { get; set; }
  }

  /// <summary>
  /// Base of the packet readers and writers: a stream with a stack of saved positions.
  /// </summary>
  public abstract class DataStream
  {
    private readonly Stream fStream;
    private readonly Stack<long> fPositions = new Stack<long>();

    protected DataStream(Stream stream)
    {
      fStream = stream;
    }

    public Stream Stream { get { return fStream; } }

    public long Position
    {
      get { return fStream.Position; }
      set { fStream.Position = value; }
    }

    public void SavePosition()
    {
      fPositions.Push(fStream.Position);
    }

    public void RestorePosition()
    {
      if (fPositions.Count == 0)
        throw new DAException("No positions saved");
      fStream.Position = fPositions.Pop();
    }
  }
}
