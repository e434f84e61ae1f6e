/*
 * Runs a parsed DA SQL select against a database connection and loads the returned rows into a
 * DataTable. Process hands a SelectAction to VisitSelect. VisitSelect first has the action build
 * its result columns from the query's first-level select items. It then generates
 * provider-specific SQL, binds the request parameters, executes a reader and copies up to
 * MaxRecords rows into the action's ResultTable. SelectAction derives each column's schema field
 * from its select expression and relaxes key, required and auto-increment rules when the query
 * joins, nests or unions sources. It also renames clashing column names. The connection and
 * request must be assigned before Process is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.DASQL;
using BranoMex.DataAbstract.Server.DASQL;
using BranoMex.DataAbstract.Server.SqlQueryGenerator;
using BranoMex.SDK.Helpers;
using DAException = BranoMex.DataAbstract.DAException;

namespace BranoMex.DataAbstract.Server.DASQL
{
  public sealed class QueryProcessor
  {
    #region Private fields

    private SelectRequest _request;
    private IAbstractConnection _connection;
    /// <summary>
    /// -1 means no limit; 0 or any other negative value loads no rows, because the read loop
    /// requires recordCount to stay below it.
    /// </summary>
    private int _maxRecords;

    #endregion

    #region Private methods

    /// <summary>
    /// Builds the result columns before running the command, so the column set follows the same
    /// first-level select items that the row loop reads by position.
    /// </summary>
    protected void VisitSelect(SelectAction action)
    {
      action.SetupResultTable();

      // SQL text is produced for the connection's database profile, so one query tree yields
      // dialect-specific SQL.
      var queryGenerator = QueryGeneratorFactory.Create(_connection.DatabaseProfile);
      string sql = queryGenerator.GenerateSql(action.Query);

      using (IDbCommand cmd = _connection.NewCommand(sql, CommandType.Text))
      {
        // Parameters referenced in the query are bound first, in the order the extractor returns
        // them; names are matched against request parameters ordinally, so case must agree
        // exactly.
        var dasqlParams = ParameterExtractor.ExtractParams(action.Query);
        Dictionary<string,int> addedParamsNames = new Dictionary<string, int>();

        foreach (ParameterExpression dasqlParam in dasqlParams)
        {
          // A name used several times in the query is bound only on its first occurrence.
          if (addedParamsNames.ContainsKey(dasqlParam.Identifier))
          {
            continue;
          }
          foreach (DataParameter daParam in _request.Parameters.EmptyIfNull())
          {
            if (!String.Equals(daParam.Name, dasqlParam.Identifier, StringComparison.Ordinal))
            {
              continue;
            }
            IDbDataParameter param = cmd.CreateParameter();
            param.Direction = ParameterDirection.Input;
            param.ParameterName = daParam.Name;
            param.Value = daParam.Value;
            cmd.Parameters.Add(param);

            addedParamsNames.Add(daParam.Name, 1);
          }
        }

        // Request parameters the query never references are still added, after the referenced
        // ones, so every request value reaches the command.
        foreach (DataParameter param in _request.Parameters.EmptyIfNull())
        {
          if (addedParamsNames.ContainsKey(param.Name))
          {
            continue;
          }
          IDbDataParameter cmdParam = cmd.CreateParameter();
          cmdParam.Direction = ParameterDirection.Input;
          cmdParam.ParameterName = param.Name;
          cmdParam.Value = param.Value;
          cmd.Parameters.Add(cmdParam);
        }

        // Rearrange parameters if required by DBMS
        _connection.RearrangeCommandParameters(cmd);

        //SUGAR: Call BeforeExecutingGetDataReader
        if (BeforeExecutingGetDataReader != null)
        {
          // Handlers receive the fully prepared command after rearrangement and just before
          // execution; the sender passed is null.
          BeforeExecutingGetDataReaderEventArgs args = new BeforeExecutingGetDataReaderEventArgs(cmd);
          BeforeExecutingGetDataReader(null, args);
        }

        // Per-item flags are computed once so the row loop does no schema lookups per value; items
        // that are not expression items get no value and load null.
        int selectItemsCount = action.Items.Count;
        var selectItemHasValue = new bool[selectItemsCount];
        var selectItemIsXML = new bool[selectItemsCount];
        var selectItemIsDateTime = new bool[selectItemsCount];
        bool resultTableContainsXML = false;
        bool resultTableContainsDate = false;
        for (int j = 0; j < selectItemsCount; j++)
        {
          var expressionItem = action.Items[(j)] as ExpressionSelectItemElement;
          if (expressionItem != null)
          {
            selectItemHasValue[j] = true;
            selectItemIsXML[j] = expressionItem.SchemaField != null && expressionItem.SchemaField.DataType == DataType.Xml;
            // The table-wide flag stays true once any item is XML, and the same pattern is used
            // for DateTime below.
            resultTableContainsXML = resultTableContainsXML ? true : selectItemIsXML[j];

            selectItemIsDateTime[j] = expressionItem.SchemaField != null && expressionItem.SchemaField.DataType == DataType.DateTime;
            resultTableContainsDate = resultTableContainsDate ? true : selectItemIsDateTime[j];
          }
          else
          {
            selectItemHasValue[j] = false;
            selectItemIsXML[j] = false;
            selectItemIsDateTime[j] = false;
          }
        }

        DataTable resultTable = action.ResultTable;
        // BeginLoadData turns off notifications, index upkeep and constraint checks while rows are
        // added; EndLoadData turns them back on.
        resultTable.BeginLoadData();
        {
          using (IDataReader reader = cmd.ExecuteReader())
          {
            int recordCount = 0;
            var loadedRow = new object[selectItemsCount];
            // With a limit of -1 every row is loaded; with a limit of 3 the loop stops once
            // recordCount reaches 3.
            while (reader.Read() && (_maxRecords == -1 || recordCount < _maxRecords))
            {
              for (int i = 0; i < selectItemsCount; i++)
              {
                // Values are read by item position, so the generated SQL must emit its columns in
                // select-item order; a SQL NULL arrives as DBNull.Value rather than null and
                // passes through unchanged.
                object value = selectItemHasValue[i] ? reader[i] : null;

                if ((value != null))
                {
                  if ((resultTableContainsXML && selectItemIsXML[i]))
                  {// Oracle returns XML content as string
                    // String content is parsed into an XmlDocument; malformed text makes LoadXml
                    // throw an XmlException, which ends the load.
                    if (value is string)
                    {
                      XmlDocument xmlDoc = new XmlDocument();
                      xmlDoc.LoadXml(value as string);
                      value = xmlDoc;
                    }
                  }
                  else
                  {
                    if (resultTableContainsDate && selectItemIsDateTime[i])
                    {
                      if (value is TimeSpan)
                      {
                        // A TimeSpan read for a DateTime column becomes a DateTime with the same
                        // tick count, so 1 hour 30 minutes becomes DateTime.MinValue plus 1 hour
                        // 30 minutes.
                        value = new DateTime(((TimeSpan)value).Ticks);
                      }
                    }
                  }
                }

                // loadedRow is reused for every record; Rows.Add copies its values into a new
                // DataRow, so overwriting the array for the next record leaves earlier rows
                // intact.
                loadedRow[i] = value;
              }

              resultTable.Rows.Add(loadedRow);
              recordCount++;
            }
          }
        }
        resultTable.EndLoadData();
      }
    }

    protected void Visit(SelectAction action)
    {
      VisitSelect(action);
    }

    #endregion

    #region Public ctors

    /// <summary>
    /// Leaves connection and request null and the limit at -1; Connection and SelectRequest must be
    /// assigned before Process, as VisitSelect dereferences both.
    /// </summary>
    public QueryProcessor()
      : this(null, null, -1)
    {
    }

    public QueryProcessor(IAbstractConnection connection, SelectRequest selectRequest, int maxRecords)
    {
      _connection = connection;
      _request = selectRequest;
      _maxRecords = maxRecords;
    }

    #endregion

    #region Public properties

    public SelectRequest SelectRequest
    {
      get { return _request; }
      set { _request = value; }
    }
    public IAbstractConnection Connection
    {
      get { return _connection; }
      set { _connection = value; }
    }
    public int MaxRecords
    {
      get { return _maxRecords; }
      set { _maxRecords = value; }
    }

    /// <summary>
    /// Raised from VisitSelect with a null sender and the ready command, letting handlers adjust it
    /// before ExecuteReader.
    /// </summary>
    public event BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReader;

    #endregion

    #region Public methods

    /// <summary>
    /// Passes the action through Visit to VisitSelect with no further checks.
    /// </summary>
    public void Process(SelectAction action)
    {
      Visit(action);
    }

    #endregion
  }

  #region Action Execution

  /// <summary>
  /// Holds one DA SQL query and the DataTable its rows go into; SetupResultTable must run before
  /// rows are added so the columns exist.
  /// </summary>
  public sealed class SelectAction
  {
    private int _fieldCounter;
    private readonly DataTable _resultTable;
    private QueryExpression _query;

    /// <summary>
    /// List of Select Items of first level of query
    /// </summary>
    public List<SelectItemElement> Items
    {
      get { return SelectAction.GetFirstLevelItems(_query); }
    }

    private SchemaField GetSchemaFieldForExpression(ExpressionSelectItemElement expression)
    {
      if (expression.SchemaField != null)
      {
        return expression.SchemaField.Clone() as SchemaField;
      }

      // @SourceTable virtual field
      var identifierExpression = expression.Value as IdentifierExpression;
      if (identifierExpression != null && identifierExpression.Identifier == "@SourceTable")
      {
        return new SchemaField("@SourceTable", DataType.Integer, 0, BlobType.Unknown);
      }

      DataType expDataType = DataType.Unknown;
      bool isAgg = false;
      Expression nestedExpression = null;
      SchemaField field;

      if (expression.Value is SelectExpression) // Subquery
      {
        // A scalar subquery column is always typed Float, whatever the subquery returns.
        return new SchemaField(this.GetUniqueFieldName("Subquery"), DataType.Float, 0, BlobType.Unknown);
      }

      ValueExpression valueExpression = expression.Value as ValueExpression;
      if (valueExpression != null) // Value expression == NULL
      {
        // Only the NULL literal is accepted as a bare value; any other literal throws.
        if (valueExpression.Type != ValueType.Null)
        {
          throw new DAException("DA SQL query cannot be processed. Unsupported statement: " + expression.ToString());
        }

        if (String.IsNullOrEmpty(expression.Alias))
        {
          // The generated alias is written back onto the expression, so the item keeps this name
          // in later calls.
          expression.Alias = GetUniqueFieldName("NullField");
        }

        return new SchemaField(expression.Alias, DataType.Integer, 0, BlobType.Unknown);
      }

      CaseConditionalExpression caseExpression = expression.Value as CaseConditionalExpression;
      if ((caseExpression != null))
      {
        // The CASE column's type comes from the first condition's result value alone, so at least
        // one condition must exist: a field reference lends its type and size, anything else
        // yields Integer.
        Expression expressionDataTypeExpression = caseExpression.Conditions[0].Value;
        SchemaField conditionalFiled = new SchemaField();
        conditionalFiled.Name = GetUniqueFieldName("Conditional");
        IdentifierExpression identifierExpression_ = expressionDataTypeExpression as IdentifierExpression;
        if (identifierExpression_ != null)
        {
          conditionalFiled.DataType = identifierExpression_.SchemaField.DataType;
          conditionalFiled.Size = identifierExpression_.SchemaField.Size;
          return conditionalFiled;
        }
        else
        {
          conditionalFiled.DataType = DataType.Integer;
          return conditionalFiled;
        }

      }

      // Recognize set function expressions
      FunctionExpression functionExpression = expression.Value as FunctionExpression;
      if (functionExpression != null)
      {
        SetFunctionExpression setFunctionExpression = expression.Value as SetFunctionExpression;
        if (setFunctionExpression != null)
        {
          // COUNT kinds map to Integer and AVG kinds to Float; other set functions leave the type
          // Unknown so the argument's own type is kept.
          switch (setFunctionExpression.Kind)
          {
            case SetFunctionKind.Count:
            case SetFunctionKind.CountAll:
            case SetFunctionKind.CountDistinct:
              expDataType = DataType.Integer;
              break;
            case SetFunctionKind.Avg:
            case SetFunctionKind.AvgAll:
            case SetFunctionKind.AvgDistinct:
              expDataType = DataType.Float;
              break;
          }

          isAgg = true;
        }

        // Only the function's argument is examined further; a non-set function over a field
        // reference takes that field's schema unchanged.
        nestedExpression = functionExpression.Value;
      }


      IdentifierExpression nestedFieldExpr = nestedExpression as IdentifierExpression;
      if (nestedFieldExpr != null) // If expression is a reference to a table field
      {
        // Examples: COUNT over a LargeInt field stays LargeInt and over a String field becomes
        // Integer; AVG over Decimal stays Decimal and over Integer becomes Float; SUM over Decimal
        // keeps Decimal.
        field = (SchemaField)nestedFieldExpr.SchemaField.Clone();

        // COUNT must always return integer type
        if (expDataType == DataType.Integer && field.DataType != DataType.LargeInt)
        {
          field.DataType = DataType.Integer;
        }
        // AVG must always return float type
        else if (expDataType == DataType.Float && field.DataType != DataType.Decimal)
        {
          field.DataType = DataType.Float;
        }

        return field;
      }
      else if (!isAgg)
      {
        // Reached for non-aggregate functions whose argument is not a field reference and for any
        // other expression kind.
        throw new DAException("DA SQL query cannot be processed. Unsupported statement: " + expression.ToString());
      }

      // Various aggregate functions
      field = new SchemaField();
      field.Name = GetUniqueFieldName("Aggregate");
      // Aggregates over computed arguments default to Float unless COUNT or AVG fixed the type, so
      // SUM over a computed value is Float and COUNT over one is Integer.
      field.DataType = (expDataType == DataType.Unknown) ? DataType.Float : expDataType;

      return field;
    }

    /// <summary>
    /// Returns baseName unchanged while _fieldCounter is zero; otherwise it appends the counter and
    /// increments it, so a counter of 2 turns Aggregate into Aggregate2.
    /// </summary>
    private string GetUniqueFieldName(string baseName)
    {
      if (_fieldCounter == 0)
      {
        return baseName;
      }

      baseName += _fieldCounter;
      _fieldCounter++;

      return baseName;
    }

    /// <summary>
    /// Clears the key and required flags and turns auto-increment types into their plain integer
    /// types, so a result column no longer carries the source field's identity rules.
    /// </summary>
    private void RelaxFieldConstraints(SchemaField field)
    {
      field.InPrimaryKey = false;
      field.Required = false;

      if (field.DataType == DataType.AutoInc)
      {
        field.DataType = DataType.Integer;
      }
      else if (field.DataType == DataType.LargeAutoInc)
      {
        field.DataType = DataType.LargeInt;
      }
    }

    /// <summary>
    /// Produces the next candidate name by bumping a trailing _number suffix: Name becomes Name_0,
    /// Name_0 becomes Name_1, and Sum_Price becomes Sum_Price_1 because Price is not a number; an
    /// underscore at position 0 is ignored, so _x becomes _x_0.
    /// </summary>
    private static string ResolveFieldNameCoincidence(string fieldName)
    {
      string ordinalStr = "";

      int ordinal = 0;
      string name = fieldName;

      int posUnderline = name.LastIndexOf("_", StringComparison.Ordinal);
      if (posUnderline > 0)
      {
        ordinalStr = name.Substring(posUnderline + 1);
        if (Int32.TryParse(ordinalStr, out ordinal))
        {
          name = name.Substring(0, posUnderline);
        }

        ordinal++;
      }

      return name + "_" + ordinal;
    }

    public SelectAction(QueryExpression source)
    {
      _resultTable = new DataTable();
      _fieldCounter = 0;
      _query = source;
    }

    public DataTable ResultTable
    {
      get { return _resultTable; }
    }

    public QueryExpression Query
    {
      get { return _query; }
      set { _query = value; }
    }

    /// <summary>
    /// Gets list of first level SELECT items in a query
    /// </summary>
    /// <param name="query">A query expression</param>
    /// <returns>List of SELECT items</returns>
    public static List<SelectItemElement> GetFirstLevelItems(QueryExpression query)
    {
      var qSource = query as SelectExpression;
      if (qSource != null)
      {
        return qSource.Items;
      }

      var qOrderBy = query as OrderByQueryExpression;
      if (qOrderBy != null)
      {
        return GetFirstLevelItems(qOrderBy.Query);
      }

      var qUnion = query as UnionSelectExpression;
      if (qUnion != null)
      {
        // For a UNION the left branch supplies the column list.
        return GetFirstLevelItems(qUnion.Left);
      }

      // Any other query type is rejected.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Returns true when the result may combine rows from several sources: a SELECT with more than
    /// one FROM entry, a single FROM that is a subquery needing relaxation, or either branch of a
    /// UNION; a single plain table yields false.
    /// </summary>
    public static bool CheckNeedRelaxConstraint(QueryExpression query)
    {
      var qSource = query as SelectExpression;
      if (qSource != null)
      {
        if (qSource.From.Count > 1)
        {
          return true;
        }

        // With one FROM entry only a table subquery is searched further; From must hold at least
        // one entry here.
        TableSubqueryReferenceElement tableSubquery = qSource.From[0] as TableSubqueryReferenceElement;
        return tableSubquery != null && CheckNeedRelaxConstraint(tableSubquery.Query);
      }

      var qOrderBy = query as OrderByQueryExpression;
      if (qOrderBy != null)
      {
        return CheckNeedRelaxConstraint(qOrderBy.Query);
      }

      var qUnion = query as UnionSelectExpression;
      if (qUnion != null)
      {
        return CheckNeedRelaxConstraint(qUnion.Left) || CheckNeedRelaxConstraint(qUnion.Right);
      }

      throw new NotSupportedException();
    }

    public void SetupResultTable()
    {
      // Columns are cleared first, so calling this again rebuilds the table from the current
      // query.
      ResultTable.Columns.Clear();

      bool needRelaxConstraint = CheckNeedRelaxConstraint(_query);

      List<SelectItemElement> items = SelectAction.GetFirstLevelItems(_query);
      if (items != null)
      {
        foreach (var item in items)
        {
          var expressionItem = item as ExpressionSelectItemElement;
          if (expressionItem == null)
          {
            // Items that are not expression items get no column.
            continue;
          }

          // Result table
          var resColumn = this.ResultTable.Columns.Add();
          SchemaField fieldSchema = null;

          string resName;
          if (expressionItem.Value is SetFunctionExpression)
          {
            var setFnExpr = expressionItem.Value as SetFunctionExpression;
            string setFnName = setFnExpr.Kind.ToString();
            // COUNT(*)-style items become an Integer column named by alias or by kind plus _ALL,
            // for example Count_ALL when the kind is Count.
            if (setFnExpr.AsteriskValue)
            {
              resName = !string.IsNullOrEmpty(expressionItem.Alias) ? expressionItem.Alias : string.Format("{0}_ALL", setFnName);
              fieldSchema = new SchemaField(resName, DataType.Integer, 0, BlobType.Unknown);
            }
            else
            {
              fieldSchema = GetSchemaFieldForExpression(expressionItem);
              // Set-function columns are always relaxed, whether or not the query combines
              // sources.
              RelaxFieldConstraints(fieldSchema);
              // Without an alias the name combines kind and field, so Sum over Price gives
              // Sum_Price.
              resName = !string.IsNullOrEmpty(expressionItem.Alias) ? expressionItem.Alias : string.Format("{0}_{1}", setFnName, fieldSchema.Name);
            }
          }
          else
          {
            fieldSchema = GetSchemaFieldForExpression(expressionItem);
            resName = !string.IsNullOrEmpty(expressionItem.Alias) ? expressionItem.Alias : fieldSchema.Name;

            // The relaxed clone replaces the item's schema field, so later lookups such as
            // GetSchemaFieldForExpression and the row loader's type checks see the relaxed copy.
            if (needRelaxConstraint)
            {
              fieldSchema = (SchemaField)fieldSchema.Clone();
              expressionItem.SchemaField = fieldSchema;
              RelaxFieldConstraints(fieldSchema);
            }
          }

          // Clashing names are bumped until unique: with Total and Total_0 already present, Total
          // becomes Total_0 and then Total_1.
          while (ResultTable.Columns.Contains(resName))
          {
            resName = ResolveFieldNameCoincidence(resName);
          }

          // The schema field carries the result name only while it is assigned to the column, then
          // gets its source name back, because it may be the same object the select item now
          // holds.
          string realName = fieldSchema.Name;
          fieldSchema.Name = resName;
          fieldSchema.AssignToColumn(resColumn);
          fieldSchema.Name = realName;
        }
      }
    }
  }

  #endregion
}
