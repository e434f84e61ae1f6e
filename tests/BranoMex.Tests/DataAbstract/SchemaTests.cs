using System.IO;
using BranoMex.Common.Xml;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK;
using Xunit;
using SchemaModel = BranoMex.DataAbstract.Schema.Schema;

namespace BranoMex.Tests.DataAbstract
{
  public class SchemaTests
  {
    static SchemaModel MakeSchema()
    {
      var schema = new SchemaModel { Version = "1.0" };
      var customers = new SchemaDataTable("Customers") { Description = "People" };
      var id = customers.Fields.Add("Id");
      id.DataType = DataType.AutoInc;
      id.InPrimaryKey = true;
      customers.Fields.Add(new SchemaField("Name", DataType.WideString, 50) { Required = true });
      customers.Fields.Add(new SchemaField("Photo", DataType.Blob, 0, BlobType.Blob) { LogChanges = false });
      customers.Parameters.Add("MinId").DataType = DataType.Integer;
      var statement = new SchemaSQLStatement { Connection = "Main", SQL = "SELECT ID, NAME FROM CUSTOMERS WHERE ID > :MinId", StatementType = StatementType.SQL, TargetTable = "CUSTOMERS", Default = true };
      statement.ColumnMappings.Add("Id", "ID", "ID");
      statement.ColumnMappings.Add("Name", "NAME", "NAME");
      customers.Statements.Add(statement);
      customers.BusinessRulesClient.Script = "function beforePost(row) {}";
      schema.DataTables.Add(customers);

      var command = new SchemaCommand("DeleteCustomer");
      var parameter = command.Parameters.Add("Id");
      parameter.DataType = DataType.Integer;
      parameter.Direction = ParameterDirection.InOut;
      command.Statements.Add(new SchemaSQLStatement { Connection = "Main", SQL = "DELETE FROM CUSTOMERS WHERE ID = :Id", StatementType = StatementType.SQL });
      schema.Commands.Add(command);

      var union = new SchemaUnionDataTable("AllPeople") { DefaultSourceTable = "Customers" };
      union.Fields.Add("Name").DataType = DataType.WideString;
      var source = new SchemaUnionSourceTable("Customers");
      source.ColumnMappings.Add("Name", "Name", "Name");
      union.SourceTables.Add(source);
      schema.UnionDataTables.Add(union);

      var join = new SchemaJoinDataTable("CustomerOrders") { MasterTable = "Customers" };
      var joined = new SchemaJoinSourceTable("Orders") { JoinType = JoinTypes.Inner };
      joined.JoinConditions.Add(new JoinCondition { FromTableName = "Customers", FromFieldName = "Id", ToTableName = "Orders", ToFieldName = "CustomerId" });
      join.JoinSourceTables.Add(joined);
      schema.JoinDataTables.Add(join);

      schema.Relationships.Add(new SchemaRelationship("CustomerOrders") { MasterDataTableName = "Customers", MasterFields = "Id", DetailDataTableName = "Orders", DetailFields = "CustomerId" });
      return schema;
    }

    static void AssertSameSchema(SchemaModel expected, SchemaModel actual)
    {
      Assert.Equal(expected.Version, actual.Version);
      var customers = actual.FindDataset("customers");
      Assert.Equal("People", customers.Description);
      Assert.Equal(new[] { "Id", "Name", "Photo" }, System.Array.ConvertAll(customers.Fields.GetAllFields(), f => f.Name));
      Assert.Equal(DataType.AutoInc, customers.Fields["Id"].DataType);
      Assert.True(customers.Fields["Id"].InPrimaryKey);
      Assert.Equal(50, customers.Fields["Name"].Size);
      Assert.True(customers.Fields["Name"].Required);
      Assert.Equal(BlobType.Blob, customers.Fields["Photo"].BlobType);
      Assert.False(customers.Fields["Photo"].LogChanges);
      Assert.Equal(DataType.Integer, customers.Parameters["MinId"].DataType);
      Assert.Equal(expected.DataTables[0].Statements[0].SQL, customers.Statements[0].SQL);
      Assert.True(customers.Statements[0].Default);
      Assert.Equal("NAME", customers.Statements[0].ColumnMappings.FindItem("Name").SQLOrigin);
      Assert.Equal("function beforePost(row) {}", customers.BusinessRulesClient.Script);

      var command = actual.FindCommand("DeleteCustomer");
      Assert.Equal(ParameterDirection.InOut, command.Parameters["Id"].Direction);
      Assert.Equal(expected.Commands[0].Statements[0].SQL, command.Statements[0].SQL);

      var union = (SchemaUnionDataTable)actual.FindDataset("AllPeople");
      Assert.Equal("Customers", union.DefaultSourceTable);
      Assert.Equal("Name", union.SourceTables["Customers"].ColumnMappings[0].TableField);

      var join = (SchemaJoinDataTable)actual.FindDataset("CustomerOrders");
      Assert.Equal("Customers", join.MasterTable);
      Assert.Equal(JoinTypes.Inner, join.JoinSourceTables[0].JoinType);
      Assert.Equal(" INNER JOIN ON (Customers.Id = Orders.CustomerId)", join.JoinSourceTables[0].GetJoinCondition());
      Assert.Equal("CustomerId", actual.Relationships["CustomerOrders"].DetailFields);
    }

    [Fact]
    public void LeftOuterJoinConditionNamesItsSide()
    {
      var joined = new SchemaJoinSourceTable("Orders") { JoinType = JoinTypes.LeftOuter };
      Assert.Equal(" LEFT OUTER JOIN ON ()", joined.GetJoinCondition());
    }

    [Fact]
    public void SchemaFileIsReadBackWithItsTablesCommandsAndStatements()
    {
      var schema = MakeSchema();
      string file = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".daSchema");
      try
      {
        schema.SaveToFile(file);
        string text = File.ReadAllText(file);
        Assert.Contains("TDADataset", text);
        Assert.Contains("<JoinType>jtInner</JoinType>", text);
        var loaded = new SchemaModel();
        loaded.LoadFromFile(file);
        AssertSameSchema(schema, loaded);
      }
      finally
      {
        File.Delete(file);
      }
    }

    [Fact]
    public void SchemaTravelsAsJsonToo()
    {
      var schema = MakeSchema();
      schema.FileFormat = SerializableFormat.Json;
      string json = schema.SaveToString();
      Assert.StartsWith("{", json);
      var loaded = new SchemaModel();
      loaded.LoadFromString(json);
      AssertSameSchema(schema, loaded);
    }

    [Fact]
    public void DuplicateNamesAreRefused()
    {
      var schema = MakeSchema();
      Assert.ThrowsAny<System.Exception>(() => schema.DataTables.Add(new SchemaDataTable("CUSTOMERS")));
      Assert.ThrowsAny<System.Exception>(() => schema.DataTables[0].Fields["Name"].Name = "id");
    }
  }
}
