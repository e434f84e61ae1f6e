/*
 * Event data carrying a business processor, a table name and its request info. Handlers may
 * replace the table name or request info and may supply an extra where expression.
 */
using BranoMex.DataAbstract.Expressions;

namespace BranoMex.DataAbstract.Server
{
    public class BeforeGetTableDataEventArgs : BusinessProcessorEventArgs
    {
        private string fTableName;
        private TableRequestInfo fRequestInfo;
        private BranoMex.DataAbstract.Expressions.WhereExpression fAdditionalWhere;

        public BeforeGetTableDataEventArgs(BusinessProcessor businessProcessor, string tableName, TableRequestInfo requestInfo)
            : base (businessProcessor)
        {
            this.fTableName = tableName;
            this.fRequestInfo = requestInfo;
            // AdditionalWhere stays null unless a handler sets it.
            this.fAdditionalWhere = null;
        }

        public string TableName
        {
            get { return this.fTableName; }
            set { this.fTableName = value; }
        }

        public TableRequestInfo RequestInfo
        {
            get { return this.fRequestInfo; }
            set { this.fRequestInfo = value; }
        }

        public WhereExpression AdditionalWhere
        {
            get { return fAdditionalWhere; }
            set { fAdditionalWhere = value; }
        }
    }
}
