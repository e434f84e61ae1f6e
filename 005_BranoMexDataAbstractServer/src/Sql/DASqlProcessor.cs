using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Data;

using BranoMex.Common;

using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using DynamicWhere = BranoMex.DataAbstract.Expressions;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// Parses client SQL and validates it against the service schema. It then injects extra
    /// filters, runs the query and streams rows with a schema that matches the result.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(BusinessProcessor), "Glyphs.BusinessProcessor.bmp")]
    public class DASqlProcessor : BaseComponent
    {
        private DataAbstractService cq;
        public DataAbstractService Service { get { return this.cq; } set { this.cq = value; } }

        [Category("Schema")]
        public event BeforeGetTableDataEventHandler BeforeGetTableData
        {
            add
            {
                this.cr = (BeforeGetTableDataEventHandler)Delegate.Combine(this.cr, value);
            }
            remove
            {
                this.cr = (BeforeGetTableDataEventHandler)Delegate.Remove(this.cr, value);
            }
        }
        private BeforeGetTableDataEventHandler cr;
        
        public event BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReader
        {
            add
            {
                this.cs = (BeforeExecutingGetDataReaderEventHandler)Delegate.Combine(this.cs, value);
            }
            remove
            {
                this.cs = (BeforeExecutingGetDataReaderEventHandler)Delegate.Remove(this.cs, value);
            }
        }
        private BeforeExecutingGetDataReaderEventHandler cs;

        public event SqlValidatedEventHandler SqlValidated
        {
            add
            {
                this.ct = (SqlValidatedEventHandler)Delegate.Combine(this.ct, value);
            }
            remove
            {
                this.ct = (SqlValidatedEventHandler)Delegate.Remove(this.ct, value);
            }
        }
        private SqlValidatedEventHandler ct;

        public event ValidateTableEventHandler ValidateTable
        {
            add
            {
                this.cu = (ValidateTableEventHandler)Delegate.Combine(this.cu, value);
            }
            remove
            {
                this.cu = (ValidateTableEventHandler)Delegate.Remove(this.cu, value);
            }
        }
        private ValidateTableEventHandler cu;

        public DASqlProcessor()
        {
        }

        public DASqlProcessor(IContainer container) : base(container)
        {
        }
        
        /// <summary>
        /// Single-table selects keep their strict field constraints unless the query itself needs
        /// them relaxed. Joins are always relaxed, because either side may produce NULLs.
        /// </summary>
        private static bool NeedToRelaxConstraintsForAction(DASqlAction action)
        {
            if (action is SelectAction)
                return DASqlAction.CheckNeedRelaxConstraint((action as SelectAction).Query);

            if (action is JoinAction)
                return true;

            return false;
        }

        /// <summary>
        /// Finds the select that defines the output columns. For a union this is the left branch,
        /// and for an ordered query it is the inner query.
        /// </summary>
        private static Select GetSelectQueryFromExpression(QueryExpression expression)
        {
            var select = expression as Select;
            if (select != null)
                return select;

            var orderByQuery = expression as OrderByQuery;
            if (orderByQuery != null)
                return GetSelectQueryFromExpression(orderByQuery.Query);

            var unionSelect = expression as UnionSelect;
            if (unionSelect != null)
                return GetSelectQueryFromExpression(unionSelect.Left);

            return null;
        }

        /// <summary>
        /// Applies the extra condition to every select in the query, including both sides of a
        /// union. Otherwise rows from one branch could escape the filter.
        /// </summary>
        public static void InjectDynWhere(QueryExpression query, DynamicWhere.WhereExpression expression)
        {
            if (expression == null)
                return;

            var select = query as Select;
            if (select != null)
            {
                // An existing WHERE is merged with the new condition rather than replaced.
                var whereClause = select.WhereClause ?? new WhereClause();
                whereClause.Condition = DynamicWhereTranslator.Combine(whereClause.Condition, expression);
                select.WhereClause = whereClause;
                return;
            }

            var orderByQuery = query as OrderByQuery;
            if (orderByQuery != null)
            {
                InjectDynWhere(orderByQuery.Query, expression);
                return;
            }

            var unionSelect = query as UnionSelect;
            if (unionSelect != null)
            {
                InjectDynWhere(unionSelect.Left, expression);
                InjectDynWhere(unionSelect.Right, expression);
            }

        }

        public void GetData(string tableName, string sql, DataParameter[] parameters, DataStreamer streamer)
        {
            // These overloads take the connection and schema from the assigned service, so a
            // service must be assigned first.
            if (this.cq == null)
                throw new DAException("DataAbstract service should be assigned.");

            this.GetData(tableName, sql, null, parameters, this.cq.Connection, this.cq.ServiceSchema, streamer);
        }

        public void GetData(string tableName, string sql, BranoMex.DataAbstract.Expressions.WhereExpression additionalWhere, DataParameter[] parameters, DataStreamer streamer)
        {
            if (this.cq == null)
                throw new DAException("DataAbstract service should be assigned.");

            this.GetData(tableName, sql, additionalWhere, parameters, this.cq.Connection, this.cq.ServiceSchema, streamer);
        }

        public void GetData(string tableName, string sql, DynamicWhere.WhereExpression additionalWhere, 
            DataParameter[] parameters, 
            IAbstractConnection connection, 
            ServiceSchema serviceSchema, 
            DataStreamer streamer)
        {
            // A limit of -1 passed as maxRecords means the row count is not limited.
            this.GetData(tableName, sql, additionalWhere, parameters, connection, serviceSchema, streamer, -1);
        }

        public void GetData(string tableName, string sql, DynamicWhere.WhereExpression additionalWhere, DataParameter[] parameters, 
            IAbstractConnection connection, 
            ServiceSchema serviceSchema, 
            DataStreamer streamer, 
            Int32 maxRecords)
        {
            // Private schema elements stay inaccessible unless a caller explicitly allows private
            // access.
            this.GetData(tableName, sql, additionalWhere, parameters, connection, serviceSchema, streamer, maxRecords, false);
        }

        public void GetData(string tableName, string sql, BranoMex.DataAbstract.Expressions.WhereExpression additionalWhere, DataParameter[] parameters,
            IAbstractConnection connection,
            ServiceSchema serviceSchema,
            DataStreamer streamer,
            Int32 maxRecords,
            Boolean allowPrivateAccess)
        {
                var sqlParser = new SQLParser(sql);
                sqlParser.Parse();
                SelectQuery query = sqlParser.Query as SelectQuery;

                var selectRequest = new SelectRequest();
                selectRequest.Source = query.Select;
                selectRequest.Parameters = parameters;

                // The extra filter is injected before validation, so the validator also checks the
                // fields it references.
                if (additionalWhere != null)
                    InjectDynWhere(selectRequest.Source, additionalWhere);

                var queryValidator = new QueryValidator(serviceSchema, connection, allowPrivateAccess);
                queryValidator.Events = this.cq;

                // Validation runs before the SqlValidated handlers, so those handlers only ever
                // see table references that passed validation.
                queryValidator.Visit(selectRequest.Source);
                
                if (this.ct != null)
                {
                    var validationArgs = new SqlValidatedEventArgs();
                    var tableRefs = selectRequest.TableRefs;
                    if (tableRefs != null)
                        foreach (var tableRef in tableRefs)
                            validationArgs.TableNames.Add(tableRef.TableName);
 
                    this.ct(this, validationArgs);
                }

                QuerySplitter.Split(selectRequest, connection);
                var processor = new QueryProcessor(queryValidator.Connection, selectRequest, maxRecords);
                // The handler is attached only for this run and detached afterwards. It is not
                // detached if Process throws.
                if (this.cs != null)
                    processor.BeforeExecutingGetDataReader += this.cs;
                
                processor.Process(selectRequest.Action);

                if (this.cs != null)
                    processor.BeforeExecutingGetDataReader -= this.cs;
                
                //Provide final schema for the result
                using (var reader = selectRequest.ResultTable.CreateDataReader()) 
                {
                    var schema = Schema.Schema.DeriveDataReaderSchema(reader, tableName);

                    // When constraints are not relaxed, each derived field is replaced by the
                    // matching schema field from the select list, matched by exact, case-sensitive
                    // name. This restores types and flags that the data reader cannot report.
                    if (!NeedToRelaxConstraintsForAction(selectRequest.Action))
                    {
                        var selectSelectItems = GetSelectQueryFromExpression(selectRequest.Source)?.Items;

                        if (selectSelectItems != null)
                            for (int i = 0; i < schema.Fields.Count; i++)
                            {
                                var originalField = schema.Fields[i];
                                if (selectSelectItems != null)
                                    foreach (var item in selectSelectItems)
                                    {
                                        var expressionItem = item as ExpressionSelectItem;
                                        if (expressionItem != null)
                                            if (String.Equals(originalField.Name, expressionItem.SchemaField?.Name, StringComparison.Ordinal))
                                        {
                                            schema.Fields[i] = expressionItem.SchemaField.Clone() as SchemaField;
                                            break;
                                        }
                                    }
                            }
                    }

                    streamer.WriteDataReader(reader, schema, maxRecords, true);
                }
        }
    }

    /// <summary>
    /// Carries the name of a table being validated and the connection in use. The table name is
    /// fixed at construction.
    /// </summary>
    public class ValidateTableEventArgs : EventArgs
    {
        private string cv;
        public string TableName { get { return this.cv; } private set { this.cv = value; } }

        private IAbstractConnection cw;
        public IAbstractConnection Connection { get { return this.cw; } set { this.cw = value; } }

        public ValidateTableEventArgs(string tableName) : this(tableName, null)
        {
        }

        public ValidateTableEventArgs(string tableName, IAbstractConnection connection)
        {
            this.cv = tableName;
            this.cw = connection;
        }
    }
}
