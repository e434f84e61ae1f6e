/*
 * Base for SQL actions that own a result DataTable, created empty at construction and filled by
 * subclasses through SetupResultTable. Two static helpers walk a parsed query down its leftmost
 * branch, through ORDER BY wrappers and the left side of a UNION, until they reach a plain SELECT.
 * One returns that SELECT's items; the other reports whether it reads from several sources or from
 * a nested subquery that does. Any other node kind throws NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql {
  public abstract class DASqlAction {
    private readonly System.Data.DataTable fResultTable;

    public DASqlAction() {
      fResultTable = new System.Data.DataTable();
    }
    /// <summary>
    /// For "(A UNION B) ORDER BY x" the items come from A, because only the left branch is
    /// followed.
    /// </summary>
    public static List<SelectItem> GetFirstLevelItems(QueryExpression query) {
      Select querySelect = query as Select;
      if (querySelect != null)
        return querySelect.Items;
      OrderByQuery queryOrder = query as OrderByQuery;
      if (queryOrder != null)
        return GetFirstLevelItems(queryOrder.Query);
      UnionSelect queryUnion = query as UnionSelect;
      if (queryUnion != null)
        return GetFirstLevelItems(queryUnion.Left);
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Recursion follows single subquery sources as deep as they nest, so "SELECT * FROM (SELECT *
    /// FROM t1, t2) s" yields true.
    /// </summary>
    public static bool CheckNeedRelaxConstraint(QueryExpression query) {
      Select querySelect = query as Select;
      if (querySelect != null) {
        if (querySelect.From.Count > 1)
          return true;
        // Precondition: From holds at least one entry.
        TableSubqueryReference subQuery = querySelect.From[0] as TableSubqueryReference;
        return subQuery != null && CheckNeedRelaxConstraint(subQuery.Query);
      }
      OrderByQuery queryOrder = query as OrderByQuery;
      if (queryOrder != null)
        return CheckNeedRelaxConstraint(queryOrder.Query);
      UnionSelect queryUnion = query as UnionSelect;
      if (queryUnion != null)
        return CheckNeedRelaxConstraint(queryUnion.Left);
      throw new System.NotSupportedException();
    }

    public System.Data.DataTable ResultTable {
      get {
        return fResultTable;
      }
    }

    public abstract void SetupResultTable();
    /// <summary>
    /// The base returns null, so callers must handle a subclass that does not override this.
    /// </summary>
    public virtual System.Collections.Generic.List<SelectItem> Items {
      get {
        return null;
      }
    }
  }
}
