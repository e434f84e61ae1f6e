using System;
using System.Data;
using System.IO;
using System.Xml;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  public class Bin2StreamTests
  {
    static readonly DataType[] Types =
    {
      DataType.String, DataType.WideString, DataType.Memo, DataType.WideMemo, DataType.FixedChar, DataType.FixedWideChar,
      DataType.DateTime, DataType.Float, DataType.SingleFloat, DataType.Currency, DataType.Decimal,
      DataType.Integer, DataType.LargeInt, DataType.SmallInt, DataType.ShortInt, DataType.Byte, DataType.Word,
      DataType.Cardinal, DataType.LargeUInt, DataType.UInt16, DataType.UInt32, DataType.UInt64, DataType.Boolean, DataType.Guid, DataType.Blob, DataType.Xml
    };

    internal static SchemaDataTable MakeSchema()
    {
      var schema = new SchemaDataTable("Items");
      var id = schema.Fields.Add("Id");
      id.DataType = DataType.AutoInc;
      id.InPrimaryKey = true;
      foreach (var type in Types)
        schema.Fields.Add(new SchemaField("F" + type, type, type == DataType.String ? 20 : 0));
      schema.Parameters.Add("MinId").DataType = DataType.Integer;
      return schema;
    }

    static object ValueFor(DataType type, int seed)
    {
      switch (type)
      {
        case DataType.DateTime: return new DateTime(2020, 1, 2, 3, 4, 5).AddDays(seed);
        case DataType.Float: return 1.25 * seed;
        case DataType.SingleFloat: return 0.5f * seed;
        case DataType.Currency: return 12.3456m * seed;
        case DataType.Decimal: return 1234567.891m + seed;
        case DataType.Integer: return -1000 * seed;
        case DataType.LargeInt: return 5000000000L * seed;
        case DataType.SmallInt: return (short)(-7 * seed);
        case DataType.ShortInt: return (sbyte)(-3 * seed);
        case DataType.Byte: return (byte)(200 + seed);
        case DataType.Word: return (ushort)(60000 + seed);
        case DataType.Cardinal: return 3000000000u + (uint)seed;
        case DataType.LargeUInt: return 9000000000000UL + (ulong)seed;
        case DataType.UInt16: return (ushort)(40000 + seed);
        case DataType.UInt32: return 3000000000u + (uint)seed;
        case DataType.UInt64: return 9000000000000UL + (ulong)seed;
        case DataType.Boolean: return seed % 2 == 0;
        case DataType.Guid: return new Guid(seed, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11);
        case DataType.Blob: return new byte[] { 1, 2, (byte)seed, 0 };
        case DataType.Xml:
          var doc = new XmlDocument();
          doc.LoadXml("<n v=\"" + seed + "\"/>");
          return doc.DocumentElement;
        case DataType.String: case DataType.Memo: case DataType.FixedChar: return "plain " + seed;
        default: return "wide \u00e9\u4e2d " + seed;
      }
    }

    internal static DataTable MakeTable(SchemaDataTable schema)
    {
      var table = new DataTable("Items");
      DataSetUtils.ApplyDataTableSchema(table, schema);
      for (int i = 1; i <= 3; i++)
      {
        var row = table.NewRow();
        row["Id"] = i;
        foreach (var type in Types)
          row["F" + type] = ValueFor(type, i);
        table.Rows.Add(row);
      }
      table.Rows[2]["FString"] = DBNull.Value;
      table.AcceptChanges();
      return table;
    }

    internal static void MakeChanges(DataTable table)
    {
      var row = table.NewRow();
      row["Id"] = 10;
      foreach (var type in Types)
        row["F" + type] = ValueFor(type, 10);
      table.Rows.Add(row);
      table.Rows[0]["FWideString"] = "changed";
      table.Rows[0]["FInteger"] = DBNull.Value;
      table.Rows[1].Delete();
    }

    internal static void AssertSameRows(DataTable expected, DataTable actual)
    {
      Assert.Equal(expected.Rows.Count, actual.Rows.Count);
      for (int r = 0; r < expected.Rows.Count; r++)
      {
        Assert.Equal(expected.Rows[r].RowState, actual.Rows[r].RowState);
        var version = expected.Rows[r].RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
        foreach (DataColumn column in expected.Columns)
        {
          object e = expected.Rows[r][column.ColumnName, version], a = actual.Rows[r][column.ColumnName, version];
          if (e is XmlNode)
            Assert.Equal(((XmlNode)e).OuterXml, ((XmlNode)a).OuterXml);
          else
            Assert.Equal(e, a);
        }
      }
    }

    [Fact]
    public void TableAndDeltaOfEveryTypeTravelThroughABin2Packet()
    {
      var schema = MakeSchema();
      var table = MakeTable(schema);
      var original = table.Copy();
      var stream = new MemoryStream();
      var writer = new Bin2DataStreamer();
      writer.InitializeStreamer(stream, StreamerInitialization.Write);
      writer.WriteDataTable(table, schema, -1, true);
      MakeChanges(table);
      Delta written = writer.WriteDelta(table, false);
      writer.FinalizeStreamer();
      Assert.Equal(3, written.Count);

      var reader = new Bin2DataStreamer(new MemoryStream(stream.ToArray()), StreamerInitialization.Read);
      Assert.Equal(1, reader.CountElements(StreamElementType.Dataset));
      Assert.Equal(1, reader.CountElements(StreamElementType.Delta));

      var readSchema = reader.ReadDataTableSchema("items");
      Assert.Equal(schema.Fields.Count, readSchema.Fields.Count);
      for (int i = 0; i < schema.Fields.Count; i++)
      {
        Assert.Equal(schema.Fields[i].Name, readSchema.Fields[i].Name);
        Assert.Equal(schema.Fields[i].DataType, readSchema.Fields[i].DataType);
        Assert.Equal(schema.Fields[i].InPrimaryKey, readSchema.Fields[i].InPrimaryKey);
        Assert.Equal(schema.Fields[i].Size, readSchema.Fields[i].Size);
      }
      Assert.Equal("MinId", readSchema.Parameters[0].Name);

      var loaded = new DataTable("Items");
      reader.ReadDataTable("Items", loaded, true, true);
      AssertSameRows(original, loaded);

      using (IDataReader rows = reader.GetDataReader("Items"))
      {
        Assert.True(rows.Read());
        Assert.Equal(1, rows.GetInt32(rows.GetOrdinal("Id")));
        Assert.Equal("plain 1", rows["FString"]);
      }

      var delta = new Delta(loaded);
      reader.ReadDelta(delta);
      Assert.Equal(3, delta.Count);
      Assert.Equal(new[] { ChangeType.Update, ChangeType.Delete, ChangeType.Insert }, new[] { delta[0].Type, delta[1].Type, delta[2].Type });
      Assert.Equal("changed", delta[0].NewValues["FWideString"]);
      Assert.Equal(2, delta[1].OldValues["Id"]);
      Assert.Equal(ValueFor(DataType.Decimal, 10), delta[2].NewValues["FDecimal"]);

      DataAdapter.MergeTableDelta(loaded, delta, false, true);
      AssertSameRows(table, loaded);
    }

    [Fact]
    public void PacketsWithAWrongSignatureOrTableAreRefused()
    {
      Assert.Throws<DAException>(() => new Bin2DataStreamer(new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 0, 0, 0, 0 }), StreamerInitialization.Read));
      var stream = new MemoryStream();
      var writer = new Bin2DataStreamer(stream, StreamerInitialization.Write);
      writer.FinalizeStreamer();
      var reader = new Bin2DataStreamer(stream, StreamerInitialization.ReadFromBeginning);
      Assert.Throws<DAException>(() => reader.ReadDataTable("Missing", new DataTable(), true, true));
    }
  }
}
