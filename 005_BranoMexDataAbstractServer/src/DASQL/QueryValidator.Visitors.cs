/*
 * Walks a parsed query and binds it to the service schema. Within each SELECT, the FROM tables are
 * resolved first, each getting a statement, an internal alias when needed, and any server or
 * schema filters. Select items, WHERE, GROUP BY and HAVING are then checked, with every column
 * reference resolved by InternalValidateField against the tables gathered so far. Gathered filters
 * are merged into WHERE before WHERE is visited, and asterisk items are replaced by explicit
 * columns at the end. Each SELECT pushes its own filter list, and union sides run against
 * swapped-out table state so their tables stay separate.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
 using System;
 using System.Collections.Generic;
 using BranoMex.DataAbstract.Expressions;
 using BranoMex.DataAbstract.Schema;

 /// <summary>
 /// The Visitor implementation for the query validator. 
 /// </summary>
 public partial class QueryValidator
 {
  /// <summary>
  /// Visits the Select expression.
  /// </summary>
  /// <param name="query">The query.</param>
  protected override void VisitSelect(SelectExpression query)
  {
   // Paired with the pops below; GatherDynamicWhere adds to the list on top, so filters land on
   // the SELECT whose FROM names the table.
   _queryStack.Push(query);
   _dynamicWhereStack.Push(new List<string>());

   if (query.From != null)
   {
    foreach (TableReferenceElement table in query.From)
    {
     VisitTableReference(table);
    }
   }

   if (query.Items != null)
   {
    foreach (var item in query.Items)
    {
     this.VisitSelectItem(item);
    }
   }
   // We visited other parts first so we can access Dynamic Where from inside subqueries
   List<string> dynamicWhere = _dynamicWhereStack.Peek();
   if (dynamicWhere.Count > 0 && dynamicWhere != null)
   {
    foreach (string whereData in dynamicWhere)
    {
     if (String.IsNullOrEmpty(whereData))
      continue;

     // Each entry is the XML of one table's filters; it is parsed back and combined into the
     // existing condition, creating a WHERE clause when the query had none.
     WhereExpression dynamicWhereExpression = WhereExpression.FromString(whereData);
     if (query.WhereClause == null)
      query.WhereClause = new WhereClauseElement();
     query.WhereClause.Condition = DynamicWhereTranslator.Combine(query.WhereClause.Condition, dynamicWhereExpression);
    }
   }

   if (query.WhereClause != null)
   {
    // Visited after the merge, so identifiers inside the injected filters are validated and bound
    // like user-written ones.
    VisitExpression(query.WhereClause.Condition);
   }

   if (query.GroupByClause != null)
   {
    VisitGroupBy(query.GroupByClause);
   }

   if (query.HavingClause != null)
   {
    VisitExpression(query.HavingClause.Condition);
   }

   _dynamicWhereStack.Pop();
   _queryStack.Pop();
   // Asterisks are collected first because removing from Items while enumerating it would make the
   // List enumerator throw.
   var removeSelectList = new List<SelectItemElement>();
   if (query.Items != null)
   {
    foreach (var item in query.Items)
    {
     if (item is AsteriskSelectItemElement)
     {
      removeSelectList.Add(item);
     }
    }
   }

   if (removeSelectList != null)
   {
    foreach (var item in removeSelectList)
    {
     // The expanded columns are appended at the end of Items, not at the asterisk's position. For
     // "o.*" the alias is "o" and only a FROM table whose alias or table name is "o" is expanded;
     // a bare "*" expands every FROM table.
     query.Items.Remove(item);
     string alias = string.Empty;
     var asterisk = item as AsteriskSelectItemElement;
     if (asterisk.Value.Contains("."))
     {
      var values = asterisk.Value.Split('.');
      alias = values[0];
     }

     if (query.From != null)
     {
      foreach (TableReferenceElement table in query.From)
      {
       if (!String.IsNullOrEmpty(alias) && (!alias.Equals(table.Alias) && !alias.Equals((table as TableNameReferenceElement)?.TableName)))
        continue;

       this.ExpandAsterisk(table, query.Items);
      }
     }
    }
   }
  }

  /// <summary>
  /// Binds a table name to its schema table and statement, rejecting unknown tables, non-public
  /// tables when private access is off, and tables with no statement.
  /// </summary>
  protected override void VisitTableNameReference(TableNameReferenceElement table)
  {
   #region Fill Table reference
   // Get table, reject if none found
   table.SchemaTable = _schema.FindDataset(table.TableName);
   if (table.SchemaTable == null)
    throw new DASchemaException("Schema Table not found ({0})", table.TableName);

   if (!_allowPrivateAccess && !table.SchemaTable.IsPublic)
    throw new DAException("Schema Table cannot be accessed remotely ({0})", table.TableName);

   // Get sql statement for table
   if (table.SchemaTable is SchemaUnionDataTable)
   {
    table.Statement = GetInlineUnionStatement((SchemaUnionDataTable) table.SchemaTable);
   }
   else
   {
    table.Statement = GetInlineStatement(table.SchemaTable);
   }

   if (table.Statement == null)
    throw new DASchemaException("No SQL statements are defined for Schema table {0}", table.TableName);

   // If the alias is used in the query we generate an internal alias name for it.
   if (table.IsAliasRequired)
   {
    // Gives "_t0", "_t1" and so on in visiting order; the counter is not part of the saved state,
    // so numbers keep rising across union sides.
    table.Alias = "_t" + _aliasCounter;
    ++_aliasCounter;
   }
   #endregion

   // Runs after the alias is set, so filters are qualified with the internal alias; it needs a
   // list on the filter stack, which VisitSelect pushes.
   this.GatherDynamicWhere(table);
   _tables.Add(table);
  }

  /// <summary>
  /// A join yields its inner table's name and a subquery yields an empty string, so a subquery can
  /// only be matched by its alias.
  /// </summary>
  private string ExtractTableName(TableReferenceElement table)
  {
   var nameReferenceElement = table as TableNameReferenceElement;
   if (nameReferenceElement != null)
    return nameReferenceElement.TableName;

   var assocRef = table as TableJoinReferenceElement;
   if (assocRef != null)
    return ExtractTableName(assocRef.Table);
   return "";
  }

  private TableNameReferenceElement ExtractProperTableNameReference(TableReferenceElement table)
  {
   var nameReferenceElement = table as TableNameReferenceElement;
   if (nameReferenceElement != null)
    return nameReferenceElement;

   var assocRef = table as TableJoinReferenceElement;
   if (assocRef != null)
    return ExtractProperTableNameReference(assocRef.Table);

   if (table is TableSubqueryReferenceElement)
    throw new NotSupportedException("Selecting all fields(*) is not supported on subqueries");

   return null;
  }

  /// <summary>
  /// Builds the filter for one table from two sources: the before-get-data event and the schema
  /// table's DynamicWhereXML. Each is validated against the schema table and qualified with the
  /// alias or table name; when both exist they are joined with AND. The result is stored as XML in
  /// the current SELECT's list.
  /// </summary>
  private void GatherDynamicWhere(TableNameReferenceElement table)
  {
   var tableNameOrAlias = !String.IsNullOrEmpty(table.Alias) ? table.Alias : table.TableName;
   WhereExpression serverFilter = _eventsSource?.RaiseBeforeGetTableDataEvent(table.TableName);
   if (serverFilter != null)
   {
    ServiceSchema.ValidateDynamicWhere(table.SchemaTable, serverFilter);
    serverFilter.ApplyTableNameOrAlias(tableNameOrAlias);
   }

   WhereExpression staticWhere = null;
   if (!String.IsNullOrEmpty(table.SchemaTable.DynamicWhereXML))
   {
    string dynamicWhere = table.SchemaTable.DynamicWhereXML;
    staticWhere = WhereExpression.FromString(dynamicWhere);
    ServiceSchema.ValidateDynamicWhere(table.SchemaTable, staticWhere);
    staticWhere.ApplyTableNameOrAlias(tableNameOrAlias);
    dynamicWhere = staticWhere.ToXmlString();
   }

   if ((serverFilter != null || staticWhere != null))
   {
    WhereExpression finalWhereExpression;
    if (serverFilter != null && staticWhere != null)
     finalWhereExpression = WhereExpression.Combine(serverFilter, staticWhere, BranoMex.DataAbstract.Expressions.BinaryOperator.And);
    else
     finalWhereExpression = serverFilter ?? staticWhere;
    _dynamicWhereStack.Peek().Add(finalWhereExpression.ToXmlString());
   }
  }

  /// <summary>
  /// Hands the current table list and filter stack to a ValidatorState and installs empty ones, so
  /// the next visit sees only its own tables until Restore.
  /// </summary>
  private ValidatorState SaveState()
  {
   var state = new ValidatorState(this);

   _tables = new List<TableReferenceElement>();
   _dynamicWhereStack = new Stack<List<string>>();

   return state;
  }

  /// <summary>
  /// Added after its own visit so outer column references can resolve against the subquery's select
  /// list.
  /// </summary>
  protected override void VisitTableSubqueryReference(TableSubqueryReferenceElement table)
  {
   base.VisitTableSubqueryReference(table);

   _tables.Add(table);
  }

  /// <summary>
  /// Anything that is not a constant, function, CASE or subselect is taken as a field: its text is
  /// the schema field name and its Prefix the table alias.
  /// </summary>
  protected override void VisitExpressionSelectItem(ExpressionSelectItemElement item)
  {
   // If it's a constant type we only need to do the translating, no validation of attributes are required.
   if (item.Value is ValueExpression)
    return;

   if (item.Value is FunctionExpression)
   {
    this.VisitFunctionExpression((FunctionExpression)item.Value);
    return;
   }

   if (item.Value is CaseConditionalExpression)
   {
    VisitExpression((CaseConditionalExpression)item.Value);
    return;
   }

   if (item.Value is SelectExpression)
   {
    VisitExpression((SelectExpression)item.Value);
    return;
   }


   // Validate the identifier
   ValidatedFieldInfo fieldInfo = new ValidatedFieldInfo()
   {
    SchemaFieldName = item.Value.ToString(),
    TableAlias = item.Prefix
   };

   this.InternalValidateField(fieldInfo);

   item.SchemaField = fieldInfo.SchemaField;
   item.TableReference = fieldInfo.TableReference;
   item.DatabaseFieldName = fieldInfo.DatabaseFieldName;
  }

  /// <summary>
  /// Both sides start from an empty table list and filter stack, and the outer state is put back
  /// after each, so neither side's tables are visible to the other or to the enclosing query.
  /// </summary>
  protected override void VisitUnion(UnionSelectExpression query)
  {
   // Store current validator state (table, etc)
   var state = SaveState();

   // Visit the left query
   Visit(query.Left);

   // Restore state, visit right query, and discard new state
   state.Restore();

   state = SaveState();
   Visit(query.Right);
   state.Restore();
  }

  protected override void VisitCaseConditionalExpression(CaseConditionalExpression expression)
  {
   if (expression.Conditions != null)
   {
    foreach (ConditionalExpression caseCondition in expression.Conditions)
    {
     this.VisitExpression(caseCondition.Condition);
     this.VisitExpression(caseCondition.Value);
    }
   }

   if (expression.DefaultValue != null)
    this.VisitExpression(expression.DefaultValue);
  }

  protected override void VisitIdentifierExpression(IdentifierExpression expression)
  {
   // Validate the key column
   var tablePrefix = expression.Prefix;
   var identifier = expression.Identifier;

   // Modern editor can specify tableordernamealias.tablefieldname as key column. Rip off the unnecessary parts.
   if (identifier.Contains('.'))
   {
    // For "Orders.OrderID" this gives identifier "OrderID" and prefix "Orders"; for "a.b.c" only
    // the last two parts are kept, giving "c" with prefix "b".
    string[] columnParts = identifier.Split('.');
    identifier = columnParts[columnParts.Length - 1];
    tablePrefix = columnParts[columnParts.Length - 1 - 1];
   }

   ValidatedFieldInfo keyColumnInfo = new ValidatedFieldInfo()
   {
    SchemaFieldName = identifier,
    TableAlias = tablePrefix
   };

   this.InternalValidateField(keyColumnInfo);

   expression.SchemaField = keyColumnInfo.SchemaField;
   expression.TableReference = keyColumnInfo.TableReference;
   expression.DatabaseFieldName = keyColumnInfo.DatabaseFieldName;
  }

  protected override void VisitSortSpecification(SortSpecificationElement sortSpecification)
  {
   // Sorts without a key column are left unvalidated.
   if (sortSpecification.KeyColumn == null)
    return;

   // Validate the key column
   string prefix = null;
   string fieldName = sortSpecification.KeyColumn.Name;

   // Modern editor can specify tableordernamealias.tablefieldname as key column. Rip off the unnecessary parts.
   if (fieldName.Contains('.'))
   {
    string[] columnParts = fieldName.Split('.');
    fieldName = columnParts[columnParts.Length - 1];
    prefix = columnParts[columnParts.Length - 1 - 1];
   }

   ValidatedFieldInfo keyColumnInfo = new ValidatedFieldInfo()
   {
    SchemaFieldName = fieldName,
    TableAlias = prefix
   };

   this.InternalValidateField(keyColumnInfo);
   // Only the database name and table are copied back; the schema field is not stored on the sort.
   sortSpecification.DatabaseFieldName = keyColumnInfo.DatabaseFieldName;
   sortSpecification.TableReference = keyColumnInfo.TableReference;
  }

  protected override void VisitUnaryExpression(UnaryExpression expression)
  {
   this.VisitExpression(expression.Value);
  }

  protected override void VisitFunctionExpression(FunctionExpression expression)
  {
   // Function arguments are checked too: the main value, plus start and length for SUBSTRING and
   // the replacement value for COALESCE.
   this.VisitExpression(expression.Value);

   if (expression is SubstringFunctionExpression)
   {
    var subStr = (SubstringFunctionExpression)expression;
    VisitExpression(subStr.StartPos);
    VisitExpression(subStr.Length);
   }

   if (expression is CoalesceFunctionExpression)
   {
    var coalesce = (CoalesceFunctionExpression) expression;
    VisitExpression(coalesce.ReplacementValue);
   }
  }

  protected override void VisitBetweenExpression(BetweenExpression expression)
  {
   this.VisitExpression(expression.Value);
   this.VisitExpression(expression.Lower);
   this.VisitExpression(expression.Upper);
  }

  protected override void VisitValueListExpression(ValueListExpression expression)
  {
   if (expression.Items != null)
   {
    foreach (Expression expr in expression.Items)
    {
     this.VisitExpression(expr);
    }
   }
  }
 }
}
