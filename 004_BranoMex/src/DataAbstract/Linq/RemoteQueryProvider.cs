/*
 * Contracts for a LINQ query provider that can return the query text an expression becomes and can
 * run raw SQL with named parameters. A second contract covers a query object that exposes its
 * results as a non-generic enumerable.
 */
#define _COMPLETEINFO
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Schema;
using System.Xml.Serialization;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Linq;
using BranoMex.DataAbstract;
using BranoMex.SDK;
using BranoMex.SDK.Types;
using BranoMex.DataAbstract.Mapping;
using BranoMex.DataAbstract.Collections;

namespace BranoMex.DataAbstract.Linq {
    public interface IRemoteQueryProvider : IQueryProvider {
        string GetQueryText(Expression expression);
        object Execute(string sql, string[] paramNames, object[] paramValues, Func<QueryResult, object> reader);
    }

    public interface IRemoteTableQuery {
        IEnumerable GetEnumerable();
    }

}
