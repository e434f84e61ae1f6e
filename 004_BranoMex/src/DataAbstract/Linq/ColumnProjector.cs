/*
 * Rewrites an expression so that each largest subtree that can become a column is replaced by a
 * reference to a named column under a new table alias, and collects a declaration for each such
 * column. Nominator first walks the tree bottom-up and marks the nodes that
 * QueryBinder.CanBeColumn accepts and that have no blocked descendant. ColumnProjector.Visit then
 * walks from the top and replaces each marked node it meets, so a marked parent is swapped whole
 * and its children are never visited. The result pairs the rewritten projector with the full
 * column list.
 */
using BranoMex.DataAbstract.Schema;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace BranoMex.DataAbstract.Linq
{
    internal class ProjectedColumns
    {
        private readonly Expression fProjector;
        private readonly ReadOnlyCollection<ColumnDeclaration> fColumns;

        public ProjectedColumns(Expression projector, ReadOnlyCollection<ColumnDeclaration> columns)
        {
            fProjector = projector;
            fColumns = columns;
        }

        public Expression Projector
        {
            get
            {
                return fProjector;
            }
        }

        public ReadOnlyCollection<ColumnDeclaration> Columns
        {
            get
            {
                return fColumns;
            }
        }
    }

    /// <summary>
    /// ColumnProjector
    /// </summary>
    internal class ColumnProjector : ExpressionVisitor
    {
        /// <summary>
        /// Maps an original column to its re-aliased copy, so a column met twice gets one
        /// declaration and one replacement.
        /// </summary>
        private Dictionary<ColumnExpression, ColumnExpression> fColMap;
        private List<ColumnDeclaration> fColumns;
        /// <summary>
        /// Names already taken, seeded from existingColumns, so new columns never reuse an existing
        /// name.
        /// </summary>
        private HashSet<string> fColumnNames;
        private HashSet<Expression> fCandidates;
        private HashSet<TableAlias> fExistingAliases;
        private TableAlias fNewAlias;
        /// <summary>
        /// Counter for generated names; it only grows, even when a suffix was needed.
        /// </summary>
        private int fColno;

        /// <summary>
        /// Appends 1, 2, ... to the base name until the result is free; with "Id" and "Id1" taken,
        /// "Id" becomes "Id2". The caller must add the result to fColumnNames itself.
        /// </summary>
        private string GetUniqueColumnName(string name)
        {
            var baseName = name;
            var n = 0;
            while (fColumnNames.Contains(name))
            {
                n++;
                name = baseName + n;
            }
            return name;
        }

        /// <summary>
        /// With fColno 0 and "c0" already taken this returns "c01", and the next call starts from
        /// "c1".
        /// </summary>
        private string GetNextColumnName()
        {
            var name = GetUniqueColumnName("c" + fColno.ToString());
            fColno++;
            return name;
        }

        public ColumnProjector()
        {
        }

        /// <summary>
        /// existingColumns may be null, which means start empty; otherwise those columns stay first
        /// in the returned list, ahead of any added here.
        /// </summary>
        public static ProjectedColumns ProjectColumns(Expression expression, IEnumerable<ColumnDeclaration> existingColumns, TableAlias newAlias, IEnumerable<TableAlias> existingAliases)
        {
            var projector = new ColumnProjector();

            projector.fColMap = new Dictionary<ColumnExpression, ColumnExpression>();
            projector.fCandidates = new HashSet<Expression>();
            projector.fExistingAliases = new HashSet<TableAlias>(existingAliases);
            projector.fNewAlias = newAlias;

            if (existingColumns != null)
            {
                var columnNames = new HashSet<string>();
                foreach (var existingColumn in existingColumns)
                {
                    columnNames.Add(existingColumn.Name);
                }
                projector.fColumns = new List<ColumnDeclaration>(existingColumns);
                projector.fColumnNames = columnNames;
            }
            else
            {
                projector.fColumns = new List<ColumnDeclaration>();
                projector.fColumnNames = new HashSet<string>();
            }
            // Nomination must finish before Visit runs, because Visit only rewrites nodes found in
            // fCandidates.
            projector.fCandidates = new Nominator().Nominate(expression);

            return new ProjectedColumns(projector.Visit(expression), projector.fColumns.AsReadOnly());
        }

        public static ProjectedColumns ProjectColumns(Expression expression, IEnumerable<ColumnDeclaration> existingColumns, TableAlias newAlias, params TableAlias[] existingAliases)
        {
            // The cast picks the IEnumerable overload, so this call forwards instead of calling
            // itself.
            return ProjectColumns(expression, existingColumns, newAlias, existingAliases as IEnumerable<TableAlias>);
        }

        public override Expression Visit(Expression value)
        {
            if (this.fCandidates.Contains(value))
            {
                string name;
                if (value.NodeType == (ExpressionType)localExpressionsType.Column)
                {
                    var column = value as ColumnExpression;
                    ColumnExpression mapped;
                    if (this.fColMap.TryGetValue(column, out mapped))
                        return mapped;
                    // Only columns under one of the aliases being wrapped are re-exposed; a column
                    // under any other alias is returned unchanged.
                    if (this.fExistingAliases.Contains(column.Alias))
                    {
                        var ordinal = this.GetUniqueColumnName(column.Name);
                        this.fColumns.Add(new ColumnDeclaration(ordinal, column));
                        mapped = new ColumnExpression(column.Type, this.fNewAlias, ordinal);
                        this.fColMap.Add(column, mapped);
                        this.fColumnNames.Add(ordinal);
                        return mapped;
                    }
                    return value;
                }
                else
                {
                    // A computed candidate is not recorded in fColMap, so each time such a node is
                    // reached it declares a fresh generated column.
                    name = this.GetNextColumnName();
                    this.fColumnNames.Add(name);

                    this.fColumns.Add(new ColumnDeclaration(name, value));

                    return new ColumnExpression(value.Type, this.fNewAlias, name);
                }
            }
            return base.Visit(value);
        }

        /// <summary>
        /// Decides which nodes may become columns: a node qualifies only if CanBeColumn accepts it
        /// and nothing below it was blocked.
        /// </summary>
        class Nominator : ExpressionVisitor
        {
            HashSet<Expression> fResults;
            bool fIsBlocked;

            public Nominator()
            {
            }

            public HashSet<Expression> Nominate(Expression expression)
            {
                fResults = new HashSet<Expression>();
                fIsBlocked = false;
                Visit(expression);
                return fResults;
            }

            /// <summary>
            /// Null is returned as is. fIsBlocked is reset so this node is judged by its own
            /// children alone, then ORed with the saved value so a blocked node blocks every
            /// ancestor. A projection's children are not visited, so nothing inside it is
            /// nominated, though the projection itself still may be.
            /// </summary>
            public override Expression Visit(Expression expression)
            {
                if (expression != null)
                {
                    var saveIsBlocked = fIsBlocked;
                    fIsBlocked = false;
                    if (expression.NodeType != (ExpressionType)localExpressionsType.Projection)
                    {
                        base.Visit(expression);
                    }
                    if (!fIsBlocked)
                    {
                        if (QueryBinder.CanBeColumn(expression))
                        {
                            fResults.Add(expression);
                        }
                        else
                        {
                            fIsBlocked = true;
                        }
                    }
                    fIsBlocked |= saveIsBlocked;
                }
                return expression;
            }
        }
    }
}
