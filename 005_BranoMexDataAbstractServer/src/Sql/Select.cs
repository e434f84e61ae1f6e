using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// The SELECT clause is the plural form of a SELECT query term.
    ///
    /// A SELECT <b>clause</b> is a part of a SELECT <b>query-term</b>.
    /// </summary>
    public class Select : SimpleTable
    {
        /// <summary>
        /// Writes the clauses in the fixed SQL order: TOP, SKIP, qualifier, columns, FROM, WHERE,
        /// GROUP BY, HAVING.
        /// </summary>
        public override void Reconstruct(OutputOptions output)
        {
            Select select = this;
            output.Append("SELECT");
            if (Top != null)
            {
                output.Append(" TOP ");
                Top.Reconstruct(output);
            }
            if (Skip != null)
            {
                output.Append(" SKIP ");
                Skip.Reconstruct(output);
            }
            // Any qualifier other than All or Distinct writes nothing.
            switch (Qualifier)
            {
                case SelectQualifier.All: output.Append(" ALL"); break;
                case SelectQualifier.Distinct: output.Append(" DISTINCT"); break;
            }
            output.Append(" ");
            // No select items means all columns, so the star is written instead of a list.
            if (select.Items.Count == 0)
                output.Append("*");
            for (int i = 0; i < select.Items.Count; i++)
            {
                if (i > 0)
                    output.Append(", ");
                select.Items[i].Reconstruct(output);
            }
            // FROM is always written; an empty From list would produce invalid SQL.
            output.Append(" FROM ");
            bool first = true;
            // Plain table references come first, comma separated; a separate flag is needed
            // because skipped joins make the index unusable for deciding the first comma.
            for (int i = 0; i < select.From.Count; i++)
            {
                // Write only the table references that are not table joins
                if (select.From[i] is TableJoinReference)
                    continue;
                if (!first)
                    output.Append(", ");
                select.From[i].Reconstruct(output);
                first = false;
            }
            // Now write the table joins
            for (int i = 0; i < select.From.Count; i++)
            {
                // Joins are written after all plain tables and without commas, so each join is
                // expected to write its own leading text.
                if (select.From[i] is TableJoinReference)
                    select.From[i].Reconstruct(output);
            }

            // Each clause writes its own leading space, so no separator is appended between them.
            if (WhereClause != null)
                WhereClause.Reconstruct(output);
            if (GroupByClause != null)
                GroupByClause.Reconstruct(output);
            if (HavingClause != null)
                HavingClause.Reconstruct(output);
        }
        #region Fields
        private SelectQualifier fSelectQualifier;	// All, Distinct, or none
        private List<SelectItem> fItems = new List<SelectItem>();
        private List<TableReference> fFrom = new List<TableReference>();			// cannot be empty
        private Expression fTop;			// number of entries to return
        private Expression fSkip;			// first entry to return

        private WhereClause fWhereClause;	// optional
        private HavingClause fHavingClause;	// optional
        private GroupByClause fGroupByClause;	// optional
        #endregion

        #region Properties

        /// <summary>
        /// Selection qualifier: All, Distinct, or None
        /// </summary>
        public SelectQualifier Qualifier
        {
            get { return fSelectQualifier; }
            set { fSelectQualifier = value; }
        }

        /// <summary>
        /// The select items.
        /// </summary>
        public List<SelectItem> Items
        {
            get { return fItems; }
        }

        /// <summary>
        /// The from items.
        /// </summary>
        public List<TableReference> From
        {
            get { return fFrom; }
        }

        public Expression Top
        {
            get { return fTop; }
            set { fTop = value; }
        }

        public Expression Skip
        {
            get { return fSkip; }
            set { fSkip = value; }
        }

        /// <summary>
        /// The where clause.
        /// </summary>
        public WhereClause WhereClause
        {
            get { return fWhereClause; }
            set { fWhereClause = value; }
        }
        /// <summary>
        /// The having clause.
        /// </summary> 
        public HavingClause HavingClause
        {
            get { return fHavingClause; }
            set { fHavingClause = value; }
        }
        /// <summary>
        /// The group by clause.
        /// </summary> 
        public GroupByClause GroupByClause
        {
            get { return fGroupByClause; }
            set { fGroupByClause = value; }
        }
        #endregion

        #region Constructors
        public Select()
            : base()
        {
        }
        public Select(SourcePosition position)
            : base(position)
        {
        }
        public Select(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }
}
