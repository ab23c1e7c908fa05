/*
 * Shared base for tree rows that contain other rows, whose Items hold layer and group rows. It
 * keeps a three-state visibility. Setting it pushes a definite value down to child layers and
 * groups, then asks the parent group to recompute its own state from its children, so a check box
 * change spreads both down and up. Error counts and extents are computed on demand by flattening
 * the errors of child layers and child groups. RaiseGroupPropertyChanged forwards change
 * notifications up the parent chain so every ancestor refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    public abstract class ValidationErrorGroupItemModel : ValidationErrorItemModel
    {
        private bool? _isVisible;
        /// <summary>
        /// Set while the setter runs, so that children calling back into this row's setter are
        /// ignored until the push down is finished.
        /// </summary>
        private bool _reEntranceCheck;
        /// <summary>
        /// Null for a row with no parent group; then nothing is propagated upward.
        /// </summary>
        private readonly ValidationErrorGroupItemModel _parentGroupItem;

        public ObservableCollection<ValidationErrorItemModel> Items { get; private set; }

        public override bool? IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Example: setting true on a group with two layers sets both layers true; each
                // layer then tries to reset this group from DetermineIsVisibleState but returns
                // early on _reEntranceCheck, and afterwards this group updates its own parent.
                if (_isVisible == value || _reEntranceCheck)
                    return;

                _reEntranceCheck = true;
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                UpdateChildrenIsVisibleState(value);

                if (_parentGroupItem != null)
                    _parentGroupItem.IsVisible = _parentGroupItem.DetermineIsVisibleState();

                _reEntranceCheck = false;
            }
        }

        public bool IsReferential
        {
            get
            {
                // True only when every child layer and every child group is referential; a group
                // with no children counts as referential.
                if (Items.OfType<ValidationErrorLayerModel>().All(x => x.IsReferential))
                    return Items.OfType<ValidationErrorGroupModel>().All(x => x.IsReferential);

                return false;
            }
        }

        public IEnumerable<ValidationErrorModel> Errors
        {
            // Union drops duplicates under the default equality of ValidationErrorModel, so an
            // error reached twice is counted once.
            get { return Items.OfType<ValidationErrorLayerModel>().SelectMany(x => x.Errors).
                          Union(Items.OfType<ValidationErrorGroupModel>().SelectMany(x => x.Errors)); }
        }

        public int UnresolvedErrorsCount
        {
            // Each count walks the whole subtree again on every read.
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved); }
        }

        public int UnresolvedErrorsWithoutWarningsCount
        {
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved && !x.ErrorDetail.IsWarning); }
        }

        public int UnresolvedErrorsWithoutLocalCount
        {
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved && !x.ErrorDetail.IsLocal); }
        }

        public int UnresolvedErrorsWithoutWarningsAndLocalCount
        {
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved && !x.ErrorDetail.IsWarning && !x.ErrorDetail.IsLocal); }
        }

        protected ValidationErrorGroupItemModel(string caption, ValidationErrorGroupItemModel parentGroupItem)
            : base(caption, parentGroupItem)
        {
            Items = new ObservableCollection<ValidationErrorItemModel>();
            Items.CollectionChanged += ItemsOnCollectionChanged;

            _isVisible = false;
            _parentGroupItem = parentGroupItem;
        }

        /// <summary>
        /// Returns true when all child layers and groups are true, false when all are false, and
        /// otherwise null; e.g. one true and one false child give null, and a group with no layer
        /// or group children gives true because All is true on empty input.
        /// </summary>
        public bool? DetermineIsVisibleState()
        {
            if (Items.OfType<ValidationErrorLayerModel>().All(x => x.IsVisible == true) &&
                Items.OfType<ValidationErrorGroupModel>().All(x => x.IsVisible == true))
            {
                return true;
            }

            if (Items.OfType<ValidationErrorLayerModel>().All(x => x.IsVisible == false) &&
                Items.OfType<ValidationErrorGroupModel>().All(x => x.IsVisible == false))
            {
                return false;
            }

            return null;
        }

        /// <summary>
        /// Raises the property here and on each ancestor in turn; layers call this after their
        /// error rows are built.
        /// </summary>
        public void RaiseGroupPropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> groupPropertyExpression)
        {
            RaisePropertyChanged(groupPropertyExpression);

            if (_parentGroupItem != null)
                _parentGroupItem.RaiseGroupPropertyChanged(groupPropertyExpression);
        }

        public override Envelope GetExtent(bool includeResolved)
        {
            return Helpers.EsriUtils.Union(Errors.Select(e => e.GetExtent(includeResolved)));
        }

        private void UpdateChildrenIsVisibleState(bool? value)
        {
            // A null (mixed) state leaves the children as they are; only a definite value is
            // pushed down.
            if (value != null)
            {
                foreach (ValidationErrorItemModel item in Items)
                {
                    var layerItem = item as ValidationErrorLayerModel;
                    var groupItem = item as ValidationErrorGroupModel;
                    // Only layer and group rows are updated; items of other types keep their
                    // state.
                    if (layerItem != null)
                        layerItem.IsVisible = value.Value;
                    else if (groupItem != null)
                        groupItem.IsVisible = value.Value;
                }
            }
        }

        private void ItemsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // IsReferential depends on which children are present, so it is raised on every change
            // to Items.
            RaisePropertyChanged(() => IsReferential);
        }

        private bool _disposed;

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                foreach (ValidationErrorItemModel item in Items)
                {
                    item.Dispose();
                }
                // Clear runs while ItemsOnCollectionChanged is still attached, so IsReferential is
                // raised one last time.
                Items.Clear();
                Items.CollectionChanged -= ItemsOnCollectionChanged;
            }

            base.Dispose(disposing);
            _disposed = true;
        }
    }
}
