/*
 * A legend entry that groups child legend entries in an observable list and disposes all of them
 * when it is disposed.
 */
using System.Collections.ObjectModel;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public class LegendGroupViewModel : LegendItemViewModel
    {
        private bool _disposed;
        private ObservableCollection<LegendItemViewModel> _legendItems;

        public ObservableCollection<LegendItemViewModel> LegendItems
        {
            get { return _legendItems; }
            set
            {
                _legendItems = value;
                RaisePropertyChanged(() => LegendItems);
            }
        }

        public LegendGroupViewModel(TocLayerViewModel tocLayer)
            : base(tocLayer)
        {

        }

        /// <summary>
        /// Each child is disposed before the list is swapped for an empty one, and the setter
        /// raises a change notification so bound views see the empty list. The base call then drops
        /// the layer reference, and the local flag makes repeat calls return at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                foreach (var item in this.LegendItems)
                {
                    item.Dispose();
                }
                LegendItems = new ObservableCollection<LegendItemViewModel>();
            }

            base.Dispose(disposing);
            _disposed = true;
        }
    }
}
