// Stand-in for DevExpress (criteria operators), written from this program's calls.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Only Equal exists in this stub; DevExpress also defines NotEqual, Greater, Less and other
    /// comparison operators.
    /// </summary>
    public enum BinaryOperatorType { Equal }

    /// <summary>
    /// Only Not exists here; DevExpress also has IsNull, Minus, Plus and BitwiseNot.
    /// </summary>
    public enum UnaryOperatorType { Not }

    public enum GroupOperatorType { And, Or }

    /// <summary>
    /// Only Contains exists here, while DevExpress defines many more functions, such as StartsWith
    /// and Iif.
    /// </summary>
    public enum FunctionOperatorType { Contains }

    /// <summary>
    /// Empty in this stub, so only the zero value exists; DevExpress defines Exists, Count, Max,
    /// Min, Avg, Sum and others.
    /// </summary>
    public enum Aggregate { }

    public interface IClientCriteriaVisitor
    {
        object Visit(JoinOperand theOperand);
        object Visit(OperandProperty theOperand);
        object Visit(AggregateOperand theOperand);
        object Visit(FunctionOperator theOperator);
        object Visit(OperandValue theOperand);
        object Visit(GroupOperator theOperator);
        object Visit(InOperator theOperator);
        object Visit(UnaryOperator theOperator);
        object Visit(BinaryOperator theOperator);
        object Visit(BetweenOperator theOperator);
    }

    /// <summary>
    /// A criteria tree node. Equality is structural and order-sensitive. And/Or (and &amp;, |) skip
    /// null operands, merge the operands of groups of the same kind, and give the single operand
    /// itself (or null) when fewer than two remain.
    /// </summary>
    public abstract class CriteriaOperator
    {
        public abstract object Accept(IClientCriteriaVisitor visitor);

        /// <summary>The node's kind and children, in order: what equality compares.</summary>
        internal abstract IEnumerable<object> Parts { get; }

        public override bool Equals(object obj) => obj is CriteriaOperator other && other.GetType() == GetType() && Parts.SequenceEqual(other.Parts);

        public override int GetHashCode() => Parts.Aggregate(GetType().GetHashCode(), (hash, part) => hash * 31 + (part?.GetHashCode() ?? 0));

        public static CriteriaOperator And(CriteriaOperator left, CriteriaOperator right) => Combine(GroupOperatorType.And, left, right);

        public static CriteriaOperator Or(CriteriaOperator left, CriteriaOperator right) => Combine(GroupOperatorType.Or, left, right);

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) => And(left, right);

        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) => Or(left, right);

        private static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            var list = operands.SelectMany(o => o is GroupOperator g && g.OperatorType == type ? g.Operands : o == null ? Enumerable.Empty<CriteriaOperator>() : new[] { o }).ToList();
            return list.Count > 1 ? new GroupOperator(type, list) : list.FirstOrDefault();
        }
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) => PropertyName = propertyName;

        /// <summary>A property name or a dotted path ("ErrorDetail.IsResolved").</summary>
        public string PropertyName { get; }

        internal override IEnumerable<object> Parts => new object[] { PropertyName };

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) => Value = value;

        public object Value { get; }

        internal override IEnumerable<object> Parts => new[] { Value };

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class BinaryOperator : CriteriaOperator
    {
        /// <summary>[propertyName] = value.</summary>
        public BinaryOperator(string propertyName, object value)
            : this(new OperandProperty(propertyName), new OperandValue(value), BinaryOperatorType.Equal) { }

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        public CriteriaOperator LeftOperand { get; }
        public CriteriaOperator RightOperand { get; }
        public BinaryOperatorType OperatorType { get; }

        internal override IEnumerable<object> Parts => new object[] { OperatorType, LeftOperand, RightOperand };

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand)
        {
            OperatorType = operatorType;
            Operand = operand;
        }

        public UnaryOperatorType OperatorType { get; }
        public CriteriaOperator Operand { get; }

        internal override IEnumerable<object> Parts => new object[] { OperatorType, Operand };

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = operands.ToList();
        }

        public GroupOperatorType OperatorType { get; }
        public List<CriteriaOperator> Operands { get; }

        internal override IEnumerable<object> Parts => Operands.Prepend<object>(OperatorType);

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }

        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = operands.ToList();
        }

        public FunctionOperatorType OperatorType { get; }
        public List<CriteriaOperator> Operands { get; }

        internal override IEnumerable<object> Parts => Operands.Prepend<object>(OperatorType);

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand;
            Operands = operands.ToList();
        }

        public CriteriaOperator LeftOperand { get; }
        public List<CriteriaOperator> Operands { get; }

        internal override IEnumerable<object> Parts => Operands.Prepend(LeftOperand);

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression;
            BeginExpression = beginExpression;
            EndExpression = endExpression;
        }

        public CriteriaOperator TestExpression { get; }
        public CriteriaOperator BeginExpression { get; }
        public CriteriaOperator EndExpression { get; }

        internal override IEnumerable<object> Parts => new object[] { TestExpression, BeginExpression, EndExpression };

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class JoinOperand : CriteriaOperator
    {
        public JoinOperand(string joinTypeName, CriteriaOperator condition, Aggregate type, CriteriaOperator aggregatedExpression)
        {
            JoinTypeName = joinTypeName;
            Condition = condition;
            AggregateType = type;
            AggregatedExpression = aggregatedExpression;
        }

        public string JoinTypeName { get; }
        public CriteriaOperator Condition { get; }
        public Aggregate AggregateType { get; }
        public CriteriaOperator AggregatedExpression { get; }

        internal override IEnumerable<object> Parts => new object[] { JoinTypeName, Condition, AggregateType, AggregatedExpression };

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }

    public class AggregateOperand : CriteriaOperator
    {
        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate type, CriteriaOperator condition)
        {
            CollectionProperty = collectionProperty;
            AggregatedExpression = aggregatedExpression;
            AggregateType = type;
            Condition = condition;
        }

        public OperandProperty CollectionProperty { get; }
        public CriteriaOperator AggregatedExpression { get; }
        public Aggregate AggregateType { get; }
        public CriteriaOperator Condition { get; }

        internal override IEnumerable<object> Parts => new object[] { CollectionProperty, AggregatedExpression, AggregateType, Condition };

        public override object Accept(IClientCriteriaVisitor visitor) => visitor.Visit(this);
    }
}
