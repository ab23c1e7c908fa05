// Stand-in for DevExpress (criteria evaluator), written from this program's calls.
using System;
using System.ComponentModel;
using System.Linq;

namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>
    /// Evaluates a criteria on objects: properties by name or dotted path (the first step looked up
    /// in the given descriptors when they fit the object), equality, Not, And/Or groups and the
    /// ordinal substring test Contains. A null criteria fits every object.
    /// </summary>
    public class ExpressionEvaluator
    {
        private readonly PropertyDescriptorCollection _properties;
        private readonly CriteriaOperator _criteria;

        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria)
        {
            _properties = properties;
            _criteria = criteria;
        }

        public bool Fit(object theObject) => _criteria == null || Evaluate(_criteria, theObject) is true;

        private object Evaluate(CriteriaOperator op, object o) => op switch
        {
            OperandValue value => value.Value,
            OperandProperty property => GetValue(o, property.PropertyName),
            BinaryOperator binary => Equals(Evaluate(binary.LeftOperand, o), Evaluate(binary.RightOperand, o)) == (binary.OperatorType == BinaryOperatorType.Equal),
            UnaryOperator unary => !(Evaluate(unary.Operand, o) is true),
            GroupOperator group => group.OperatorType == GroupOperatorType.And
                ? group.Operands.All(x => Evaluate(x, o) is true)
                : group.Operands.Any(x => Evaluate(x, o) is true),
            FunctionOperator function when function.Operands.Count == 2 =>
                Evaluate(function.Operands[0], o)?.ToString() is string text && Evaluate(function.Operands[1], o)?.ToString() is string part && text.Contains(part),
            _ => throw new NotSupportedException("Criteria not supported by the evaluator: " + op?.GetType().Name),
        };

        private object GetValue(object o, string path)
        {
            var properties = _properties;
            foreach (var name in path.Split('.'))
            {
                if (o == null)
                {
                    return null;
                }
                var descriptor = properties?.Find(name, false);
                if (descriptor == null || !descriptor.ComponentType.IsInstanceOfType(o))
                {
                    descriptor = TypeDescriptor.GetProperties(o).Find(name, false)
                        ?? throw new ArgumentException($"{o.GetType().Name} has no property '{name}'.", nameof(path));
                }
                o = descriptor.GetValue(o);
                properties = null;
            }
            return o;
        }
    }
}
