/*
 * Runs a SELECT given as SQL text and streams its rows with a schema. GetData parses the text,
 * ANDs an optional dynamic where into each select it reaches, validates the tree against the
 * service schema, raises SqlValidated with the referenced tables, splits the request for the
 * connection and lets a QueryProcessor execute it. The result table's derived schema is then
 * refined from the select items unless constraints must be relaxed, and the rows go to the
 * streamer. The shorter overloads take connection and schema from Service, which must be assigned
 * first.
 */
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
    /// The four events use explicit accessors that keep handlers in private multicast delegate
    /// fields; Delegate.Combine and Delegate.Remove treat a null field as empty, so the first add
    /// and the last remove need no checks.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(BusinessProcessor), "Glyphs.BusinessProcessor.bmp")]
    public class DASqlProcessor : BaseComponent
    {
        /// <summary>
        /// Supplies the connection and schema for the short GetData overloads and, in every
        /// overload, becomes the Events sink of the QueryValidator.
        /// </summary>
        private DataAbstractService fService;
        public DataAbstractService Service { get { return this.fService; } set { this.fService = value; } }

        [Category("Schema")]
        public event BeforeGetTableDataEventHandler BeforeGetTableData
        {
            add
            {
                this.fBeforeGetTableData = (BeforeGetTableDataEventHandler)Delegate.Combine(this.fBeforeGetTableData, value);
            }
            remove
            {
                this.fBeforeGetTableData = (BeforeGetTableDataEventHandler)Delegate.Remove(this.fBeforeGetTableData, value);
            }
        }
        private BeforeGetTableDataEventHandler fBeforeGetTableData;
        
        public event BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReader
        {
            add
            {
                this.fBeforeExecutingGetDataReader = (BeforeExecutingGetDataReaderEventHandler)Delegate.Combine(this.fBeforeExecutingGetDataReader, value);
            }
            remove
            {
                this.fBeforeExecutingGetDataReader = (BeforeExecutingGetDataReaderEventHandler)Delegate.Remove(this.fBeforeExecutingGetDataReader, value);
            }
        }
        /// <summary>
        /// Attached to each QueryProcessor only around its Process call and detached afterwards, so
        /// handlers added later affect only later queries.
        /// </summary>
        private BeforeExecutingGetDataReaderEventHandler fBeforeExecutingGetDataReader;

        public event SqlValidatedEventHandler SqlValidated
        {
            add
            {
                this.fSqlValidated = (SqlValidatedEventHandler)Delegate.Combine(this.fSqlValidated, value);
            }
            remove
            {
                this.fSqlValidated = (SqlValidatedEventHandler)Delegate.Remove(this.fSqlValidated, value);
            }
        }
        /// <summary>
        /// Invoked after validation only when at least one handler is attached.
        /// </summary>
        private SqlValidatedEventHandler fSqlValidated;

        public event ValidateTableEventHandler ValidateTable
        {
            add
            {
                this.fValidateTable = (ValidateTableEventHandler)Delegate.Combine(this.fValidateTable, value);
            }
            remove
            {
                this.fValidateTable = (ValidateTableEventHandler)Delegate.Remove(this.fValidateTable, value);
            }
        }
        private ValidateTableEventHandler fValidateTable;

        public DASqlProcessor()
        {
        }

        public DASqlProcessor(IContainer container) : base(container)
        {
        }
        
        /// <summary>
        /// Select actions defer to CheckNeedRelaxConstraint on their query; a join always needs
        /// relaxed constraints; any other action never does.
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
        /// Finds the select whose items describe the result columns by unwrapping ORDER BY and
        /// following only the left side of a UNION, so (A UNION B) ORDER BY x yields A; other
        /// expression kinds yield null.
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
        /// Pushes a dynamic where into every Select reachable through ORDER BY and both sides of a
        /// UNION, so each branch of (A UNION B) gets the same extra filter; a null expression or
        /// any other query kind leaves the tree unchanged.
        /// </summary>
        public static void InjectDynWhere(QueryExpression query, DynamicWhere.WhereExpression expression)
        {
            if (expression == null)
                return;

            var select = query as Select;
            if (select != null)
            {
                // A select without a WHERE gets a fresh clause, which is assigned back below so
                // the combined condition is stored on the select.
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
            // Throws DAException before any work when Service is unassigned, because connection
            // and schema are read from it.
            if (this.fService == null)
                throw new DAException("DataAbstract service should be assigned.");

            // Passes null as the dynamic where, which the full overload skips.
            this.GetData(tableName, sql, null, parameters, this.fService.Connection, this.fService.ServiceSchema, streamer);
        }

        public void GetData(string tableName, string sql, BranoMex.DataAbstract.Expressions.WhereExpression additionalWhere, DataParameter[] parameters, DataStreamer streamer)
        {
            if (this.fService == null)
                throw new DAException("DataAbstract service should be assigned.");

            this.GetData(tableName, sql, additionalWhere, parameters, this.fService.Connection, this.fService.ServiceSchema, streamer);
        }

        public void GetData(string tableName, string sql, DynamicWhere.WhereExpression additionalWhere, 
            DataParameter[] parameters, 
            IAbstractConnection connection, 
            ServiceSchema serviceSchema, 
            DataStreamer streamer)
        {
            // Forwards a maxRecords of -1; the full overload hands it unchanged to QueryProcessor
            // and to WriteDataReader.
            this.GetData(tableName, sql, additionalWhere, parameters, connection, serviceSchema, streamer, -1);
        }

        public void GetData(string tableName, string sql, DynamicWhere.WhereExpression additionalWhere, DataParameter[] parameters, 
            IAbstractConnection connection, 
            ServiceSchema serviceSchema, 
            DataStreamer streamer, 
            Int32 maxRecords)
        {
            // Passes allowPrivateAccess as false to the QueryValidator; only the full overload
            // lets the caller choose.
            this.GetData(tableName, sql, additionalWhere, parameters, connection, serviceSchema, streamer, maxRecords, false);
        }

        public void GetData(string tableName, string sql, BranoMex.DataAbstract.Expressions.WhereExpression additionalWhere, DataParameter[] parameters,
            IAbstractConnection connection,
            ServiceSchema serviceSchema,
            DataStreamer streamer,
            Int32 maxRecords,
            Boolean allowPrivateAccess)
        {
                // The text must parse to a SelectQuery, since its Select expression becomes the
                // request source that every later step works on.
                var sqlParser = new SQLParser(sql);
                sqlParser.Parse();
                SelectQuery query = sqlParser.Query as SelectQuery;

                var selectRequest = new SelectRequest();
                selectRequest.Source = query.Select;
                selectRequest.Parameters = parameters;

                // Injecting before validation means the validator visits the added condition along
                // with the parsed query.
                if (additionalWhere != null)
                    InjectDynWhere(selectRequest.Source, additionalWhere);

                var queryValidator = new QueryValidator(serviceSchema, connection, allowPrivateAccess);
                // The service receives the validator's events, and the validator's Connection, not
                // the connection argument, is the one the processor later runs on.
                queryValidator.Events = this.fService;

                queryValidator.Visit(selectRequest.Source);
                
                if (this.fSqlValidated != null)
                {
                    var validationArgs = new SqlValidatedEventArgs();
                    // TableFields is left empty; only the table name of each table reference is
                    // collected, duplicates included.
                    var tableRefs = selectRequest.TableRefs;
                    if (tableRefs != null)
                        foreach (var tableRef in tableRefs)
                            validationArgs.TableNames.Add(tableRef.TableName);
 
                    this.fSqlValidated(this, validationArgs);
                }

                // Splitting has to happen before Process, which runs selectRequest.Action, and
                // before the result schema step that inspects that same action.
                QuerySplitter.Split(selectRequest, connection);
                var processor = new QueryProcessor(queryValidator.Connection, selectRequest, maxRecords);
                if (this.fBeforeExecutingGetDataReader != null)
                    processor.BeforeExecutingGetDataReader += this.fBeforeExecutingGetDataReader;
                
                processor.Process(selectRequest.Action);

                if (this.fBeforeExecutingGetDataReader != null)
                    processor.BeforeExecutingGetDataReader -= this.fBeforeExecutingGetDataReader;
                
                //Provide final schema for the result
                using (var reader = selectRequest.ResultTable.CreateDataReader()) 
                {
                    var schema = Schema.Schema.DeriveDataReaderSchema(reader, tableName);

                    // When constraints are kept, each derived field whose name matches,
                    // case-sensitively, the SchemaField of a top-level select item is swapped for
                    // a clone of that item's field, so a column named ID picks up the source ID
                    // field's settings; the first matching item wins. Relaxed results keep the
                    // derived schema unchanged.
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

                    // Uses the same reader the schema was derived from, passing maxRecords through
                    // unchanged.
                    streamer.WriteDataReader(reader, schema, maxRecords, true);
                }
        }
    }

    /// <summary>
    /// Event data naming a table to validate; the name is fixed at construction while the
    /// connection can be replaced by a handler.
    /// </summary>
    public class ValidateTableEventArgs : EventArgs
    {
        private string fTableName;
        public string TableName { get { return this.fTableName; } private set { this.fTableName = value; } }

        private IAbstractConnection fConnection;
        public IAbstractConnection Connection { get { return this.fConnection; } set { this.fConnection = value; } }

        /// <summary>
        /// Chains to the two-argument constructor with a null connection.
        /// </summary>
        public ValidateTableEventArgs(string tableName) : this(tableName, null)
        {
        }

        public ValidateTableEventArgs(string tableName, IAbstractConnection connection)
        {
            this.fTableName = tableName;
            this.fConnection = connection;
        }
    }
}
