/*
 * Removes every condition that refers to a given field name from a DevExpress criteria tree by
 * rebuilding the tree with a visitor. The extension method hands the criteria to one shared
 * visitor instance, which stores the field name and then walks the tree. Each Visit returns a new
 * node, the unchanged node for leaves, or null when that node must be dropped. Null passes upward
 * until it reaches a group or an In list, which leave out the dropped item; operators that need
 * all their operands are dropped as a whole.
 */
namespace Welnevel.Ted.Editor.Helpers
{
    using System.Collections.Generic;

    using DevExpress.Data.Filtering;

    public static class CriteriaHelper
    {
        #region Class members

        /// <summary>
        /// Created lazily on first use and then reused for every call, so its stored field name is
        /// overwritten by each removal.
        /// </summary>
        private static RemoveCriteriaVisitor _visitor;

        #endregion

        #region Properties

        private static RemoveCriteriaVisitor Visitor => _visitor ?? (_visitor = new RemoveCriteriaVisitor());

        #endregion

        #region Methods

        public static CriteriaOperator RemoveCriteriaByFieldName(this CriteriaOperator op, string fieldToRemove)
        {
            return Visitor.RemoveCriteriaByFieldName(fieldToRemove, op);
        }

        #endregion
    }

    public class RemoveCriteriaVisitor : IClientCriteriaVisitor
    {
        #region Class members

        private string _fieldToRemove = string.Empty;

        #endregion

        #region Methods

        public CriteriaOperator RemoveCriteriaByFieldName(string fieldToRemove, CriteriaOperator op)
        {
            // A null or empty field name returns null rather than the original criteria.
            if (string.IsNullOrEmpty(fieldToRemove))
            {
                return null;
            }

            // Set before traversal because the Visit methods compare against it instead of
            // receiving it as an argument.
            _fieldToRemove = fieldToRemove;
            // The result is null when the root itself refers to the field, e.g. removing B from
            // [B] = 1.
            return op.Accept(this) as CriteriaOperator;
        }

        #endregion

        #region IClientCriteriaVisitor interface implementation

        public object Visit(JoinOperand theOperand)
        {
            var newConditionOperator = theOperand.Condition?.Accept(this) as CriteriaOperator;
            var newAggregatedExpression = theOperand.AggregatedExpression?.Accept(this) as CriteriaOperator;

            // A join whose condition or aggregated expression touches the field is removed as a
            // whole; an absent part, as in a plain count, stays absent.
            if ((!ReferenceEquals(theOperand.Condition, null) && newConditionOperator == null)
                || (!ReferenceEquals(theOperand.AggregatedExpression, null) && newAggregatedExpression == null))
            {
                return null;
            }

            return new JoinOperand(
                theOperand.JoinTypeName,
                newConditionOperator,
                theOperand.AggregateType,
                newAggregatedExpression);
        }

        public object Visit(OperandProperty theOperand)
        {
            // Matching uses ordinal, case-sensitive string equality, so 'name' does not remove
            // [Name].
            if (theOperand.PropertyName == _fieldToRemove)
            {
                return null;
            }

            return theOperand;
        }

        public object Visit(AggregateOperand theOperand)
        {
            // The collection, condition and aggregated expression are all visited; absent parts
            // stay absent and only parts that refer to the field remove the aggregate.
            var newCollectionProperty = theOperand.CollectionProperty?.Accept(this) as OperandProperty;
            var newConditionOperator = theOperand.Condition?.Accept(this) as CriteriaOperator;
            var newAggregatedExpression = theOperand.AggregatedExpression?.Accept(this) as CriteriaOperator;

            if ((!ReferenceEquals(theOperand.Condition, null) && newConditionOperator == null)
                || (!ReferenceEquals(theOperand.AggregatedExpression, null) && newAggregatedExpression == null)
                || (!ReferenceEquals(theOperand.CollectionProperty, null) && newCollectionProperty == null))
            {
                return null;
            }

            return new AggregateOperand(
                newCollectionProperty,
                newAggregatedExpression,
                theOperand.AggregateType,
                newConditionOperator);
        }

        public object Visit(FunctionOperator theOperator)
        {
            var newOperands = new List<CriteriaOperator>();
            foreach (var op in theOperator.Operands)
            {
                var newOp = op.Accept(this) as CriteriaOperator;

                // we found a CriteriaOperator that has to be removed
                if (newOp == null)
                {
                    // Any removed argument drops the whole function call, e.g. removing B from
                    // Contains([B], 'x') leaves nothing of it.
                    return null;
                }

                newOperands.Add(newOp);
            }

            return new FunctionOperator(theOperator.OperatorType, newOperands);
        }

        public object Visit(OperandValue theOperand)
        {
            // Constants never refer to a field and are kept as they are.
            return theOperand;
        }

        public object Visit(GroupOperator theOperator)
        {
            var newOperands = new List<CriteriaOperator>();
            foreach (var op in theOperator.Operands)
            {
                var newOp = op.Accept(this) as CriteriaOperator;

                if (newOp != null)
                {
                    // Removed operands are left out, so removing B from [A] = 1 And [B] = 2 gives
                    // a group with only [A] = 1. A group whose operands are all removed stays as
                    // an empty group rather than becoming null.
                    newOperands.Add(newOp);
                }
            }

            return new GroupOperator(theOperator.OperatorType, newOperands);
        }

        public object Visit(InOperator theOperator)
        {
            var newLeftOperand = theOperator.LeftOperand.Accept(this) as CriteriaOperator;
            var newOperands = new List<CriteriaOperator>();
            foreach (var op in theOperator.Operands)
            {
                var newOp = op.Accept(this) as CriteriaOperator;

                if (newOp != null)
                {
                    // Removed items of the value list are left out, but the operator itself is
                    // dropped only when its left side refers to the field.
                    newOperands.Add(newOp);
                }
            }

            if (newLeftOperand == null)
            {
                return null;
            }

            return new InOperator(newLeftOperand, newOperands);
        }

        public object Visit(UnaryOperator theOperator)
        {
            var newOperand = theOperator.Operand.Accept(this) as CriteriaOperator;

            if (newOperand == null)
            {
                return null;
            }

            return new UnaryOperator(theOperator.OperatorType, newOperand);
        }

        public object Visit(BinaryOperator theOperator)
        {
            var newLeftOperand = theOperator.LeftOperand.Accept(this) as CriteriaOperator;
            var newRightOperand = theOperator.RightOperand.Accept(this) as CriteriaOperator;

            // Both sides must survive; removing B from [A] > [B] drops the comparison, and a
            // parent group then leaves it out.
            if (newLeftOperand == null || newRightOperand == null)
            {
                return null;
            }

            return new BinaryOperator(newLeftOperand, newRightOperand, theOperator.OperatorType);
        }

        public object Visit(BetweenOperator theOperator)
        {
            var newTestExpression = theOperator.TestExpression.Accept(this) as CriteriaOperator;
            var newBeginExpression = theOperator.BeginExpression.Accept(this) as CriteriaOperator;
            var newEndExpression = theOperator.EndExpression.Accept(this) as CriteriaOperator;

            // All three parts must survive, or the whole range test is dropped.
            if (newTestExpression == null || newBeginExpression == null || newEndExpression == null)
            {
                return null;
            }

            return new BetweenOperator(newTestExpression, newBeginExpression, newEndExpression);
        }

        #endregion
    }
}
