/*
 * Turns a parsed query expression into the action that will run it by walking the tree with the
 * visitor base class. A Select or OrderBy node met during the walk becomes a SelectAction that
 * holds that node, and Split returns it. The static overload uses a new splitter for every request
 * and stores the result on the request.
 */
using System;
using BranoMex.DataAbstract.Data;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql
{
    public class QuerySplitter : QueryExpressionVisitor
    {
        /// <summary>
        /// Starts as null and stays null if the walk meets no Select or OrderBy node. It is not
        /// reset between Split calls, so a reused instance returns its earlier action for a later
        /// query that has neither node.
        /// </summary>
        DASqlAction fAction;
        readonly IAbstractConnection fConnection;

        protected override void VisitSelect(Select query)
        {
            // Replaces any earlier action, so when several such nodes are visited the last one
            // wins. The base method is not called, so any walking the base would do inside this
            // node is skipped.
            fAction = new SelectAction(query)
                      {
                          Query = query
                      };
        }

        protected override void VisitOrderBy(OrderByQuery query)
        {
            // Handled the same way as a Select node: the order-by node becomes the query of a new
            // SelectAction and replaces any earlier one.
            fAction = new SelectAction(query)
                      {
                          Query = query
                      };
        }

        public QuerySplitter(IAbstractConnection connection)
        {
            fConnection = connection;
        }

        /// <summary>
        /// Split the query into DASqlOperation. The root operation for this query will be returned. 
        /// </summary>
        public DASqlAction Split(QueryExpression query)
        {
            Visit(query);
            return fAction;
        }

        /// <summary>
        /// Split the query into DASqlOperation.
        /// </summary>
        public static void Split(SelectRequest request, IAbstractConnection connection)
        {
            var splitter = new QuerySplitter(connection);
            // Reads the query from request.Source and writes the root action to request.Action.
            request.Action = splitter.Split(request.Source);
        }

        #region Properties
        public IAbstractConnection Connection { get { return fConnection; } }
        #endregion


    }
}
