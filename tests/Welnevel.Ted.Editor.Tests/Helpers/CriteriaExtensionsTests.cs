/*
 * Checks that RemoveCriteriaByFieldName strips every condition that names a field from a
 * DevExpress criteria tree and leaves the rest. One AND group mixes binary, unary, function,
 * between, in and aggregate operators that reference IsSelected in different places, next to three
 * controls that do not. The test compares the result with a newly built group and checks that an
 * empty field name gives null.
 */
using DevExpress.Data.Filtering;
using Welnevel.Ted.Editor.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Helpers
{
    public class CriteriaExtensionsTests
    {
        /// <summary>
        /// The same IsSelected operand is reused on the left, the right and the argument side of
        /// the operators below, so the removal has to find the field in any operand position.
        /// </summary>
        private static readonly OperandProperty Selected = new OperandProperty("IsSelected");
        private static readonly OperandProperty Code = new OperandProperty("Code");

        [Fact]
        public void RemoveCriteriaByFieldName_DropsEveryConditionOnTheFieldAndKeepsTheRest()
        {
            var name = new BinaryOperator("Name", "n");
            // A count over Parts with no condition has no IsSelected inside, so it must come
            // through untouched.
            var count = new BinaryOperator(new AggregateOperand(new OperandProperty("Parts"), null, default(Aggregate), null), new OperandValue(1), BinaryOperatorType.Equal);
            // A join whose condition names only Name, so it must also come through untouched.
            var joinCount = new BinaryOperator(new JoinOperand("Part", new BinaryOperator("Name", "p"), default(Aggregate), null), new OperandValue(1), BinaryOperatorType.Equal);
            // The first five conditions and the last aggregate each name IsSelected, the In on
            // Code names it in just one of its list values, and name, count and joinCount never
            // name it.
            var filter = new GroupOperator(GroupOperatorType.And, new CriteriaOperator[]
            {
                new BinaryOperator("IsSelected", true),
                new UnaryOperator(UnaryOperatorType.Not, new BinaryOperator(Code, Selected, BinaryOperatorType.Equal)),
                new FunctionOperator(FunctionOperatorType.Contains, Selected, new OperandValue("a")),
                new BetweenOperator(Selected, new OperandValue(1), new OperandValue(2)),
                new InOperator(Selected, new[] { new OperandValue(1) }),
                new InOperator(Code, new CriteriaOperator[] { Selected, new OperandValue("x") }),
                name,
                count,
                joinCount,
                new AggregateOperand(new OperandProperty("Parts"), null, default(Aggregate), new BinaryOperator("IsSelected", true)),
            });

            var result = filter.RemoveCriteriaByFieldName("IsSelected");

            // Four conditions remain: the In on Code loses only its IsSelected value and keeps
            // 'x', and the three controls keep their order. Comparing with a newly built group
            // relies on the operators' own Equals.
            var expected = new GroupOperator(GroupOperatorType.And, new CriteriaOperator[] { new InOperator(Code, new[] { new OperandValue("x") }), name, count, joinCount });
            Assert.Equal(expected, result);
            // An empty field name gives null rather than the unchanged filter.
            Assert.Null(filter.RemoveCriteriaByFieldName(""));
        }
    }
}
