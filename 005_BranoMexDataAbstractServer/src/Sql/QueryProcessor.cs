/*
 * Runs a select action against a database and loads the rows into the action's result table.
 * Process passes the action to the inherited Visit, which lands in VisitSelect. VisitSelect
 * generates SQL through a generator chosen by the connection's database profile, binds values from
 * the SelectRequest and raises BeforeExecutingGetDataReader. It then reads the rows, converting
 * XML strings and TimeSpan dates. The connection and request must be set, through the constructor
 * or properties, before Process, since VisitSelect dereferences both.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Collections.Generic;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server.SqlQueryGenerator;

namespace BranoMex.DataAbstract.Server.Sql
{
    public class QueryProcessor : ActionVisitor
    {
        #region Fields

        private SelectRequest fSelectRequest;
        private IAbstractConnection fConnection;
        /// <summary>
        /// Row limit: -1 means unlimited, and any other value stops after that many rows, so 0 or
        /// another negative number loads none.
        /// </summary>
        private int fMaxRecords;
        #endregion

        protected override void VisitSelect(SelectAction action)
        {
            action.SetupResultTable();

            QueryGenerator qg = QueryGeneratorFactory.Create(fConnection.DatabaseProfile);
            var sql = qg.GenerateSql(action.Query);
            IDbCommand cmd = fConnection.NewCommand(sql, CommandType.Text);
            try
            {
                // The first pass binds request entries whose names match query parameters
                // case-sensitively, in the order the parameters appear in the query.
                // processedParams makes a name used twice in the query bind only once. A query
                // parameter with no request entry binds nothing.
                List<ParameterExpression> paramList = ParameterExtractor.ExtractParams(action.Query);
                var processedParams = new Dictionary<string, int>();
                foreach (ParameterExpression p in paramList)
                {
                    if (processedParams.ContainsKey(p.Identifier))
                        continue;
                    if (fSelectRequest.Parameters != null)
                    {
                        for (int i = 0; i < fSelectRequest.Parameters.Length; i++)
                        {
                            DataParameter param = fSelectRequest.Parameters[i];
                            if (!string.Equals(param.Name, p.Identifier, StringComparison.Ordinal))
                                continue;
                            IDbDataParameter dataParam = cmd.CreateParameter();
                            dataParam.Direction = ParameterDirection.Input;
                            dataParam.ParameterName = param.Name;
                            dataParam.Value = param.Value;
                            cmd.Parameters.Add(dataParam);
                            processedParams.Add(param.Name, 1);
                        }
                    }
                }

                // The second pass appends request entries the query does not use, after the
                // referenced ones. For example, if the query uses b then a and the request holds
                // a, b, c, the command gets b, a, c.
                if (fSelectRequest.Parameters != null)
                {
                    for (int i = 0; i < fSelectRequest.Parameters.Length; i++)
                    {
                        DataParameter param = fSelectRequest.Parameters[i];
                        if (processedParams.ContainsKey(param.Name))
                            continue;

                        IDbDataParameter dataParam = cmd.CreateParameter();
                        dataParam.Direction = ParameterDirection.Input;
                        dataParam.ParameterName = param.Name;
                        dataParam.Value = param.Value;
                        cmd.Parameters.Add(dataParam);
                    }
                }

                fConnection.RearrangeCommandParameters(cmd);

                // Raised with a null sender before the reader opens, so handlers can still inspect
                // or change the command.
                if (BeforeExecutingGetDataReader != null)
                {
                    var cmdargs = new BeforeExecutingGetDataReaderEventArgs(cmd);
                    BeforeExecutingGetDataReader(null, cmdargs);
                }

                // Column flags are worked out once per query rather than once per row. Only
                // expression items read a value from the reader, and any other item yields null.
                // hasXml and hasDate let the loop skip the per-column checks.
                int itemCount = action.Items.Count;
                bool[] strObj = new bool[itemCount];
                bool[] xmlObj = new bool[itemCount];
                bool[] dateObj = new bool[itemCount];
                bool hasXml = false;
                bool hasDate = false;
                for (int i = 0; i < itemCount; i++)
                {
                    ExpressionSelectItem expr = action.Items[i] as ExpressionSelectItem;
                    if (expr != null)
                    {
                        strObj[i] = true;
                        xmlObj[i] = (expr.SchemaField != null) && (expr.SchemaField.DataType == DataType.Xml);
                        hasXml |= xmlObj[i];
                        dateObj[i] = (expr.SchemaField != null) && (expr.SchemaField.DataType == DataType.DateTime);
                        hasDate |= dateObj[i];
                    }
                    else
                    {
                        strObj[i] = false;
                        xmlObj[i] = false;
                        dateObj[i] = false;
                    }
                }

                DataTable result = action.ResultTable;
                result.BeginLoadData();
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    int index = 0;
                    object[] values = new object[itemCount];
                    // Read runs before the limit test, so with a limit of 2 the reader is advanced
                    // a third time before the loop ends.
                    while (dr.Read() && ((fMaxRecords == -1) || ((fMaxRecords != -1) && (index < fMaxRecords))))
                    {
                        for (int i = 0; i < itemCount; i++)
                        {
                            // Reader column i is taken as select item i, so the generated SQL must
                            // list columns in item order. A database NULL arrives as DBNull, which
                            // is not null, fits neither conversion and is stored as it is.
                            object value = !strObj[i] ? null : dr[i];
                            if (value != null)
                            {
                                // In an XML column a string is parsed into an XmlDocument, and
                                // malformed XML throws and aborts the load. In a DateTime column a
                                // TimeSpan becomes the DateTime that many ticks after
                                // DateTime.MinValue, so a 2-hour span gives two hours into the
                                // first day.
                                if (hasXml && xmlObj[i])
                                {
                                    if (value is string)
                                    {
                                        XmlDocument xml = new XmlDocument();
                                        xml.LoadXml(value as string);
                                        value = xml;
                                    }
                                }
                                else if (hasDate && dateObj[i] && value is TimeSpan)
                                {
                                    // Nasty, but MS Access has DATE type and returns intervals with it
                                    value = new DateTime(((TimeSpan)value).Ticks);
                                }
                            }
                            values[i] = value;
                        }
                        // values is reused for every row, and each Add builds a new row from the
                        // array's current contents.
                        result.Rows.Add(values);
                        ++index;
                    }
                }
                result.EndLoadData();
            }
            finally
            {
                (cmd as IDisposable)?.Dispose();
            }
        }

        protected override void VisitJoin(JoinAction action)
        {
            base.VisitJoin(action);
            throw new NotImplementedException();
        }
        #region Ctor

        /// <summary>
        /// Leaves the connection and request null and the limit unlimited, so they must be set
        /// through the properties before Process.
        /// </summary>
        public QueryProcessor()
            : this(null, null, -1)
        {
        }

        public QueryProcessor(IAbstractConnection connection, SelectRequest selectRequest, int maxRecords)
        {
            fConnection = connection;
            fSelectRequest = selectRequest;
            fMaxRecords = maxRecords;
        }

        #endregion

        public void Process(DASqlAction action)
        {
            Visit(action);
        }

        #region Props

        public SelectRequest SelectRequest
        {
            get { return fSelectRequest; }
            set { fSelectRequest = value; }
        }

        public IAbstractConnection Connection
        {
            get { return fConnection; }
            set { fConnection = value; }
        }

        public int MaxRecords
        {
            get { return fMaxRecords; }
            set { fMaxRecords = value; }
        }

        #endregion

        public event BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReader;
    }
}
