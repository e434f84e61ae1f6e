/*
 * Walks a tree of SQL actions: Visit dispatches each node by runtime type, a join visits its left
 * side then its right, and a select is a leaf that subclasses handle by overriding VisitSelect.
 */
using System;
using System.Linq.Expressions;

using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql
{
    public class ActionVisitor
    {
        protected virtual void VisitSelect(SelectAction action)
        {
        }

        protected virtual void VisitJoin(JoinAction action)
        {
            Visit(action.Left);
            Visit(action.Right);
        }

        protected virtual void Visit(DASqlAction action)
        {
            SelectAction s = action as SelectAction;
            if (s != null)
            {
                VisitSelect(s);
                return;
            }

            JoinAction j = action as JoinAction;
            if (j != null)
            {
                this.VisitJoin(j);
                return;
            }
            // Reached by any other action type and by null, since both casts then yield null.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Builds no result table itself; Left and Right stay null until set, and visiting a null side
    /// throws.
    /// </summary>
    public sealed class JoinAction : DASqlAction
    {
        public override void SetupResultTable()
        {
        }

        private DASqlAction fLeft;
        public DASqlAction Left
        {
            get { return fLeft; }
            set { fLeft = value; }
        }

        private DASqlAction fRight;
        public DASqlAction Right
        {
            get { return fRight; }
            set { fRight = value; }
        }
    }
}
