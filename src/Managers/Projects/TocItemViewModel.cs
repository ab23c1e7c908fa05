using System;
using DevExpress.Mvvm;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    /// <summary>
    /// Common part of the table-of-contents entries: identity from the project's TOC, the parent
    /// group, node expansion, initialisation and the selected-feature count.
    /// </summary>
    public abstract class TocItemViewModel : BindableBase, IDisposable
    {
        private bool _isExpanded;
        private bool _disposed;

        /// <summary>
        /// The id is the one kept in the user's project settings. Only layer entries carry scale
        /// limits; a group has none (0).
        /// </summary>
        protected TocItemViewModel(ProjectTocItemDTO item, TocGroupViewModel parentGroup)
        {
            Id = item.Id;
            Name = item.Name;
            ParentGroup = parentGroup;

            var tocLayer = item as ProjectTocLayerDTO;
            if (tocLayer != null)
            {
                MinScale = tocLayer.MinScale;
                MaxScale = tocLayer.MaxScale;
            }
        }

        public event EventHandler Initialized;

        public int Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Null for the items at the top of the tree.
        /// </summary>
        public TocGroupViewModel ParentGroup { get; private set; }

        public double MinScale { get; private set; }

        public double MaxScale { get; private set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        public abstract bool IsInitialized { get; protected set; }

        public abstract bool HasFeatures { get; }

        public abstract int SelectedFeaturesCount { get; }

        public string SelectedFeaturesCountCaption
        {
            get
            {
                var selectedCount = SelectedFeaturesCount;

                if (selectedCount < 1)
                    return string.Empty;

                if (selectedCount == 1)
                    return string.Format("1 {0}", Messages.SelectedFeature.ToLower());

                if (selectedCount < 5)
                    return string.Format("{0:n0} {1}", selectedCount, Messages.SelectedFeatures_2_4.ToLower());

                return string.Format("{0:n0} {1}", selectedCount, Messages.SelectedFeatures_5.ToLower());
            }
        }

        protected void OnInitialized()
        {
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// After a change of this item's visibility the parent group's tri-state check is derived
        /// again from its children, which passes the change on up the tree.
        /// </summary>
        protected void UpdateParentCheckState()
        {
            if (ParentGroup != null)
                ParentGroup.IsVisible = ParentGroup.DetermineCheckState();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                Initialized = null;
            }

            _disposed = true;
        }
    }
}
