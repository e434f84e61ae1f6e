using System;
using System.IO;
using BranoMex.DataAbstract.Delphi;
using BranoMex.DataAbstract.Schema;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  public class ValueStreamTests
  {
    [Fact]
    public void TaggedValuesAreWrittenAndReadBack()
    {
      var stream = new MemoryStream();
      var writer = new DelphiStreamWriter(stream);
      var date = new DateTime(2021, 5, 6, 7, 8, 9);
      writer.WriteVariant(123456, DataType.Integer);
      writer.WriteVariant(-5000000000L, DataType.LargeInt);
      writer.WriteVariant("text", DataType.String);
      writer.WriteVariant(new string('x', 300), DataType.Memo);
      writer.WriteVariant(-1234.5678e-3, DataType.Float);
      writer.WriteVariant(12.3456m, DataType.Currency);
      writer.WriteVariant(date, DataType.DateTime);
      writer.WriteVariant(true, DataType.Boolean);
      writer.WriteVariant(new byte[] { 9, 8, 7 }, DataType.Blob);
      writer.WriteVariant(987654.321m, DataType.Decimal);
      writer.WriteVariant(null, DataType.String);

      stream.Position = 0;
      var reader = new DelphiStreamReader(stream);
      Assert.Equal(123456, reader.ReadVariant(DataType.Integer));
      Assert.Equal(-5000000000L, reader.ReadVariant(DataType.LargeInt));
      Assert.Equal("text", reader.ReadVariant(DataType.String));
      Assert.Equal(new string('x', 300), reader.ReadVariant(DataType.Memo));
      Assert.Equal(-1234.5678e-3, reader.ReadVariant(DataType.Float));
      Assert.Equal(12.3456m, reader.ReadVariant(DataType.Currency));
      Assert.Equal(date, reader.ReadVariant(DataType.DateTime));
      Assert.Equal(true, reader.ReadVariant(DataType.Boolean));
      Assert.Equal(new byte[] { 9, 8, 7 }, reader.ReadVariant(DataType.Blob));
      Assert.Equal(987654.321m, reader.ReadVariant(DataType.Decimal));
      Assert.Null(reader.ReadVariant(DataType.String));
      Assert.Equal(stream.Length, stream.Position);
    }

    [Fact]
    public void ExtendedValuesKeepTheirDoubleValue()
    {
      foreach (double value in new[] { 0.0, 1.0, -2.5, Math.PI, 1e300, -4.9e-324, double.MaxValue })
        Assert.Equal(value, DelphiStreamBase.ExtendedAsBytesToDouble(DelphiStreamBase.DoubleToBytesInExtendedFormat(value)));
      // 1.0 is mantissa 0x8000000000000000 with exponent 16383.
      Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0x80, 0xFF, 0x3F }, DelphiStreamBase.DoubleToBytesInExtendedFormat(1.0));

      var stream = new MemoryStream();
      var writer = new Bin2DelphiStreamWriter(stream);
      writer.WriteVariant(Math.E, DataType.Double);
      writer.WriteVariant("wide \u00e9", DataType.WideString);
      writer.WriteVariant(Guid.Empty, DataType.Guid);
      stream.Position = 0;
      var reader = new Bin2DelphiStreamReader(stream);
      Assert.Equal(Math.E, reader.ReadVariant(DataType.Double));
      Assert.Equal("wide \u00e9", reader.ReadVariant(DataType.WideString));
      Assert.Equal(Guid.Empty, reader.ReadVariant(DataType.Guid));
    }

    [Fact]
    public void UnsignedValuesAboveInt32MaxValueAreReadBackUnsigned()
    {
      var stream = new MemoryStream();
      new Bin2DelphiStreamWriter(stream).WriteVariant(3000000000u, DataType.UInt32);
      stream.Position = 0;
      Assert.Equal(3000000000u, new Bin2DelphiStreamReader(stream).ReadVariant(DataType.UInt32));

      stream = new MemoryStream();
      var writer = new DelphiStreamWriter(stream);
      writer.WriteVariant(3000000000u, DataType.Cardinal);
      writer.WriteVariant(null, DataType.Cardinal);
      stream.Position = 0;
      var reader = new DelphiStreamReader(stream);
      Assert.Equal(3000000000u, reader.ReadVariant(DataType.Cardinal));
      Assert.Null(reader.ReadVariant(DataType.Cardinal));
    }
  }
}
