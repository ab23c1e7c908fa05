/*
 * Models one group node in a table of contents, holding an ordered list of child layers and
 * subgroups and exposing it as an IList. Visibility has three states: setting it pushes the value
 * down to the children and then refreshes the parent, and each change to the list recomputes it
 * through DetermineCheckState. Initialization is tracked per child: inserting an item that is not
 * yet initialized marks the group uninitialized until every pending item raises Initialized.
 * Aggregate counts and flags are recomputed by walking subgroups on every read. The bulk
 * snappability, selectability and editability operations walk the tree asynchronously, hold back
 * per-change notifications, and raise the totals once at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors.Helpers;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public sealed class TocGroupViewModel : TocItemViewModel, IList<TocItemViewModel>
    {
        // ----------------------------------------------------------------------------------------------------

        private IList<TocItemViewModel> _items;

        /// <summary>
        /// Three-state check value: true when all children count as shown, false when all count as
        /// hidden, null when they are mixed. The constructor starts it at false.
        /// </summary>
        private bool? _isVisible;
        private int? _featureTypeCategoryId;
        private int? _featureTypeGroupId;

        /// <summary>
        /// Busy indicators for the bulk operations. Each one is on only while its SetXForAllItems
        /// call is running, and it stays off when the caller passes suppressSettingIndicator.
        /// </summary>
        private bool _settingSnappability;
        private bool _settingSelectability;
        private bool _settingEditability;

        /// <summary>
        /// Children inserted while not yet initialized whose Initialized event this group is still
        /// subscribed to. The group counts as initialized only when this set is empty.
        /// </summary>
        private readonly ISet<TocItemViewModel> _nonInitializedItems;
        /// <summary>
        /// Guards the IsVisible setter while it runs. Pushing a value to children can lead back
        /// into this setter, and those inner calls return at once instead of recursing.
        /// </summary>
        private bool _reEntranceCheck;
        /// <summary>
        /// Set by this group while its own bulk loop runs. While it is set,
        /// RaiseTocGroupPropertyChanged on this group neither raises nor forwards, so a child's
        /// upward notifications stop here until the loop ends and raises the totals once.
        /// </summary>
        private bool _suppressRaiseTocGroupPropertyChanged;
        private bool _isInitialized;

        public bool? IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // The setter does nothing in three cases: on re-entry, when the value is
                // unchanged, and when the group is empty and the value is anything other than
                // false. An empty group can therefore be unchecked but never checked or made
                // indeterminate.
                if (_reEntranceCheck ||
                    (_isVisible == value) ||
                    (!_items.Any() && (value != false)))
                    return;

                _reEntranceCheck = true;

                _isVisible = value;

                // Children are updated before the parent, so the parent's refresh sees the new
                // values below it. A null value leaves the children as they are.
                UpdateChildrenCheckState();
                UpdateParentCheckState();

                RaisePropertyChanged(() => IsVisible);

                _reEntranceCheck = false;
            }
        }

        public override bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            protected set
            {
                if (_isInitialized == value)
                    return;

                _isInitialized = value;

                RaisePropertyChanged(() => IsInitialized);

                // OnInitialized runs after the notification and only on a real change. Assigning
                // the same value again is a no-op.
                OnInitialized();
            }
        }

        public override bool HasFeatures
        {
            get
            {
                // The result is true as soon as any direct child reports features. A child group
                // answers by recursing in the same way, so an empty group reports false.
                return _items.Any(x => x.HasFeatures);
            }
        }

        public int? FeatureTypeCategoryId
        {
            get
            {
                return _featureTypeCategoryId;
            }
            set
            {
                _featureTypeCategoryId = value;

                RaisePropertyChanged(() => FeatureTypeCategoryId);
            }
        }

        public int? FeatureTypeGroupId
        {
            get
            {
                return _featureTypeGroupId;
            }
            set
            {
                _featureTypeGroupId = value;

                RaisePropertyChanged(() => FeatureTypeGroupId);
            }
        }

        public int LayersCount
        {
            get
            {
                // Counts layers at every depth on each read, with no caching. For example, 2
                // direct layers plus a subgroup holding 3 gives 5.
                return _items.OfType<TocLayerViewModel>().Count() + _items.OfType<TocGroupViewModel>().Sum(x => x.LayersCount);
            }
        }

        public IEnumerable<TocLayerViewModel> Layers
        {
            get
            {
                // Union removes duplicates by equality, so this sequence can be shorter than
                // LayersCount, which does not. The sequence is lazy and is rebuilt on each
                // enumeration.
                return _items.OfType<TocLayerViewModel>().Union(_items.OfType<TocGroupViewModel>().SelectMany(x => x.Layers));
            }
        }

        public bool SettingSnappability
        {
            get
            {
                return _settingSnappability;
            }
            private set
            {
                if (_settingSnappability == value)
                    return;

                _settingSnappability = value;

                RaisePropertyChanged(() => SettingSnappability);
            }
        }

        public bool SettingSelectability
        {
            get
            {
                return _settingSelectability;
            }
            private set
            {
                if (_settingSelectability == value)
                    return;

                _settingSelectability = value;

                RaisePropertyChanged(() => SettingSelectability);
            }
        }

        public bool SettingEditability
        {
            get
            {
                return _settingEditability;
            }
            private set
            {
                if (_settingEditability == value)
                    return;

                _settingEditability = value;

                RaisePropertyChanged(() => SettingEditability);
            }
        }

        // ----------------------------------------------------------------------------------------------------

        public TocGroupViewModel(ProjectTocGroupDTO tocGroup, TocGroupViewModel parentGroup)
            : base(tocGroup, parentGroup)
        {
            // The backing fields are set directly so that no IsInitialized or IsVisible
            // notifications fire during construction. A new empty group starts initialized and
            // unchecked.
            _items = new List<TocItemViewModel>();
            _nonInitializedItems = new HashSet<TocItemViewModel>();

            _isInitialized = true;
            _isVisible = false;

            FeatureTypeCategoryId = tocGroup.FeatureTypeCategoryId;
            FeatureTypeGroupId = tocGroup.FeatureTypeGroupId;
        }

        public void ExpandAll()
        {
            IsExpanded = true;
            // Recursion goes through this group's own enumerator, so only direct subgroups are
            // visited at each level. Layers are skipped because only groups carry IsExpanded here.
            this.OfType<TocGroupViewModel>().ForEach(tocGroup => { tocGroup.ExpandAll(); });
        }

        public void CollapseAll()
        {
            IsExpanded = false;
            this.OfType<TocGroupViewModel>().ForEach(tocGroup => { tocGroup.CollapseAll(); });
        }

        public async Task SetSnappabilityForAllItems(bool snappability, bool suppressSettingIndicator = false)
        {
            // The indicator is raised before the await and cleared after it. Because the walk
            // yields, the UI can show the flag while the work is in progress.
            SettingSnappability = !suppressSettingIndicator;

            // A single stopwatch is started here and passed down the whole recursion, so the 300
            // ms yield budget applies to the whole tree, not to each group separately.
            await SetSnappabilityForAllItemsInternal(snappability, Stopwatch.StartNew());

            SettingSnappability = false;
        }

        public async Task SetSelectabilityForAllItems(bool selectability, bool suppressSettingIndicator = false)
        {
            SettingSelectability = !suppressSettingIndicator;

            await SetSelectabilityForAllItemsInternal(selectability, Stopwatch.StartNew());

            SettingSelectability = false;
        }

        public async Task SetEditabilityForAllItems(bool editability, bool suppressSettingIndicator = false)
        {
            SettingEditability = !suppressSettingIndicator;

            await SetEditabilityForAllItemsInternal(editability, Stopwatch.StartNew());

            SettingEditability = false;
        }

        public bool? DetermineCheckState()
        {
            // A child group counts toward "all checked" if it is empty or its value is true, and a
            // layer counts if it is visible or failed. With no children, 0 + 0 equals 0 and the
            // result is true, but the IsVisible setter ignores true for an empty group.
            if (_items.OfType<TocGroupViewModel>().Count(x => !x._items.Any() || (x.IsVisible.HasValue && x.IsVisible.Value)) +
                _items.OfType<TocLayerViewModel>().Count(x => (x.IsVisible || x.InitializationFailed)) == _items.Count)
                return true;

            // Failed layers count on both sides. A group with one visible and one failed layer
            // returns true from the first test. A group with one hidden and one failed layer
            // returns false. A group with one visible and one hidden layer reaches neither test
            // and returns null.
            if (_items.OfType<TocGroupViewModel>().Count(x => x.IsVisible.HasValue && !x.IsVisible.Value) +
                _items.OfType<TocLayerViewModel>().Count(x => (!x.IsVisible || x.InitializationFailed)) == _items.Count)
                return false;

            return null;
        }

        public void RaiseTocGroupPropertyChanged<T>(Expression<Func<T>> tocGroupPropertyExpression)
        {
            if (_suppressRaiseTocGroupPropertyChanged)
                return;

            // Each ancestor raises the same property name on itself. The climb stops at the first
            // ancestor whose suppression flag is set, which includes any ancestor running a bulk
            // operation.
            RaisePropertyChanged(tocGroupPropertyExpression);

            if (ParentGroup != null)
                ParentGroup.RaiseTocGroupPropertyChanged(tocGroupPropertyExpression);
        }

        public bool HasTargetLayer
        {
            get
            {
                // The search short-circuits at the first layer marked as target, then searches
                // subgroups depth first.
                return _items.OfType<TocLayerViewModel>().Any(x => x.IsTarget) || _items.OfType<TocGroupViewModel>().Any(x => x.HasTargetLayer);
            }
        }

        public bool HasAnyCanBeEditableLayers
        {
            get
            {
                return _items.OfType<TocLayerViewModel>().Any(x => x.CanBeEditable) || _items.OfType<TocGroupViewModel>().Any(x => x.HasAnyCanBeEditableLayers);
            }
        }
        
        public bool HasEditableLayers
        {
            get
            {
                return EditableCount > 0;
            }
        }

        public int EditableCount
        {
            get
            {
                // Sums editable layers at every depth. HasEditableLayers and EditableCountCaption
                // call this getter, so each read walks the full subtree.
                return _items.OfType<TocLayerViewModel>().Count(x => x.IsEditable) + _items.OfType<TocGroupViewModel>().Sum(x => x.EditableCount);
            }
        }

        public string EditableCountCaption
        {
            get
            {
                // The count is read once so that the branches below compare against a single
                // value.
                var editableCount = EditableCount;

                // Resource strings are chosen by count band: below 1, exactly 1, 2 to 4, and 5 or
                // more. For example, 3 produces "3 " followed by the lowercased EditableLayers_2_4
                // text, and 1250 is grouped by the n0 format.
                if (editableCount < 1)
                    return Messages.NoEditableLayer;

                if (editableCount == 1)
                    return string.Format("1 {0}", Messages.EditableLayer.ToLower());

                if (editableCount < 5)
                    return string.Format("{0:n0} {1}", editableCount, Messages.EditableLayers_2_4.ToLower());

                return string.Format("{0:n0} {1}", editableCount, Messages.EditableLayers_5.ToLower());
            }
        }

        public bool HasAnySnappableLayers
        {
            get
            {
                return SnappableCount > 0;
            }
        }

        public int SnappableCount
        {
            get
            {
                return _items.OfType<TocLayerViewModel>().Count(x => x.IsSnappable) + _items.OfType<TocGroupViewModel>().Sum(x => x.SnappableCount);
            }
        }

        public string SnappableCountCaption
        {
            get
            {
                var snappableCount = SnappableCount;

                if (snappableCount < 1)
                    return Messages.NoSnappableLayer;

                if (snappableCount == 1)
                    return string.Format("1 {0}", Messages.SnappableLayer.ToLower());

                if (snappableCount < 5)
                    return string.Format("{0:n0} {1}", snappableCount, Messages.SnappableLayers_2_4.ToLower());

                return string.Format("{0:n0} {1}", snappableCount, Messages.SnappableLayers_5.ToLower());
            }
        }

        public bool HasAnySelectableLayers
        {
            get
            {
                return SelectableCount > 0;
            }
        }

        public int SelectableCount
        {
            get
            {
                return _items.OfType<TocLayerViewModel>().Count(x => x.IsSelectable) + _items.OfType<TocGroupViewModel>().Sum(x => x.SelectableCount);
            }
        }

        public override int SelectedFeaturesCount
        {
            get
            {
                // Delegates to every child, both layers and groups, so the total includes
                // selections at every depth.
                return _items.Sum(x => x.SelectedFeaturesCount);
            }
        }

        public string SelectableCountCaption
        {
            get
            {
                var selectableCount = SelectableCount;

                if (selectableCount < 1)
                    return Messages.NoSelectableLayer;

                if (selectableCount == 1)
                    return string.Format("1 {0}", Messages.SelectableLayer.ToLower());

                if (selectableCount < 5)
                    return string.Format("{0:n0} {1}", selectableCount, Messages.SelectableLayers_2_4.ToLower());

                return string.Format("{0:n0} {1}", selectableCount, Messages.SelectableLayers_5.ToLower());
            }
        }

        public bool HasFailedLayers
        {
            get
            {
                return FailedLayersCount > 0;
            }
        }

        public bool AllLayersFailed
        {
            get
            {
                // An empty group has 0 failed layers out of 0, so it counts as all failed. That
                // disables the three toggle commands for it.
                return FailedLayersCount == LayersCount;
            }
        }

        public int FailedLayersCount
        {
            get
            {
                return _items.OfType<TocLayerViewModel>().Count(x => x.InitializationFailed) + _items.OfType<TocGroupViewModel>().Sum(x => x.FailedLayersCount);
            }
        }

        public string FailedLayersCountCaption
        {
            get
            {
                var failedLayersCount = FailedLayersCount;

                // Unlike the other captions, this one has no zero branch. A count of 0 fails both
                // tests and falls through to the "5 or more" form.
                if (failedLayersCount == 1)
                    return string.Format("1 {0}", Messages.LayerLoadingFailed.ToLower());

                if ((failedLayersCount > 1) && (failedLayersCount < 5))
                    return string.Format("{0:n0} {1}", failedLayersCount, Messages.LayersLoadingFailed_2_4.ToLower());

                return string.Format("{0:n0} {1}", failedLayersCount, Messages.LayersLoadingFailed_5.ToLower());
            }
        }

        public DelegateCommand ToggleGroupItemsSnappablityCommand
        {
            get
            {
                // The command is created on first access and cached in its field, so bindings
                // always receive the same instance. It turns everything off when any layer below
                // is snappable, and turns everything on when none are.
                return _toggleGroupItemsSnappablityCommand ??
                       (_toggleGroupItemsSnappablityCommand = new DelegateCommand(() => SetSnappabilityForAllItems(!HasAnySnappableLayers), () => !AllLayersFailed));
            }
        }

        public DelegateCommand ToggleGroupItemsSelectabilityCommand
        {
            get
            {
                return _toggleGroupItemsSelectabilityCommand ??
                       (_toggleGroupItemsSelectabilityCommand = new DelegateCommand(() => SetSelectabilityForAllItems(!HasAnySelectableLayers), () => !AllLayersFailed));
            }
        }

        public DelegateCommand ToggleGroupItemsEditabilityCommand
        {
            get
            {
                return _toggleGroupItemsEditabilityCommand ??
                       (_toggleGroupItemsEditabilityCommand = new DelegateCommand(() => SetEditabilityForAllItems(!HasEditableLayers), () => !AllLayersFailed));
            }
        }

        public DelegateCommand ExpandAllCommand
        {
            get
            {
                return _expandAllCommand ?? (_expandAllCommand = new DelegateCommand(ExpandAll));
            }
        }

        public DelegateCommand CollapseAllCommand
        {
            get
            {
                return _collapseAllCommand ?? (_collapseAllCommand = new DelegateCommand(CollapseAll));
            }
        }

        public DelegateCommand ShowDeletedFeaturesCommand
        {
            get
            {
                return _showDeletedFeaturesCommand ?? (_showDeletedFeaturesCommand = new DelegateCommand(ShowDeletedFeatures, CanShowDeletedFeatures));
            }
        }

        public DelegateCommand HideDeletedFeaturesCommand
        {
            get
            {
                return _hideDeletedFeaturesCommand ?? (_hideDeletedFeaturesCommand = new DelegateCommand(HideDeletedFeatures, CanHideDeletedFeatures));
            }
        }

        private DelegateCommand _toggleGroupItemsSnappablityCommand;
        private DelegateCommand _toggleGroupItemsSelectabilityCommand;
        private DelegateCommand _toggleGroupItemsEditabilityCommand;
        private DelegateCommand _expandAllCommand;
        private DelegateCommand _collapseAllCommand;
        private DelegateCommand _showDeletedFeaturesCommand;
        private DelegateCommand _hideDeletedFeaturesCommand;

        // ----------------------------------------------------------------------------------------------------

        // IList<TocItemViewModel>

        public TocItemViewModel this[int index]
        {
            get
            {
                return _items[index];
            }
            // Assigning through the indexer calls Insert at that position, so the item at the
            // index moves down rather than being replaced.
            set
            {
                Insert(index, value);
            }
        }

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _items.IsReadOnly;
            }
        }

        public void Add(TocItemViewModel item)
        {
            // Appending goes through Insert, so new items get the same initialization checks and
            // recomputation.
            Insert(_items.Count, item);
        }

        public void Clear()
        {
            _items.Clear();

            foreach (var pendingItem in _nonInitializedItems)
                pendingItem.Initialized -= item_Initialized;

            _nonInitializedItems.Clear();

            // An emptied group has nothing pending, so it is marked initialized. Pending items in
            // _nonInitializedItems are detached from their Initialized handlers.
            IsInitialized = true;

            // After clearing, DetermineCheckState returns true, which the IsVisible setter rejects
            // for an empty group, so the previous visibility value is kept.
            OnItemsCollectionChanged();
        }

        public bool Contains(TocItemViewModel item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(TocItemViewModel[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TocItemViewModel> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(TocItemViewModel item)
        {
            return _items.IndexOf(item);
        }

        public void Insert(int index, TocItemViewModel item)
        {
            // An uninitialized item is accepted only while the group is still uninitialized or
            // empty. A new group starts initialized, so the first pending item must go into an
            // empty group. It then marks the group uninitialized, and later pending items are
            // allowed until all of them finish.
            if (!item.IsInitialized)
            {
                if (IsInitialized && _items.Any())
                    throw new InvalidOperationException("You cannot add non initialized TocItem to already initialized TocGroup!");

                _nonInitializedItems.Add(item);

                item.Initialized += item_Initialized;

                IsInitialized = false;
            }

            _items.Insert(index, item);

            OnItemsCollectionChanged();
        }

        public bool Remove(TocItemViewModel item)
        {
            // The pending bookkeeping is undone before the list removal, so removing the last
            // pending child makes the group initialized again even though that child never
            // finished.
            if (_nonInitializedItems.Contains(item))
            {
                item.Initialized -= item_Initialized;

                _nonInitializedItems.Remove(item);

                IsInitialized = !_nonInitializedItems.Any();
            }

            var removed = _items.Remove(item);

            // Visibility and the derived notifications are refreshed only when something was
            // actually removed.
            if (removed)
                OnItemsCollectionChanged();

            return removed;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index > _items.Count - 1)
                throw new ArgumentOutOfRangeException("index");

            // Removal is by value through Remove, so it shares the pending-item bookkeeping.
            Remove(_items[index]);
        }

        private void item_Initialized(object sender, EventArgs e)
        {
            var tocItem = (TocItemViewModel)sender;
            
            // The handler unsubscribes itself first, so each item is counted only once.
            // Initialized becomes true only when the last pending item finishes.
            tocItem.Initialized -= item_Initialized;

            _nonInitializedItems.Remove(tocItem);

            IsInitialized = !_nonInitializedItems.Any();
        }

        private void OnItemsCollectionChanged()
        {
            // Adding or removing a child can change the tri-state, so it is recomputed on every
            // change made through Insert, Clear, Remove or RemoveAt.
            IsVisible = DetermineCheckState();

            // These getters are computed from the children, so they have no setter that could
            // raise their change notifications. They are raised here instead.
            RaisePropertyChanged(() => HasTargetLayer);
            RaisePropertyChanged(() => LayersCount);
            RaisePropertyChanged(() => Layers);
        }

        private void UpdateChildrenCheckState()
        {
            // An empty group has no children to update. This fits the setter allowing an empty
            // group to be set only to false.
            if (!_items.Any())
                return;

            if (IsVisible != null)
            {
                foreach (var layerOrGroup in _items)
                {
                    var childLayer = layerOrGroup as TocLayerViewModel;
                    var childGroup = layerOrGroup as TocGroupViewModel;

                    // Layers take a plain bool and groups take the three-state value. Setting a
                    // child group to the same concrete value makes that group pass it on to its
                    // own children, so the value reaches every depth.
                    if (childLayer != null)
                        childLayer.IsVisible = IsVisible.Value;
                    else if (childGroup != null)
                        childGroup.IsVisible = IsVisible.Value;
                }
            }
        }

        private async Task SetSnappabilityForAllItemsInternal(bool snappability, Stopwatch stopwatch)
        {
            // Suppression is set on this group only. Nested groups set their own flag when they
            // run, so a child's final raise climbs up to this group and stops here.
            _suppressRaiseTocGroupPropertyChanged = true;

            var isFirst = true;

            // Failed layers are skipped, which matches DetermineCheckState treating them as
            // neutral.
            foreach (var tocLayer in _items.OfType<TocLayerViewModel>().Where(x => !x.InitializationFailed))
            {
                tocLayer.IsSnappable = snappability;

                // Only the first layer changed when turning snapping on raises
                // HasAnySnappableLayers, through the variant that ignores suppression, so the UI
                // sees the flag turn true straight away. Turning snapping off waits for the final
                // raise.
                if (isFirst && snappability)
                {
                    RaiseTocGroupPropertyChangedInternal(() => HasAnySnappableLayers);

                    isFirst = false;
                }

                // Once more than 300 ms of work has built up, the loop waits 50 ms and restarts
                // the timer, so a large tree is processed in slices instead of one long blocking
                // run.
                if (stopwatch.ElapsedMilliseconds > 300)
                {
                    await Task.Delay(50);

                    stopwatch.Restart();
                }
            }

            foreach (var childGroup in _items.OfType<TocGroupViewModel>())
            {
                // Subgroups are awaited one after another, so they share the stopwatch and never
                // run at the same time.
                await childGroup.SetSnappabilityForAllItemsInternal(snappability, stopwatch);
            }

            // The flag is cleared before the final raises. Those raises use the suppressible path,
            // so they reach ancestors unless an ancestor is itself in a bulk operation.
            _suppressRaiseTocGroupPropertyChanged = false;

            RaiseTocGroupPropertyChanged(() => SnappableCount);
            RaiseTocGroupPropertyChanged(() => HasAnySnappableLayers);
            RaiseTocGroupPropertyChanged(() => SnappableCountCaption);
        }

        private async Task SetSelectabilityForAllItemsInternal(bool selectability, Stopwatch stopwatch)
        {
            _suppressRaiseTocGroupPropertyChanged = true;

            var isFirst = true;

            foreach (var tocLayer in _items.OfType<TocLayerViewModel>().Where(x => !x.InitializationFailed))
            {
                tocLayer.IsSelectable = selectability;

                if (isFirst && selectability)
                {
                     // Same early notification as for snappability: the first layer made
                     // selectable immediately raises HasAnySelectableLayers up the whole chain.
                     RaiseTocGroupPropertyChangedInternal(() => HasAnySelectableLayers);

                    isFirst = false;
                }

                if (stopwatch.ElapsedMilliseconds > 300)
                {
                    await Task.Delay(50);

                    stopwatch.Restart();
                }
            }

            foreach (var childGroup in _items.OfType<TocGroupViewModel>())
            {
                await childGroup.SetSelectabilityForAllItemsInternal(selectability, stopwatch);
            }

            _suppressRaiseTocGroupPropertyChanged = false;

            RaiseTocGroupPropertyChanged(() => SelectableCount);
            RaiseTocGroupPropertyChanged(() => HasAnySelectableLayers);
            RaiseTocGroupPropertyChanged(() => SelectableCountCaption);
        }

        private async Task SetEditabilityForAllItemsInternal(bool editability, Stopwatch stopwatch)
        {
            _suppressRaiseTocGroupPropertyChanged = true;

            var isFirst = true;

            foreach (var tocLayer in _items.OfType<TocLayerViewModel>().Where(x => !x.InitializationFailed))
            {
                // Target status is read before the change because changing editability can alter
                // it. Any layer that was the target makes the loop announce HasTargetLayer right
                // away.
                var isCurrentlyTarget = tocLayer.IsTarget;

                tocLayer.IsEditable = editability;

                if (isCurrentlyTarget)
                    RaiseTocGroupPropertyChangedInternal(() => HasTargetLayer);

                if (isFirst && editability)
                {
                    RaiseTocGroupPropertyChangedInternal(() => HasEditableLayers);
                    // Turning editing on also raises HasAnySnappableLayers early, and the
                    // snappable totals are raised again after the loop, so both kinds of indicator
                    // refresh together.
                    RaiseTocGroupPropertyChangedInternal(() => HasAnySnappableLayers);

                    isFirst = false;
                }

                if (stopwatch.ElapsedMilliseconds > 300)
                {
                    await Task.Delay(50);

                    stopwatch.Restart();
                }
            }

            foreach (var childGroup in _items.OfType<TocGroupViewModel>())
            {
                await childGroup.SetEditabilityForAllItemsInternal(editability, stopwatch);
            }

            _suppressRaiseTocGroupPropertyChanged = false;

            RaiseTocGroupPropertyChanged(() => HasEditableLayers);
            RaiseTocGroupPropertyChanged(() => HasTargetLayer);
            RaiseTocGroupPropertyChanged(() => EditableCount);
            RaiseTocGroupPropertyChanged(() => EditableCountCaption);

            // Snappable totals are re-raised only when editing was turned on. Turning it off sends
            // just the editable and target notifications.
            if (editability)
            {
                RaiseTocGroupPropertyChanged(() => HasAnySnappableLayers);
                RaiseTocGroupPropertyChanged(() => SnappableCount);
                RaiseTocGroupPropertyChanged(() => SnappableCountCaption);
            }
        }

        /// <summary>
        /// This variant ignores every suppression flag on the way up. The bulk loops use it to push
        /// an early notification through groups that are still suppressing.
        /// </summary>
        private void RaiseTocGroupPropertyChangedInternal<T>(Expression<Func<T>> tocGroupPropertyExpression)
        {
            RaisePropertyChanged(tocGroupPropertyExpression);

            if (ParentGroup != null)
                ParentGroup.RaiseTocGroupPropertyChangedInternal(tocGroupPropertyExpression);
        }

        private void ShowDeletedFeatures()
        {
            // Only layers that support deleted features and are not already showing them are
            // toggled, so running the command twice changes nothing the second time.
            foreach (var layer in Layers.Where(x => x.CanShowDeletedFeatures() && !x.ShowingDeletedFeatures))
            {
                layer.ShowDeletedFeaturesCommand.Execute(null);
            }
        }

        private void HideDeletedFeatures()
        {
            foreach (var layer in Layers.Where(x => x.CanShowDeletedFeatures() && x.ShowingDeletedFeatures))
            {
                layer.HideDeletedFeaturesCommand.Execute(null);
            }
        }

        /// <summary>
        /// The CanExecute check uses the same filter as ShowDeletedFeatures, so the command is
        /// enabled exactly when at least one layer would change.
        /// </summary>
        private bool CanShowDeletedFeatures()
        {
            return Layers.Any(x => x.CanShowDeletedFeatures() && !x.ShowingDeletedFeatures);
        }

        private bool CanHideDeletedFeatures()
        {
            return Layers.Any(x => x.CanShowDeletedFeatures() && x.ShowingDeletedFeatures);
        }

        // ----------------------------------------------------------------------------------------------------

        // IDisposable

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return immediately because of the disposed flag set at the end.
            if (_disposed)
                return;

            if (disposing)
            {
                foreach (var tocItem in _items)
                {
                    tocItem.Dispose();
                }

                // After disposal the list is an empty array, so the aggregate getters and the
                // enumerator find no children.
                _items = new TocItemViewModel[] { };
            }

            base.Dispose(disposing);

            _disposed = true;
        }

        private bool _disposed;
    }
}
