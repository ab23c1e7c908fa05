/*
 * Tests ObservableStack as a last-in, first-out stack that raises CollectionChanged. The
 * constructor stacks the given items in order, Push raises Add, Pop raises Remove and returns the
 * top item, and Peek and Pop on an empty stack throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Welnevel.Ted.Editor.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Helpers
{
    public class ObservableStackTests
    {
        [Fact]
        public void PopReturnsTheTopItemEvenWhenAnEqualOneLiesBelowAndRaisesChanges()
        {
            // After construction b is on top and a at the bottom, as the second Pop returning b
            // and the leftover [a] show. The handler is attached afterwards, so no event from
            // construction is seen here.
            var stack = new ObservableStack<string>(new[] { "a", "b" });
            var actions = new List<NotifyCollectionChangedAction>();
            stack.CollectionChanged += (s, e) => { Assert.Same(stack, s); actions.Add(e.Action); };

            // The stack now holds two equal strings. Pop must remove the top one by position: if
            // it removed the first equal item found, it could take the bottom a, and the next Pop
            // would return a instead of b.
            stack.Push("a");
            Assert.Equal("a", stack.Peek());
            Assert.Equal("a", stack.Pop());
            Assert.Equal("b", stack.Pop());
            Assert.Equal(new[] { "a" }, stack);
            // There are exactly three actions: Peek raises none, Push raises one Add and each Pop
            // raises one Remove, always with the stack itself as sender.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Remove }, actions);
        }

        [Fact]
        public void PeekAndPopOfAnEmptyStackThrow()
        {
            var stack = new ObservableStack<int>();
            // An empty stack throws on both calls rather than returning a default value.
            Assert.Throws<InvalidOperationException>(() => stack.Peek());
            Assert.Throws<InvalidOperationException>(() => stack.Pop());
        }
    }
}
