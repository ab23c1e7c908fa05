using System.Collections.Generic;
using System.Linq;

namespace Welnevel.Ted.Editor.Widgets.Snapping
{
    /// <summary>
    /// The snap pairs found at one position, one of which is the selected pair.
    /// </summary>
    public class SnapResult : List<SnapPair>
    {
        private int _selectedIndex;

        public SnapResult()
        {
        }

        /// <summary>
        /// A null list (no candidates) gives an empty result.
        /// </summary>
        public SnapResult(IList<SnapPair> pairs) : base(pairs ?? Enumerable.Empty<SnapPair>())
        {
        }

        /// <summary>
        /// The selected pair; null when the result is empty.
        /// </summary>
        public SnapPair SnapPair
        {
            get { return Count > 0 ? this[_selectedIndex] : null; }
        }

        /// <summary>
        /// An index outside the pairs is ignored.
        /// </summary>
        public void SelectSnapPairByIndex(int index)
        {
            if (index >= 0 && index < Count)
            {
                _selectedIndex = index;
            }
        }

        /// <summary>
        /// After the last pair the first one is selected again.
        /// </summary>
        public void SelectNextSnapPair()
        {
            if (Count > 0)
            {
                _selectedIndex = (_selectedIndex + 1) % Count;
            }
        }

        /// <summary>
        /// Equal when both hold equal pairs in the same order, whichever is selected, so a snap to
        /// the same spot keeps the user's choice.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SnapResult;
            return other != null && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            return Count;
        }
    }
}
