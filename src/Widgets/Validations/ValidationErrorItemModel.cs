/*
 * Abstract base of every row in the validation error tree. It holds the caption, the expanded flag
 * and the parent row, and makes each subclass supply a nullable visibility and a map extent.
 * Disposing hides the row by setting IsVisible to false through the subclass override.
 */
using System;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    public abstract class ValidationErrorItemModel : BindableBase, IDisposable
    {
        private string _caption;
        private bool _isExpanded;

        public abstract bool? IsVisible { get; set; }

        public string Caption
        {
            get { return _caption; }
            private set
            {
                _caption = value;
                RaisePropertyChanged(() => Caption);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        public ValidationErrorItemModel ParentItem { get; private set; }

        protected ValidationErrorItemModel(string caption, ValidationErrorItemModel parentItem)
        {
            Caption = caption;
            ParentItem = parentItem;
            IsExpanded = false;
        }

        /// <summary>
        /// Subclasses pass includeResolved on to their error rows when they union extents.
        /// </summary>
        public abstract Envelope GetExtent(bool includeResolved);

        public void Dispose()
        {
            Dispose(true);
        }

        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                // Goes through the overridden setter, so the hide spreads down and up exactly as
                // the subclass's visibility does.
                IsVisible = false;
            }

            _disposed = true;
        }
    }
}
