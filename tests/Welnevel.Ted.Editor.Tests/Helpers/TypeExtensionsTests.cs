/*
 * Tests the reflection helpers of TypeExtensions on a small private hierarchy. CanBeCreated needs
 * a concrete type with a public constructor. CanBeCastTo accepts only concrete implementers or the
 * target type itself, and walks interfaces and base classes to match open generics. GetBaseTypes
 * lists a type's ancestors without the type itself.
 */
using System;
using System.Collections.Generic;
using Welnevel.Ted.Editor.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Helpers
{
    public class TypeExtensionsTests
    {
        /// <summary>
        /// Panel and Hidden both implement IPanel and differ only in their constructors; Closed
        /// reaches List&lt;&gt; through two generic base classes.
        /// </summary>
        private interface IPanel { }
        private abstract class PanelBase : IPanel { }
        private class Panel : PanelBase { }
        private class Hidden : IPanel { private Hidden() { } }
        private class Generic<T> : List<T> { }
        private class Closed : Generic<int> { }

        [Fact]
        public void CanBeCreated_NeedsConcreteTypeWithPublicConstructor()
        {
            // Panel is itself a private nested class yet passes, so only the constructor's access
            // decides, not the type's.
            Assert.True(typeof(Panel).CanBeCreated());
            Assert.False(typeof(PanelBase).CanBeCreated());
            Assert.False(typeof(IPanel).CanBeCreated());
            Assert.False(typeof(Hidden).CanBeCreated());
        }

        [Fact]
        public void CanBeCastTo_RefusesAbstractPluggedTypesButAcceptsTheSameType()
        {
            Assert.True(typeof(Panel).CanBeCastTo<IPanel>());
            Assert.True(typeof(IPanel).CanBeCastTo<IPanel>());
            // PanelBase implements IPanel but is abstract, so it is refused, while IPanel to
            // IPanel above passes even though an interface is abstract too.
            Assert.False(typeof(PanelBase).CanBeCastTo<IPanel>());
            Assert.False(typeof(string).CanBeCastTo<IPanel>());
            // A null type gives false rather than throwing.
            Assert.False(((Type)null).CanBeCastTo<IPanel>());
        }

        [Fact]
        public void CanBeCastTo_MatchesOpenGenericsThroughInterfacesAndBaseClasses()
        {
            Assert.True(typeof(List<int>).CanBeCastTo(typeof(IEnumerable<>)));
            Assert.True(typeof(Closed).CanBeCastTo(typeof(Generic<>)));
            // Closed matches List<> only through Generic<int>, two base classes up.
            Assert.True(typeof(Closed).CanBeCastTo(typeof(List<>)));
            Assert.False(typeof(Closed).CanBeCastTo(typeof(Dictionary<,>)));
            Assert.False(typeof(Generic<>).CanBeCastTo(typeof(IPanel)));
        }

        [Fact]
        public void GetBaseTypes_RunsFromTheDirectBaseUpToObject()
        {
            // The list begins at the direct base, leaves out Panel itself and holds no interfaces.
            // An interface has no base type, so it gives an empty list.
            Assert.Equal(new[] { typeof(PanelBase), typeof(object) }, typeof(Panel).GetBaseTypes());
            Assert.Empty(typeof(IPanel).GetBaseTypes());
        }
    }
}
