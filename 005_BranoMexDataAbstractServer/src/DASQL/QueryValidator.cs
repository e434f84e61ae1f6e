/*
 * Replaces asterisk select items with explicit columns and resolves single field references
 * against the tables a query has gathered. Named tables expand to their schema fields, with
 * database names taken from the table's statement; subqueries expand to their own select list;
 * joins expand their inner table. InternalValidateField looks a field up table by table, searching
 * a subquery's select list when needed, and fills a ValidatedFieldInfo that callers copy back onto
 * the expression. ValidatorState lets nested queries run against fresh table state and then puts
 * the outer state back.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
 using System;
 using System.Collections.Generic;
 using System.Data.Common;
 using BranoMex.Common;
 using BranoMex.DataAbstract.Expressions;
 using BranoMex.DataAbstract.Schema;

 public partial class QueryValidator : QueryExpressionVisitor
 {
  #region Naive Expan* methods
  /// <summary>
  /// Table kinds other than name, join and subquery add no columns.
  /// </summary>
  private void ExpandAsterisk(TableReferenceElement table, List<SelectItemElement> selectList)
  {
   TableNameReferenceElement tableName = table as TableNameReferenceElement;
   if (tableName != null)
   {
    ExpandAsteriskOnTableNameReference(tableName, selectList);
    return;
   }

   TableJoinReferenceElement tableJoin = table as TableJoinReferenceElement;
   if (tableJoin != null)
   {
    ExpandAsterisk(tableJoin.Table, selectList);
    return;
   }

   TableSubqueryReferenceElement tableSubquery = table as TableSubqueryReferenceElement;
   if (tableSubquery != null)
   {
    ExpandAsteriskOnTableSubqueryReference(table.Alias, tableSubquery.Query, selectList);
    return;
   }
  }

  private void ExpandAsteriskOnTableNameReference(TableNameReferenceElement table, List<SelectItemElement> selectList)
  {
   SchemaFieldCollection fields = table.SchemaTable.Fields;
   if (fields != null)
   {
    foreach (SchemaField field in fields)
    {
     // Calculated fields are not selected, and a schema field named @SourceTable is skipped
     // because union tables receive their own synthetic column below.
     if ((field.Calculated) || (field.Name == "@SourceTable"))
      continue;

     var item = new ExpressionSelectItemElement
     {
      Prefix = table.Alias,
      TableReference = table,
      SchemaField = field,
      Value = new IdentifierExpression { Identifier = field.Name },
     };
     // The statement maps schema field names to database column names; an empty mapping leaves
     // DatabaseFieldName unset.
     var statementFieldName = table.Statement[field.Name];
     if (!String.IsNullOrEmpty(statementFieldName))
      item.DatabaseFieldName = statementFieldName;

     selectList.Add(item);
    }
   }
   if (table.SchemaTable is SchemaUnionDataTable)
   {
    // Union tables get an extra integer @SourceTable column after their fields, passed through
    // under the same name.
    var item = new ExpressionSelectItemElement
    {
     Prefix = table.Alias,
     TableReference = table,
     SchemaField = new SchemaField("@SourceTable", DataType.Integer, 0, BlobType.None),
     Value = new IdentifierExpression { Identifier = "@SourceTable" },
     DatabaseFieldName = "@SourceTable",
    };
    selectList.Add(item);
   }
  }

  private void ExpandAsteriskOnTableSubqueryReference(string alias, QueryExpression query, List<SelectItemElement> selectList)
  {
   if (query is OrderByQueryExpression)
   {
    ExpandAsteriskOnTableSubqueryReference(alias, ((OrderByQueryExpression)query).Query, selectList);
    return;
   }

   if (query is SelectExpression)
   {
    var select = (SelectExpression)query;
    if (select.Items != null)
    {
     foreach (SelectItemElement item in select.Items)
     {
      ExpressionSelectItemElement exprItem = item as ExpressionSelectItemElement;
      if (exprItem != null)
      {
       ExpressionSelectItemElement newItem = new ExpressionSelectItemElement();
       // Each expression item becomes a column named by its alias, or by its expression text when
       // unaliased, qualified with the subquery alias. For inner "Name AS N" in subquery "s", the
       // new item is "s.N" with database name "N", the name the subquery exposes.
       newItem.Value = new IdentifierExpression() { Identifier = !String.IsNullOrEmpty(exprItem.Alias) ? exprItem.Alias : exprItem.Value.ToString() };
       newItem.Prefix = alias;
       newItem.SchemaField = exprItem.SchemaField;
       newItem.DatabaseFieldName = exprItem.DatabaseFieldName;
       if (!String.IsNullOrEmpty(exprItem.Alias))
        newItem.DatabaseFieldName = exprItem.Alias;
       selectList.Add(newItem);
      }
     }
    }
    return;
   }

   if (query is UnionSelectExpression)
   {
    throw new NotSupportedException("Selecting all fields(*) from UnionSelect tables is not supported");
   }
  }
  #endregion


  /// <summary>
  /// Keeps references to the validator's table list and filter stack, not copies; Restore reassigns
  /// them, discarding whatever state was installed in between.
  /// </summary>
  internal sealed class ValidatorState
  {
   private readonly QueryValidator _validator;
   private readonly IList<TableReferenceElement> _tables;
   private readonly Stack<List<string>> _dynamicWhereStack;

   public ValidatorState(QueryValidator validator)
   {
    _validator = validator;
    _tables = _validator._tables;
    _dynamicWhereStack = _validator._dynamicWhereStack;
   }


   public void Restore()
   {
    _validator._tables = _tables;
    _validator._dynamicWhereStack = _dynamicWhereStack;
   }
  }

  /// <summary>
  /// Carries one field lookup: callers set SchemaFieldName and TableAlias, and validation fills the
  /// rest. SkipField marks a COUNT result that has no schema field and needs no further checks.
  /// </summary>
  internal sealed class ValidatedFieldInfo
  {
   public string SchemaFieldName { get; set; }
   public string DatabaseFieldName { get; set; }
   public string DatabaseTableName { get; set; }
   public SchemaField SchemaField { get; set; }
   public string TableAlias { get; set; }
   public TableReferenceElement TableReference { get; set; }
   public bool SkipField { get; set; }
  }

  private void ValidateFieldInSubquery(QueryExpression query, ValidatedFieldInfo fieldInfo)
  {
   if (query is SelectExpression)
   {
    var select = (SelectExpression)query;
    if (select.Items != null)
    {
     foreach (var item in select.Items)
     {
      var selItem = item as ExpressionSelectItemElement;
      if (selItem != null)
      {
       // Items are matched by alias, or by expression text, ignoring case; the first match ends
       // the search.
       var fieldName = !String.IsNullOrEmpty(selItem.Alias) ? selItem.Alias : selItem.Value.ToString();
       if (!String.Equals(fieldInfo.SchemaFieldName, fieldName, StringComparison.OrdinalIgnoreCase))
        continue;

       // Check for "SELECT X FROM (select COUNT(*) Total...) as X"
       Expression expression = selItem.Value;
       // A scalar subquery item with exactly one column is judged by that column, so a wrapped
       // COUNT(*) is still recognised.
       if (expression is SelectExpression)
       {
        var subQuery = (SelectExpression) expression;
        if (subQuery.Items.Count == 1)
         expression = (subQuery.Items[0] as ExpressionSelectItemElement)?.Value;
       }

       // Expression is a SetFunctionExpression? It's a count(*) expression.
       if (expression is SetFunctionExpression)
       {
        // COUNT and COUNT(*) get a synthetic integer field; other set functions leave SchemaField
        // unchanged.
        switch (((SetFunctionExpression)expression).Kind)
        {
         case SetFunctionKind.CountAll:
         case SetFunctionKind.Count:
          {
           // It's a SELECT COUNT(*), return int type and SkipField.
           var schemaField = new SchemaField("COUNT", DataType.Integer, 0, BlobType.None);
           fieldInfo.SchemaField = schemaField;
           fieldInfo.SkipField = true;
          }
          break;
        }

        // unknown field for count is item's alias
        fieldInfo.TableReference  = selItem.TableReference;
        fieldInfo.DatabaseFieldName = selItem.DatabaseFieldName;
       }
       else
       {
        fieldInfo.SchemaField = selItem.SchemaField;
        fieldInfo.TableReference = selItem.TableReference;
        fieldInfo.DatabaseFieldName = selItem.DatabaseFieldName;
       }

       // An item alias is the column name the subquery exposes, so it overrides the inner database
       // name.
       if (!String.IsNullOrEmpty(selItem.Alias))
        fieldInfo.DatabaseFieldName = selItem.Alias;

       fieldInfo.TableReference = selItem.TableReference;
       break;
      }
     }
    }
    return;
   }

   if (query is OrderByQueryExpression)
   {
    ValidateFieldInSubquery(((OrderByQueryExpression)query).Query, fieldInfo);
    return;
   }

   if (query is UnionSelectExpression)
   {
    // A union's columns are named by its left query
    ValidateFieldInSubquery(((UnionSelectExpression)query).Left, fieldInfo);
    return;
   }
  }

  /// <summary>
  /// Tables are tried in the order they were gathered; when a prefix is given, only tables whose
  /// alias or table name matches it, ignoring case, are tried. The first table that has the field
  /// wins, so an unqualified name present in two tables binds to the earlier one.
  /// </summary>
  private void InternalValidateField(ValidatedFieldInfo fieldInfo)
  {
   var foundTable = false;
   var fromUnion = false;
   if (_tables != null)
   {
    foreach (TableReferenceElement table in _tables)
    {
     // Only continue with this table if alias matches or exists, or if no alias is given
     if (fieldInfo.TableAlias != null)
     {
      var isMatch = 
       String.Equals(fieldInfo.TableAlias, table.Alias, StringComparison.OrdinalIgnoreCase) ||
       String.Equals(fieldInfo.TableAlias, ExtractTableName(table), StringComparison.OrdinalIgnoreCase);

      if (!isMatch)
       continue;
     }

     foundTable = true;

     if (table is TableNameReferenceElement)
     {
      var tableName = (TableNameReferenceElement) table;
      fromUnion = fromUnion || (tableName.SchemaTable is SchemaUnionDataTable);
      fieldInfo.SchemaField = tableName.SchemaTable.Fields.FindItem(fieldInfo.SchemaFieldName);
      if (fieldInfo.SchemaField != null)
      {
       fieldInfo.TableReference = tableName;
       fieldInfo.DatabaseFieldName = tableName.Statement[fieldInfo.SchemaFieldName];
       fieldInfo.DatabaseTableName = tableName.Statement.DbTableName;
       break;
      }
     }

     if (table is TableSubqueryReferenceElement)
     {
      var tableSubquery = (TableSubqueryReferenceElement) table;
      ValidateFieldInSubquery(tableSubquery.Query, fieldInfo);
      // A COUNT match has no schema field, so SkipField also ends the search.
      if ((fieldInfo.SchemaField != null) || fieldInfo.SkipField)
       break;
     }
    }
   }
   
   // Checks run in this order: COUNT results stop here, an unmatched prefix fails, @SourceTable
   // passes without a schema field when a union table was among the tables tried, an unknown field
   // fails, and a field marked LogChanges must map to a database column.
   if (fieldInfo.SkipField)
    return;

   if (!String.IsNullOrEmpty(fieldInfo.TableAlias) && !foundTable)
    throw new DAException("Table or alias \"{0}\" not found", fieldInfo.TableAlias);

   if (fromUnion && (fieldInfo.SchemaFieldName == "@SourceTable"))
    // Pseudo field that's simply copied by UnionTableSqlStatement
    return;
   
   if (fieldInfo.SchemaField == null)
    throw new DAException("Field \"{0}\" not found", fieldInfo.SchemaFieldName);

   if ((fieldInfo.SchemaField.LogChanges) && (String.IsNullOrEmpty(fieldInfo.DatabaseFieldName)))
    throw new DAException("Field \"{0}\" not mapped to a database field", fieldInfo.SchemaFieldName);
  }
 }
}
