/*
 * Abstract base for legend entries. It holds a caption, an expansion flag and the owning
 * table-of-contents layer, and raises change notifications through BindableBase. It also provides
 * the dispose pattern that subclasses extend by overriding Dispose(bool) and then calling this
 * base version.
 */
using DevExpress.Mvvm;
using System;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public abstract class LegendItemViewModel : BindableBase, IDisposable
    {
        public const string DeletedFeaturesLegendItemLabel = "DELETED";

        private string _caption;
        private bool _isExpanded;
        private bool _disposed;

        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
                RaisePropertyChanged(() => Caption);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Unlike Caption, which notifies on every set, IsExpanded notifies only when the
                // value actually changes, so setting the same value twice raises nothing.
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        public TocLayerViewModel TocLayer { get; private set; }

        protected LegendItemViewModel(TocLayerViewModel tocLayer)
        {
            TocLayer = tocLayer;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clears the layer reference on the first call only; the flag turns every later call into
        /// a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                TocLayer = null;
            }

            _disposed = true;
        }
    }
}
