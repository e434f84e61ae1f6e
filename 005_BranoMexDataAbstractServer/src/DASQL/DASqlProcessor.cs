/*
 * Runs a DA SQL text against a schema and streams the result. GetData parses the text, ANDs an
 * optional dynamic where filter into its top-level selects, validates it with QueryValidator
 * (whose Connection then replaces the one passed in), fills blank parameter names from the schema
 * table, wraps the query in a SelectAction and runs it through a QueryProcessor. The result table
 * is read back, its derived field list can be patched from the select items' schema fields, and
 * the streamer writes it. The shorter overloads take connection and schema from Service, which
 * must be set before they are called.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using BranoMex.Common;
  using BranoMex.DataAbstract;
  using BranoMex.DataAbstract.Expressions;
  using BranoMex.DataAbstract.Schema;


  public class DASqlProcessor:BaseComponent {
    DataAbstractService fDataAbstractService;
    BeforeExecutingGetDataReaderEventHandler fBeforeExecutingGetDataReader;

    public DASqlProcessor(IContainer container) : base(container) {
    }

    public DASqlProcessor() {
      // both constructors are required for designer
    }

    /// <summary>
    /// Finds the select whose items describe the result columns. Order by unwraps to its inner
    /// query and a union takes its left branch, recursively, so for (A UNION B) ORDER BY x the
    /// result is A. Any other kind gives null.
    /// </summary>
    static SelectExpression GetSelectQueryFromExpression(QueryExpression expression) {
      var select = expression as SelectExpression;
      if (select != null)
        return select;

      var orderByExpression = expression as OrderByQueryExpression;
      if (orderByExpression != null)
        return GetSelectQueryFromExpression(orderByExpression.Query);

      var unionExpression = expression as UnionSelectExpression;
      if (unionExpression != null)
        return GetSelectQueryFromExpression(unionExpression.Left);

      return null;
    }

    public DataAbstractService Service {
      get { return this.fDataAbstractService; }
      set { this.fDataAbstractService = value; }
    }

    /// <summary>
    /// Handlers are stored here and attached to each QueryProcessor only around its Process call.
    /// </summary>
    public event BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReader {
      add { fBeforeExecutingGetDataReader = Delegate.Combine(fBeforeExecutingGetDataReader, value) as BeforeExecutingGetDataReaderEventHandler; }
      remove { fBeforeExecutingGetDataReader = Delegate.Remove(fBeforeExecutingGetDataReader, value) as BeforeExecutingGetDataReaderEventHandler; }
    }

    /// <summary>
    /// A select gets the filter ANDed into its WHERE, and the clause is created when absent. Order
    /// by passes the filter to its inner query and a union passes it to both branches. Combine
    /// translates the filter anew on each call, so each union branch gets its own tree. Other query
    /// kinds and a null filter leave the query unchanged.
    /// </summary>
    public static void InjectDynWhere(QueryExpression query, WhereExpression expression) {
      if (expression == null)
        return;

      var s = query as SelectExpression;
      if (s != null) {
        var where = s.WhereClause ?? new WhereClauseElement();
        where.Condition = DynamicWhereTranslator.Combine(where.Condition, expression);
        s.WhereClause = where;
        return;
      }

      var o = query as OrderByQueryExpression;
      if (o != null) {
        InjectDynWhere(o.Query, expression);
        return;
      }

      var u = query as UnionSelectExpression;
      if (u != null) {
        InjectDynWhere(u.Left, expression);
        InjectDynWhere(u.Right, expression);
        return;
      }
    }

    public void GetData(string tableName, string sql, DataParameter[] parameters, DataStreamer streamer) {
      if (this.fDataAbstractService == null) throw new DAException("DataAbstract service should be assigned.");

      GetData(tableName, sql, null, parameters, fDataAbstractService.Connection, this.fDataAbstractService.ServiceSchema, streamer, -1, false);
    }

    public void GetData(string tableName, string sql, WhereExpression additionalWhere, DataParameter[] parameters, DataStreamer streamer) {
      if (this.fDataAbstractService == null) throw new DAException("DataAbstract service should be assigned.");

      GetData(tableName, sql, additionalWhere, parameters, fDataAbstractService.Connection, this.fDataAbstractService.ServiceSchema, streamer, -1, false);
    }

    public void GetData(string tableName, string sql, WhereExpression additionalWhere, DataParameter[] parameters, IAbstractConnection connection, ServiceSchema serviceSchema, DataStreamer streamer) {
      this.GetData(tableName, sql, additionalWhere, parameters, connection, serviceSchema, streamer, -1, false);
    }

    public void GetData(string tableName, string sql, WhereExpression additionalWhere, DataParameter[] parameters, IAbstractConnection connection, ServiceSchema serviceSchema, DataStreamer streamer, int maxRecords) {
      this.GetData(tableName, sql, additionalWhere, parameters, connection, serviceSchema, streamer, maxRecords, false);
    }

    public void GetData(string tableName, string sql, WhereExpression additionalWhere, DataParameter[] parameters, IAbstractConnection connection, ServiceSchema serviceSchema, DataStreamer streamer, int maxRecords, bool allowPrivateAccess) {
      var parser = new SQLParser(sql);
      parser.Parse();

      var request = new SelectRequest();
      // The parsed statement is taken as a SelectQuery, and its Select becomes the request source
      // that every later step reads and modifies.
      request.Source = (parser.Query as SelectQuery).Select;
      request.Parameters = parameters;
      if (additionalWhere != null)
        InjectDynWhere(request.Source, additionalWhere);

      var validator = new QueryValidator(serviceSchema, allowPrivateAccess, connection, fDataAbstractService);
      validator.Visit(request.Source);

      // From here on the connection chosen by the validator is used, not the argument.
      connection = validator.Connection;
      NamedParameters(request.Source, parameters);
      QuerySplitter.Split(request, connection);

      var processor = new QueryProcessor(connection, request, maxRecords);

      // The handlers are attached only for this run and detached after Process returns.
      if (fBeforeExecutingGetDataReader != null)
        processor.BeforeExecutingGetDataReader += fBeforeExecutingGetDataReader;

      processor.Process(request.Action);

      if (fBeforeExecutingGetDataReader != null)
        processor.BeforeExecutingGetDataReader -= fBeforeExecutingGetDataReader;

      var dr = request.ResultTable.CreateDataReader();
      try {
        var table = Schema.DeriveDataReaderSchema(dr, tableName);

        // Unless the action needs relaxed constraints, each derived field whose name matches a
        // select item's schema field is replaced by a clone of that schema field, and the first
        // matching item wins. Example: a derived field named Name and an item whose SchemaField is
        // Name leave a copy of that SchemaField at the same index. Unmatched fields keep their
        // derived definition.
        if (!SelectAction.CheckNeedRelaxConstraint(request.Action.Query)) {
          var selectExp = GetSelectQueryFromExpression(request.Source);
          var selectItems = selectExp != null ? selectExp.Items : null;
          if (selectItems != null) {
            var i = 0; //index of field in the table
            int n = table.Fields.Count - 1;

            while (i <= n) {
              var tableField = table.Fields[i];

              if (selectItems != null)
                foreach (SelectItemElement item in selectItems) {
                  var selectItem = item as ExpressionSelectItemElement;
                  if (selectItem != null)
                    if (tableField.Name == selectItem.SchemaField?.Name) {
                      table.Fields[i] = selectItem.SchemaField.Clone() as SchemaField;
                      break;
                    }
                }

              ++i;
            }
          }
        }

        streamer.WriteDataReader(dr, table, maxRecords, true);
      } finally {
        (dr as IDisposable)?.Dispose();
      }
    }

    /// <summary>
    /// Fills blank parameter names by position from the schema table's parameter list, writing into
    /// the caller's array. It acts only when at least one name is empty and the query is a select
    /// over exactly one plain table, and it keeps names that are already set. Example: parameters
    /// [blank, X] with schema parameters [P1, P2] become [P1, X]. Entries beyond the shorter of the
    /// two lists are left alone.
    /// </summary>
    static void NamedParameters(QueryExpression query, DataParameter[] parameters) {
      var count = parameters?.Length ?? 0;
      if (count == 0)
        return;

      var anyEmpty = false;
      for (var i = 0; i != count; i++) {
        if (string.IsNullOrEmpty(parameters[i].Name)) {
          anyEmpty = true;
          break;
        }
      }

      if (!anyEmpty)
        return;

      var simpleQuery = query as SelectExpression;
      if (simpleQuery != null) {
        if (simpleQuery.From.Count != 1)
          return;

        var tableName = simpleQuery.From[0] as TableNameReferenceElement;
        if (tableName != null) {
          var schParameters = tableName.SchemaTable.Parameters;
          for (var i = 0; i < schParameters.Count && i < count; i++) {
            if (string.IsNullOrEmpty(parameters[i].Name))
              parameters[i].Name = schParameters[i].Name;
          }

          return;
        }
      }
    }
  }
  
}
