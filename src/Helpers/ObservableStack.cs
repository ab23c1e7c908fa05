using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Welnevel.Ted.Editor.Helpers
{
    /// <summary>
    /// Represents a variable size last-in-first-out (LIFO) collection of instances of the same specified type.
    /// </summary>
    /// <typeparam name="T">Specifies the type of elements in the stack.</typeparam>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies")]
    public class ObservableStack<T> : INotifyCollectionChanged, IEnumerable<T>
    {
        /// <summary>
        /// The top of the stack is the last list element. Push and Pop work at the end, and
        /// enumeration runs bottom to top, unlike Stack&lt;T&gt;.
        /// </summary>
        readonly ObservableCollection<T> _stack = new ObservableCollection<T>();

        public ObservableStack() {
            // Inner events are re-raised with this stack as sender, so listeners never see the
            // inner collection.
            _stack.CollectionChanged += _stack_CollectionChanged;
        }

        /// <summary>
        /// Initializes new instance of Stack containing elements copied from the specified collection.<br/>
        /// Elements are pushed onto the stack in the same order they are read by the enumerator of collection.
        /// </summary>
        /// <param name="items">The collection whose elements are copied to the new stack.</param>
        public ObservableStack(IEnumerable<T> items) :this() {
            // The last item read from items ends up on top.
            foreach (T item in items)
                _stack.Add(item);
        }

        /// <summary>
        /// Gets the number of elements contained in the Stack.
        /// </summary>
        public int Count => _stack.Count;
        public bool IsEmpty => _stack.Count == 0;

        /// <summary>
        /// Gets value indicating whether an element is in the Stack.
        /// </summary>
        /// <param name="item">Item to look for.</param>
        /// <returns>true if item is found, false otherwise.</returns>
        public bool Contains(T item) {
            return _stack.Contains(item);
        }

        /// <summary>
        /// Returns the object at the top of the Stack without removing it.
        /// </summary>
        public T Peek() {
            // An empty stack throws instead of returning a default value; Pop inherits this.
            if (IsEmpty)
                throw new InvalidOperationException("Stack is empty!");

            return _stack[_stack.Count - 1];
        }

        /// <summary>
        /// Removes and returns the object at the top of the Stack.
        /// </summary>
        public T Pop() {
            T popped = Peek();
            _stack.RemoveAt(_stack.Count - 1);

            return popped;
        }

        /// <summary>
        /// Inserts an object at the top of the stack.
        /// </summary>
        public void Push(T item) {
            // Each Push raises an Add event at index Count - 1.
            _stack.Add(item);
        }

        public void Clear() {
            // Raises a single Reset event, not one removal per item.
            _stack.Clear();
        }

        #region Local watchers

        /// <summary>Occurs when an item is added, removed, changed, moved, or the entire list is refreshed.</summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        void _stack_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (CollectionChanged != null)
                CollectionChanged(this, e);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator() {
            // Enumeration runs bottom to top. Changing the stack during enumeration makes the
            // enumerator throw.
            return _stack.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        #endregion
    }
}
