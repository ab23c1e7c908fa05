/*
 * Backs the table-of-contents panel, which shows the open project's layer and group tree in
 * TocItems and runs commands on those layers. Project manager events drive its life cycle: opening
 * marks the panel busy and creates a fresh cancellation source, opening completion loads the tree
 * top-level item by item (at once or after the tree signals Initialized), and closing cancels any
 * load and resets the state. The hide flags and FilterString feed UpdateFilterCriteria, which
 * builds two criteria and their evaluators; the tree list then asks FilterNodesCommand about each
 * node, and the evaluators decide. Messenger messages from elsewhere select and reveal items or
 * apply and reset custom symbols. Map extent changes recompute each layer's scale visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid.TreeList;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Extensions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.AttributeTable;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.TOC
{
    public class TocViewModel : RibbonPanelViewModel
    {
        #region Fields

        /// <summary>
        /// Top-level tree items only; nested layers are reached through their groups.
        /// </summary>
        private ObservableCollection<TocItemViewModel> _tocItems;
        private Object _selectedItem;
        private CriteriaOperator _layerFilter;
        private String _filterString;
        /// <summary>
        /// These three flags are true only while the matching toggle-all command is running.
        /// </summary>
        private Boolean _settingSnappability;
        private Boolean _settingSelectability;
        private Boolean _settingEditability;
        private TocGridConfiguration _gridConfiguration;

        private Boolean _isChangesetOpened;

        private Boolean _hideEmptyLayers;
        private Boolean _hideNonEditableLayers;
        private Boolean _hideNonSelectableLayers;
        private Boolean _hideNonSnappableLayers;

        /// <summary>
        /// Replaced on every ProjectOpening and cancelled on ProjectClosing; its token stops
        /// LoadProjectTree from adding more items.
        /// </summary>
        private CancellationTokenSource _projectOpeningCancellationTokenSource;
        /// <summary>
        /// Set by ClearFilter so that resetting several filter properties rebuilds the criteria
        /// once, not once per property.
        /// </summary>
        private Boolean _suppressUpdateFilterCriteria;

        #region Commands

        private DelegateCommand<TocLayerViewModel> _zoomToLayerCommand;
        private DelegateCommand<TocLayerViewModel> _showAttributeTableCommand;
        private DelegateCommand<TocLayerViewModel> _showSelectionByAttributesCommand;
        private DelegateCommand _toggleAllItemsSnappabilityCommand;
        private DelegateCommand _toggleAllItemsSelectabilityCommand;
        private DelegateCommand _toggleAllItemsEditabilityCommand;
        private AsyncCommand<TocLayerViewModel> _queryForLegendCommand;
        private DelegateCommand<TocLayerViewModel> _toggleTargetLayerCommand;
        private AsyncCommand<TocLayerViewModel> _zoomToLayerSelectionCommand;
        private DelegateCommand<TocLayerViewModel> _clearLayerSelectionCommand;
        private AsyncCommand<TocGroupViewModel> _zoomToGroupSelectionCommand;
        private DelegateCommand<TocGroupViewModel> _clearGroupSelectionCommand;
        private DelegateCommand<TreeListNodeFilterEventArgs> _filterNodesCommand;
        private DelegateCommand _clearFilterCommand;
        private DelegateCommand _toggleFeatureTypeCodeColumnVisibilityCommand;
        private DelegateCommand _resetGridLayoutCommand;
        private AsyncCommand<TocLayerViewModel> _changeLayerSymbolCommand;
        private AsyncCommand<TocLayerViewModel> _resetLayerSymbolCommand;

        #endregion Commands

        private readonly IMapControl _mapControl;
        private readonly IProjectManager _projectManager;
        /// <summary>
        /// Compiled from the current criteria; null means no filter is active.
        /// </summary>
        private ExpressionEvaluator _tocGroupFilterEvaluator;
        private ExpressionEvaluator _tocLayerFilterEvaluator;

        #endregion Fields

        #region Properties

        #region View Properties

        /// <summary>
        /// The closing handler replaces this collection instead of clearing it, so bindings pick up
        /// the new instance through the property change.
        /// </summary>
        public ObservableCollection<TocItemViewModel> TocItems
        {
            get => _tocItems;
            private set
            {
                _tocItems = value;
                RaisePropertyChanged(() => TocItems);
            }
        }

        public Object SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// Each hide flag rebuilds the criteria when it changes, but UpdateFilterCriteria ignores
        /// the flags while FilterString is non-empty.
        /// </summary>
        public Boolean HideEmptyLayers
        {
            get => _hideEmptyLayers;
            set
            {
                if (_hideEmptyLayers == value)
                {
                    return;
                }

                _hideEmptyLayers = value;
                RaisePropertyChanged(() => HideEmptyLayers);

                UpdateFilterCriteria();
            }
        }

        public Boolean HideNonEditableLayers
        {
            get => _hideNonEditableLayers;
            set
            {
                if (_hideNonEditableLayers == value)
                {
                    return;
                }

                _hideNonEditableLayers = value;
                RaisePropertyChanged(() => HideNonEditableLayers);

                UpdateFilterCriteria();
            }
        }

        public Boolean HideNonSelectableLayers
        {
            get => _hideNonSelectableLayers;
            set
            {
                if (_hideNonSelectableLayers == value)
                {
                    return;
                }

                _hideNonSelectableLayers = value;
                RaisePropertyChanged(() => HideNonSelectableLayers);

                UpdateFilterCriteria();
            }
        }

        /// <summary>
        /// This setter has no equality check, so it raises the change and rebuilds the criteria on
        /// every assignment.
        /// </summary>
        public Boolean HideNonSnappableLayers
        {
            get => _hideNonSnappableLayers;
            set
            {
                _hideNonSnappableLayers = value;
                RaisePropertyChanged(() => HideNonSnappableLayers);

                UpdateFilterCriteria();
            }
        }

        /// <summary>
        /// Holds only the layer criterion; the group criterion lives only in its evaluator. The
        /// setter also raises IsFilterSetUp because that value is derived from this one.
        /// </summary>
        public CriteriaOperator LayerFilter
        {
            get => _layerFilter;
            private set
            {
                _layerFilter = value;
                RaisePropertyChanged(() => LayerFilter);
                RaisePropertyChanged(() => IsFilterSetUp);
            }
        }

        public Boolean IsFilterSetUp => LayerFilter is not null;

        /// <summary>
        /// A non-empty value replaces all hide flags in the criteria with a text search on name
        /// (and feature type code for layers).
        /// </summary>
        public String FilterString
        {
            get => _filterString;
            set
            {
                if (_filterString == value)
                {
                    return;
                }

                _filterString = value;
                RaisePropertyChanged(() => FilterString);

                UpdateFilterCriteria();
            }
        }

        public Boolean SettingSnappability
        {
            get => _settingSnappability;
            private set
            {
                _settingSnappability = value;
                RaisePropertyChanged(() => SettingSnappability);
            }
        }

        public Boolean SettingSelectability
        {
            get => _settingSelectability;
            private set
            {
                _settingSelectability = value;
                RaisePropertyChanged(() => SettingSelectability);
            }
        }

        public Boolean SettingEditability
        {
            get => _settingEditability;
            private set
            {
                _settingEditability = value;
                RaisePropertyChanged(() => SettingEditability);
            }
        }

        /// <summary>
        /// Loaded from user preferences in the constructor and saved in OnClosed;
        /// ResetGridLayoutCommand swaps in a new default instance.
        /// </summary>
        public TocGridConfiguration GridConfiguration
        {
            get => _gridConfiguration;
            set
            {
                _gridConfiguration = value;
                RaisePropertyChanged(() => GridConfiguration);
            }
        }

        /// <summary>
        /// Set true when a project has opened and false when it closes.
        /// </summary>
        public Boolean IsChangesetOpened
        {
            get => _isChangesetOpened;
            private set
            {
                _isChangesetOpened = value;
                RaisePropertyChanged(() => IsChangesetOpened);
            }
        }

        #endregion View Properties

        #region Commands

        /// <summary>
        /// Each command is created on first access and cached in its backing field, so every
        /// binding gets the same instance. Layer commands need a non-null layer whose
        /// initialization did not fail; the attribute table and select-by-attributes commands also
        /// exclude service layers, and select-by-attributes needs a selectable layer.
        /// </summary>
        public DelegateCommand<TocLayerViewModel> ZoomToLayerCommand => _zoomToLayerCommand ?? (_zoomToLayerCommand = new DelegateCommand<TocLayerViewModel>(ZoomToLayer, CanExecuteLayerCommands));
        public DelegateCommand<TocLayerViewModel> ShowAttributeTableCommand => _showAttributeTableCommand ?? (_showAttributeTableCommand = new DelegateCommand<TocLayerViewModel>(ShowAttributeTable, x => CanExecuteLayerCommands(x) && !x.IsForServiceLayer));
        public DelegateCommand<TocLayerViewModel> ShowSelectionByAttributesCommand => _showSelectionByAttributesCommand ?? (_showSelectionByAttributesCommand = new DelegateCommand<TocLayerViewModel>(ShowSelectionByAttributes, x => CanExecuteLayerCommands(x) && !x.IsForServiceLayer && x.IsSelectable));
        /// <summary>
        /// Shares the clear-selection predicate, which needs a feature layer with at least one
        /// selected feature, so the cast in ZoomToLayerSelection holds.
        /// </summary>
        public AsyncCommand<TocLayerViewModel> ZoomToLayerSelectionCommand => _zoomToLayerSelectionCommand ?? (_zoomToLayerSelectionCommand = new AsyncCommand<TocLayerViewModel>(ZoomToLayerSelection, CanExecuteClearLayerSelectionCommand));
        /// <summary>
        /// Both group selection commands are enabled only for a non-null group with
        /// SelectedFeaturesCount above zero.
        /// </summary>
        public AsyncCommand<TocGroupViewModel> ZoomToGroupSelectionCommand => _zoomToGroupSelectionCommand ?? (_zoomToGroupSelectionCommand = new AsyncCommand<TocGroupViewModel>(ZoomToGroupSelection, tocGroup => tocGroup is {SelectedFeaturesCount: > 0}));
        public DelegateCommand<TocGroupViewModel> ClearGroupSelectionCommand => _clearGroupSelectionCommand ?? (_clearGroupSelectionCommand = new DelegateCommand<TocGroupViewModel>(ClearGroupSelection, tocGroup => tocGroup is {SelectedFeaturesCount: > 0}));
        public DelegateCommand<TocLayerViewModel> ClearLayerSelectionCommand => _clearLayerSelectionCommand ?? (_clearLayerSelectionCommand = new DelegateCommand<TocLayerViewModel>(ClearLayerSelection, CanExecuteClearLayerSelectionCommand));
        public DelegateCommand ToggleAllItemsSnappabilityCommand => _toggleAllItemsSnappabilityCommand ?? (_toggleAllItemsSnappabilityCommand = new DelegateCommand(ToggleAllItemsSnappability));
        public DelegateCommand ToggleAllItemsSelectabilityCommand => _toggleAllItemsSelectabilityCommand ?? (_toggleAllItemsSelectabilityCommand = new DelegateCommand(ToggleAllItemsSelectability));
        public DelegateCommand ToggleAllItemsEditabilityCommand => _toggleAllItemsEditabilityCommand ?? (_toggleAllItemsEditabilityCommand = new DelegateCommand(ToggleAllItemsEditability));
        public AsyncCommand<TocLayerViewModel> QueryForLegendCommand => _queryForLegendCommand ?? (_queryForLegendCommand = new AsyncCommand<TocLayerViewModel>(async tocLayer => await tocLayer.QueryLegend(), tocLayer => tocLayer is not null));
        public DelegateCommand<TocLayerViewModel> ToggleTargetLayerCommand => _toggleTargetLayerCommand ?? (_toggleTargetLayerCommand = new DelegateCommand<TocLayerViewModel>(ToggleTargetLayer, tocLayer => tocLayer is not null));
        public DelegateCommand<TreeListNodeFilterEventArgs> FilterNodesCommand => _filterNodesCommand ?? (_filterNodesCommand = new DelegateCommand<TreeListNodeFilterEventArgs>(FilterTocItems));
        public DelegateCommand ClearFilterCommand => _clearFilterCommand ?? (_clearFilterCommand = new DelegateCommand(ClearFilter));
        /// <summary>
        /// Flips the column flag on the current configuration object instead of replacing the
        /// object.
        /// </summary>
        public DelegateCommand ToggleFeatureTypeCodeColumnVisibilityCommand => _toggleFeatureTypeCodeColumnVisibilityCommand ?? (_toggleFeatureTypeCodeColumnVisibilityCommand = new DelegateCommand(() => GridConfiguration.IsFeatureTypeCodeColumnHidden = !GridConfiguration.IsFeatureTypeCodeColumnHidden));
        public DelegateCommand ResetGridLayoutCommand => _resetGridLayoutCommand ?? (_resetGridLayoutCommand = new DelegateCommand(() => GridConfiguration = new TocGridConfiguration()));
        /// <summary>
        /// Changing needs a layer that can have a custom symbol; resetting also needs one to be set
        /// already.
        /// </summary>
        public AsyncCommand<TocLayerViewModel> ChangeLayerSymbolCommand => _changeLayerSymbolCommand ?? (_changeLayerSymbolCommand = new AsyncCommand<TocLayerViewModel>(ChangeLayerSymbol, tocLayer => tocLayer is not null && tocLayer.CanHaveCustomSymbol));
        public AsyncCommand<TocLayerViewModel> ResetLayerSymbolCommand => _resetLayerSymbolCommand ?? (_resetLayerSymbolCommand = new AsyncCommand<TocLayerViewModel>(ResetLayerSymbol, tocLayer => tocLayer is not null && tocLayer.CanHaveCustomSymbol && tocLayer.HasCustomSymbol));

        #endregion Commands

        #region Static Fields

        /// <summary>
        /// Each operator compares one boolean property to true. The group variants test the
        /// aggregated HasAny flags instead of a layer's own flag.
        /// </summary>
        private static readonly BinaryOperator HasFeaturesFilterOperator;
        private static readonly BinaryOperator CanBeEditableFilterOperator;
        private static readonly BinaryOperator IsSelectableFilterOperator;
        private static readonly BinaryOperator IsSnappableFilterOperator;
        private static readonly BinaryOperator HasCanBeEditableLayersFilterOperator;
        private static readonly BinaryOperator HasSelectableLayersFilterOperator;
        private static readonly BinaryOperator HasSnappableLayersFilterOperator;

        /// <summary>
        /// Left-hand operands for the Contains text search.
        /// </summary>
        private static readonly OperandProperty NameOperandProperty;
        private static readonly OperandProperty FeatureTypeCodeOperandProperty;

        #endregion Static Fields

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Builds placeholder view models from empty DTOs only so GetPropertyName can read member
        /// names from the lambda expressions, which keeps the criteria strings tied to the real
        /// property names.
        /// </summary>
        static TocViewModel()
        {
            var tocGroup = new TocGroupViewModel(new ProjectTocGroupDTO(), null);
            var tocLayer = new TocLayerViewModel(new ProjectTocLayerDTO(), null, new TedMapServiceLayer(new ProjectTocLayerDTO(), new ProjectLayerMapServiceDTO(), null), new ProjectLayerMapServiceDTO());

            // The HasFeatures name comes from the group type but serves as one criterion for both
            // groups and layers.
            var namePropertyName = BindableBase.GetPropertyName(() => tocGroup.Name);
            var hasFeaturesPropertyName = BindableBase.GetPropertyName(() => tocGroup.HasFeatures);
            var hasAnyCanBeEditableLayersPropertyName = BindableBase.GetPropertyName(() => tocGroup.HasAnyCanBeEditableLayers);
            var hasAnySelectableLayersPropertyName = BindableBase.GetPropertyName(() => tocGroup.HasAnySelectableLayers);
            var hasAnySnappableLayersPropertyName = BindableBase.GetPropertyName(() => tocGroup.HasAnySnappableLayers);
            var canBeEditablePropertyName = BindableBase.GetPropertyName(() => tocLayer.CanBeEditable);
            var isSelectablePropertyName = BindableBase.GetPropertyName(() => tocLayer.IsSelectable);
            var isSnappablePropertyName = BindableBase.GetPropertyName(() => tocLayer.IsSnappable);
            var featureTypeCodePropertyName = BindableBase.GetPropertyName(() => tocLayer.FeatureTypeCode);

            HasFeaturesFilterOperator = new BinaryOperator(hasFeaturesPropertyName, true);
            CanBeEditableFilterOperator = new BinaryOperator(canBeEditablePropertyName, true);
            IsSelectableFilterOperator = new BinaryOperator(isSelectablePropertyName, true);
            IsSnappableFilterOperator = new BinaryOperator(isSnappablePropertyName, true);
            HasCanBeEditableLayersFilterOperator = new BinaryOperator(hasAnyCanBeEditableLayersPropertyName, true);
            HasSelectableLayersFilterOperator = new BinaryOperator(hasAnySelectableLayersPropertyName, true);
            HasSnappableLayersFilterOperator = new BinaryOperator(hasAnySnappableLayersPropertyName, true);

            NameOperandProperty = new OperandProperty(namePropertyName);
            FeatureTypeCodeOperandProperty = new OperandProperty(featureTypeCodePropertyName);
        }

        /// <summary>
        /// The base call sets the panel title, icon, ribbon position, order 0 and a left default
        /// dock position.
        /// </summary>
        public TocViewModel(IMapControl mapControl, IProjectManager projectManager)
            : base(Messages.Content, ApplicationIcons.TocIcon, RibbonPosition.MainTools, order: 0, defaultPosition: PanelPosition.Left)
        {
            TocItems = new ObservableCollection<TocItemViewModel>();
            GridConfiguration = UserPreferences.LoadTocGridConfiguration();

            _mapControl = mapControl;
            _projectManager = projectManager;
            _projectManager.ProjectOpening += _projectManager_ProjectOpening;
            _projectManager.ProjectOpened += _projectManager_ProjectOpened;
            _projectManager.ProjectClosing += _projectManager_ProjectClosing;
            _projectManager.ProjectOpeningFailed += _projectManager_ProjectOpeningFailed;

            _mapControl.Map.ExtentChanged += _mapControl_Map_ExtentChanged;

            // An initial source makes sure ProjectClosing can call Cancel even if no opening event
            // has come yet.
            _projectOpeningCancellationTokenSource = new CancellationTokenSource();

            // Other parts of the editor send these messages: one selects and reveals an item, one
            // resets symbols across the whole tree, and one applies symbols keyed by layer unique
            // id.
            Messenger.Default.Register<SelectTocItemMessage>(this, m => SelectTocItem(m.TocItem));
            Messenger.Default.Register<ResetAllCustomSymbolsMessage>(this, m => ResetAllCustomSymbols(TocItems));
            Messenger.Default.Register<SetCustomSymbolsMessage>(this, m => SetCustomSymbols(m.CustomSymbols));
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// A cancelled CancellationTokenSource cannot be reset, so each opening needs a new one;
        /// reusing the source cancelled by the last close would end loading at once.
        /// </summary>
        private void _projectManager_ProjectOpening(object sender, EventArgs e)
        {
            IsBusy = true;
            _projectOpeningCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// IsBusy stays true from ProjectOpening until LoadProjectTree finishes. If the tree is not
        /// initialized yet, loading waits for its Initialized event.
        /// </summary>
        private async void _projectManager_ProjectOpened(object sender, ProjectOpenedEventArgs e)
        {
            IsChangesetOpened = true;

            var tocTree = _projectManager.CurrentProject.TocTree;
            if (tocTree.IsInitialized)
            {
                await LoadProjectTree(tocTree, _projectOpeningCancellationTokenSource.Token);
            }
            else
            {
                tocTree.Initialized += TocTree_Initialized;
            }
        }

        /// <summary>
        /// Cancelling first stops an in-flight load from adding items to the collection that is
        /// about to be replaced, and unsubscribing drops a load that is still waiting for
        /// Initialized. Setting FilterString to null rebuilds the criteria, but the hide flags are
        /// left as they are.
        /// </summary>
        private void _projectManager_ProjectClosing(object sender, EventArgs e)
        {
            _projectOpeningCancellationTokenSource.Cancel();

            if (_projectManager.CurrentProject is not null)
            {
                _projectManager.CurrentProject.TocTree.Initialized -= TocTree_Initialized;
            }

            TocItems = new ObservableCollection<TocItemViewModel>();
            SelectedItem = null;
            FilterString = null;
            IsChangesetOpened = false;
            IsBusy = false;
        }

        /// <summary>
        /// Ends the busy state without cancelling the token source.
        /// </summary>
        private void _projectManager_ProjectOpeningFailed(object sender, ProjectOpeningFailureEventArgs e)
        {
            TocItems.Clear();
            IsBusy = false;
        }

        /// <summary>
        /// Only runs while a project is open, because SetTocLayerResolutionVisibility reads
        /// CurrentProject.TocLayers.
        /// </summary>
        private void _mapControl_Map_ExtentChanged(object sender, ExtentEventArgs e)
        {
            if (_projectManager.IsProjectOpened)
            {
                SetTocLayerResolutionVisibility(_mapControl.Map.Resolution);
            }
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes before loading so a repeated Initialized event
        /// cannot load the tree twice.
        /// </summary>
        private async void TocTree_Initialized(object sender, EventArgs e)
        {
            var tocTree = (TocGroupViewModel) sender;
            tocTree.Initialized -= TocTree_Initialized;
            await LoadProjectTree(tocTree, _projectOpeningCancellationTokenSource.Token);
        }

        #endregion Event Handlers

        #region Asynchronous Methods

        /// <summary>
        /// Adds the top-level items one at a time with a 50 ms delay after each, which lets the UI
        /// show the tree as it fills; for example, 20 items take about one second. On cancellation
        /// it returns early, skipping the scale update and leaving IsBusy to the closing handler.
        /// </summary>
        private async Task LoadProjectTree(IEnumerable<TocItemViewModel> tocTree, CancellationToken cancellationToken)
        {
            foreach (var tocItem in tocTree)
            {
                TocItems.Add(tocItem);
                try
                {
                    await Task.Delay(50, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    return; // Task has been canceled
                }
            }

            SetTocLayerResolutionVisibility(_mapControl.Map.Resolution);
            IsBusy = false;
        }

        #endregion Asynchronous Methods

        #region Methods

        /// <summary>
        /// A layer is visible unless the resolution is below its minimum or above its maximum; a
        /// null bound sets no limit and equal values count as visible. For example, with minimum
        /// 0.5 and maximum 10, resolution 0.2 hides the layer, 5 shows it and 12 hides it. It walks
        /// the project's TocLayers, so nested layers are covered too.
        /// </summary>
        private void SetTocLayerResolutionVisibility(Double resolution)
        {
            foreach (var tocLayer in _projectManager.CurrentProject.TocLayers)
            {
                tocLayer.IsVisibleInCurrentScale = !(tocLayer.MinimumResolution is not null and var minimumResolution && resolution < minimumResolution) &&
                                                   !(tocLayer.MaximumResolution is not null and var maximumResolution && resolution > maximumResolution);
            }
        }

        #region Command Methods

        /// <summary>
        /// The common guard for layer commands: a non-null layer whose initialization did not fail.
        /// </summary>
        private Boolean CanExecuteLayerCommands(TocLayerViewModel tocLayer)
        {
            return tocLayer is not null && !tocLayer.InitializationFailed;
        }

        private Boolean CanExecuteClearLayerSelectionCommand(TocLayerViewModel tocLayer)
        {
            return CanExecuteLayerCommands(tocLayer) && tocLayer.TedLayer is TedFeatureLayer {SelectionCount: > 0};
        }

        /// <summary>
        /// An all-or-nothing toggle: if any top-level layer is snappable, or any top-level group
        /// reports snappable layers, everything is turned off; otherwise everything is turned on.
        /// For example, three layers with one snappable all become non-snappable. Groups are
        /// awaited one after another while SettingSnappability stays true.
        /// </summary>
        private async void ToggleAllItemsSnappability()
        {
            SettingSnappability = true;

            var layers = TocItems.OfType<TocLayerViewModel>().ToList();
            var groups = TocItems.OfType<TocGroupViewModel>().ToList();

            // Decided once before the loop, so changes made in the loop cannot flip the target
            // value partway through.
            var hasAnySnappableLayers = layers.Any(x => x is {IsSnappable: true}) || groups.Any(x => x.HasAnySnappableLayers);

            foreach (var tocItem in TocItems)
            {
                var tocLayer = tocItem.AsTocLayer();
                var tocGroup = tocItem.AsTocGroup();

                if (tocLayer is not null)
                {
                    tocLayer.IsSnappable = !hasAnySnappableLayers;
                }
                else if (tocGroup is not null)
                {
                    await tocGroup.SetSnappabilityForAllItems(!hasAnySnappableLayers, true);
                }
            }

            SettingSnappability = false;
        }

        /// <summary>
        /// Same all-or-nothing pattern as the snappability toggle, applied to selectability.
        /// </summary>
        private async void ToggleAllItemsSelectability()
        {
            SettingSelectability = true;

            var layers = TocItems.OfType<TocLayerViewModel>().ToList();
            var groups = TocItems.OfType<TocGroupViewModel>().ToList();

            var hasAnySelectableLayers = layers.Any(x => x is {IsSelectable: true}) || groups.Any(x => x.HasAnySelectableLayers);

            foreach (var tocItem in TocItems)
            {
                var tocLayer = tocItem.AsTocLayer();
                var tocGroup = tocItem.AsTocGroup();

                if (tocLayer is not null)
                {
                    tocLayer.IsSelectable = !hasAnySelectableLayers;
                }
                else if (tocGroup is not null)
                {
                    await tocGroup.SetSelectabilityForAllItems(!hasAnySelectableLayers, true);
                }
            }

            SettingSelectability = false;
        }

        /// <summary>
        /// Same pattern again, but it tests IsEditable and HasEditableLayers rather than the
        /// CanBeEditable flags used by the filter.
        /// </summary>
        private async void ToggleAllItemsEditability()
        {
            SettingEditability = true;

            var layers = TocItems.OfType<TocLayerViewModel>().ToList();
            var groups = TocItems.OfType<TocGroupViewModel>().ToList();

            var hasAnyEditableLayers = layers.Any(x => x is {IsEditable: true}) || groups.Any(x => x.HasEditableLayers);

            foreach (var tocItem in TocItems)
            {
                var tocLayer = tocItem.AsTocLayer();
                var tocGroup = tocItem.AsTocGroup();

                if (tocLayer is not null)
                {
                    tocLayer.IsEditable = !hasAnyEditableLayers;
                }
                else if (tocGroup is not null)
                {
                    await tocGroup.SetEditabilityForAllItems(!hasAnyEditableLayers, true);
                }
            }

            SettingEditability = false;
        }

        /// <summary>
        /// Goes through the layer's own toggle command and checks CanExecute first, so a toggle the
        /// layer has disabled is not run.
        /// </summary>
        private void ToggleTargetLayer(TocLayerViewModel tocLayer)
        {
            if (tocLayer.ToggleTargetCommand.CanExecute(null))
            {
                tocLayer.ToggleTargetCommand.Execute(null);
            }
        }

        /// <summary>
        /// The zoom task is not awaited, so the command returns before the zoom finishes.
        /// </summary>
        private void ZoomToLayer(TocLayerViewModel tocLayer)
        {
            _mapControl.ZoomToAsync(tocLayer.TedLayer.FullExtent, false);
        }

        /// <summary>
        /// The panel is shown first, then asked to load this layer.
        /// </summary>
        private void ShowAttributeTable(TocLayerViewModel tocLayer)
        {
            Messenger.Default.Send(new ShowPanelMessage(typeof(AttributeTableViewModel)));
            Messenger.Default.Send(new LoadAttributeTableMessage(tocLayer));
        }

        /// <summary>
        /// The layer rides along in the show-panel message as its parameter.
        /// </summary>
        private void ShowSelectionByAttributes(TocLayerViewModel tocLayer)
        {
            Messenger.Default.Send(new ShowPanelMessage(typeof(SelectionByAttributesViewModel), tocLayer));
        }

        /// <summary>
        /// The extent spans the geometries of all selected features in the layer.
        /// </summary>
        private async Task ZoomToLayerSelection(TocLayerViewModel tocLayer)
        {
            var tedLayer = (TedFeatureLayer) tocLayer.TedLayer;
            await _mapControl.ZoomToAsync(tedLayer.SelectedFeatures.Select(x => x.Geometry).ToList().GetExtent(), true);
        }

        /// <summary>
        /// Collects the selected geometries from every feature layer in the group into one extent;
        /// OfType skips layers that are not feature layers.
        /// </summary>
        private async Task ZoomToGroupSelection(TocGroupViewModel tocGroup)
        {
            var extent = tocGroup.Layers.Select(x => x.TedLayer).OfType<TedFeatureLayer>().SelectMany(x => x.SelectedFeatures).Select(x => x.Geometry).ToList().GetExtent();
            await _mapControl.ZoomToAsync(extent, true);
        }

        /// <summary>
        /// Clears the selection on each feature layer in the group; other layer kinds are skipped.
        /// </summary>
        private void ClearGroupSelection(TocGroupViewModel tocGroup)
        {
            foreach (var tedLayer in tocGroup.Layers.Select(x => x.TedLayer).OfType<TedFeatureLayer>())
            {
                tedLayer.ClearSelection();
            }
        }

        private void ClearLayerSelection(TocLayerViewModel tocLayer)
        {
            ((TedFeatureLayer) tocLayer.TedLayer).ClearSelection();
        }

        #endregion Command Methods

        #region Filter TocItems Methods

        /// <summary>
        /// For a text search, a layer matches if its name or feature type code contains the text,
        /// and a group matches on its name. Without text, each enabled hide flag is ANDed onto both
        /// criteria. For example, with HideEmptyLayers and HideNonSelectableLayers set, layers need
        /// HasFeatures and IsSelectable, and groups need HasFeatures and HasAnySelectableLayers.
        /// Both criteria get set in the same branches, so they are either both null or both
        /// non-null.
        /// </summary>
        private void UpdateFilterCriteria()
        {
            if (_suppressUpdateFilterCriteria)
            {
                return;
            }

            CriteriaOperator tocLayerFilter = null;
            CriteriaOperator tocGroupFilter = null;

            if (!String.IsNullOrEmpty(FilterString))
            {
                tocLayerFilter = new FunctionOperator(FunctionOperatorType.Contains, NameOperandProperty, new OperandValue(FilterString)) | new FunctionOperator(FunctionOperatorType.Contains, FeatureTypeCodeOperandProperty, new OperandValue(FilterString));
                tocGroupFilter = new FunctionOperator(FunctionOperatorType.Contains, NameOperandProperty, new OperandValue(FilterString));
            }
            else
            {
                if (HideEmptyLayers)
                {
                    tocLayerFilter = tocGroupFilter = HasFeaturesFilterOperator;
                }
                if (HideNonEditableLayers)
                {
                    tocLayerFilter = CriteriaOperator.And(tocLayerFilter, CanBeEditableFilterOperator);
                    tocGroupFilter = CriteriaOperator.And(tocGroupFilter, HasCanBeEditableLayersFilterOperator);
                }
                if (HideNonSelectableLayers)
                {
                    tocLayerFilter = CriteriaOperator.And(tocLayerFilter, IsSelectableFilterOperator);
                    tocGroupFilter = CriteriaOperator.And(tocGroupFilter, HasSelectableLayersFilterOperator);
                }
                if (HideNonSnappableLayers)
                {
                    tocLayerFilter = CriteriaOperator.And(tocLayerFilter, IsSnappableFilterOperator);
                    tocGroupFilter = CriteriaOperator.And(tocGroupFilter, HasSnappableLayersFilterOperator);
                }
            }

            // The evaluators run the criteria against the view model types' property descriptors;
            // FilterTocItems and SelectTocItem use them.
            _tocGroupFilterEvaluator = tocGroupFilter == null ? null : new ExpressionEvaluator(TypeDescriptor.GetProperties(typeof(TocGroupViewModel)), tocGroupFilter);
            _tocLayerFilterEvaluator = tocLayerFilter == null ? null : new ExpressionEvaluator(TypeDescriptor.GetProperties(typeof(TocLayerViewModel)), tocLayerFilter);

            LayerFilter = tocLayerFilter;
        }

        /// <summary>
        /// Runs for each tree-list node. A layer shows if it is the target layer or matches. A
        /// group shows if it matches, if any of its layers matches, or if it holds the target
        /// layer, so it stays visible when only a child matches. Any other node is a legend item
        /// and follows its owning layer. Handled tells the grid to use this decision.
        /// </summary>
        private void FilterTocItems(TreeListNodeFilterEventArgs e)
        {
            // Both evaluators are built from criteria that are set together, so one being null
            // means no filter is active.
            if (_tocGroupFilterEvaluator is null || _tocLayerFilterEvaluator is null)
            {
                e.Visible = true;
                e.Handled = true;
                return;
            }

            if (e.Node.Content is TocItemViewModel tocItem)
            {
                var tocLayer = tocItem as TocLayerViewModel;
                var tocGroup = tocItem as TocGroupViewModel;
                if (tocLayer is not null)
                {
                    e.Visible = tocLayer.IsTarget || _tocLayerFilterEvaluator.Fit(tocLayer);
                }
                else if (tocGroup is not null)
                {
                    e.Visible = _tocGroupFilterEvaluator.Fit(tocGroup) || tocGroup.Layers.Any(_tocLayerFilterEvaluator.Fit) || tocGroup.HasTargetLayer;
                }
            }
            else
            {
                var legendItem = (LegendItemViewModel) e.Node.Content;
                e.Visible = legendItem.TocLayer.IsTarget || _tocLayerFilterEvaluator.Fit(legendItem.TocLayer);
            }

            e.Handled = true;
        }

        #endregion Filter TocItems Methods

        /// <summary>
        /// Makes sure the item can be shown before selecting it. If the current filter hides it,
        /// only the text search is dropped first; clearing FilterString rebuilds the evaluators
        /// from the hide flags alone. If the item is still hidden, or no text search was active,
        /// every filter is cleared. For example, with text "road", no hide flags and a hidden
        /// layer, clearing the text leaves both evaluators null, so the flags are kept.
        /// </summary>
        private void SelectTocItem(TocItemViewModel tocItem)
        {
            var evaluator = tocItem is TocGroupViewModel ? _tocGroupFilterEvaluator : _tocLayerFilterEvaluator;
            if (evaluator is not null && !evaluator.Fit(tocItem))
            {
                var fitWithoutFilter = false;

                if (!String.IsNullOrEmpty(FilterString))
                {
                    FilterString = String.Empty;
                    // Read again because setting FilterString replaced the evaluator fields.
                    evaluator = tocItem is TocGroupViewModel ? _tocGroupFilterEvaluator : _tocLayerFilterEvaluator;
                    fitWithoutFilter = evaluator == null || evaluator.Fit(tocItem);
                }

                if (!fitWithoutFilter)
                {
                    ClearFilter();
                }
            }

            // Walks up the parents to the root, expanding every one that is collapsed.
            for (var t = tocItem.ParentGroup; t is not null; t = t.ParentGroup)
            {
                if (!t.IsExpanded)
                {
                    t.IsExpanded = true;
                }
            }

            SelectedItem = tocItem;
        }

        /// <summary>
        /// Resets the text and all four hide flags with rebuilding suppressed, then rebuilds once;
        /// this leaves both evaluators and LayerFilter null.
        /// </summary>
        private void ClearFilter()
        {
            _suppressUpdateFilterCriteria = true;
            FilterString = null;

            HideEmptyLayers = HideNonEditableLayers = HideNonSelectableLayers = HideNonSnappableLayers = false;

            _suppressUpdateFilterCriteria = false;
            UpdateFilterCriteria();
        }

        #region Custom Symbol Methods

        /// <summary>
        /// Opens the editor that matches the layer's geometry. Only on OK is the symbol applied and
        /// saved under the layer's unique id; Cancel changes nothing.
        /// </summary>
        private async Task ChangeLayerSymbol(TocLayerViewModel tocLayer)
        {
            var customSymbolViewModel = GetNewCustomSymbolViewModel(tocLayer);
            if (this.GetService<IDialogService>().ShowDialog(MessageBoxButton.OKCancel, Messages.CustomSymbol, customSymbolViewModel) == MessageBoxResult.OK)
            {
                tocLayer.SetCustomSymbol(customSymbolViewModel.CustomSymbol);
                await UserPreferences.SaveCustomSymbology(((TedFeatureLayer) tocLayer.TedLayer).LayerUniqueId, customSymbolViewModel.CustomSymbol);
            }
        }

        /// <summary>
        /// Saving null under the layer's unique id stores that no custom symbol is set.
        /// </summary>
        private async Task ResetLayerSymbol(TocLayerViewModel tocLayer)
        {
            tocLayer.ResetCustomSymbol();
            await UserPreferences.SaveCustomSymbology(((TedFeatureLayer) tocLayer.TedLayer).LayerUniqueId, null);
        }

        /// <summary>
        /// Walks the whole tree, nested groups included. A symbol is applied only to layers that
        /// can have custom symbols and that have an entry in the dictionary; the others keep their
        /// current symbol.
        /// </summary>
        private void SetCustomSymbols(IDictionary<String, CustomSymbol> customSymbols)
        {
            foreach (var tocLayer in GetTocLayerViewModels(TocItems))
            {
                if (tocLayer.CanHaveCustomSymbol)
                {
                    var tedLayer = (TedFeatureLayer) tocLayer.TedLayer;
                    if (customSymbols.ContainsKey(tedLayer.LayerUniqueId))
                    {
                        tocLayer.SetCustomSymbol(customSymbols[tedLayer.LayerUniqueId]);
                    }
                }
            }
        }

        /// <summary>
        /// Points and OOBCircle get the marker editor, Line the line editor and Polygon the fill
        /// editor. TablaHead and Text get the font editor, which also receives the layer's current
        /// CustomSymbol cast to CustomFontSymbol. Any other geometry type throws
        /// NotSupportedException.
        /// </summary>
        private CustomSymbolViewModel GetNewCustomSymbolViewModel(TocLayerViewModel tocLayer)
        {
            var tedLayer = (TedFeatureLayer) tocLayer.TedLayer;
            switch (tedLayer.GeometryType)
            {
                case GeometryTypeEnum.Point:
                case GeometryTypeEnum.OOBCircle:
                    return new CustomMarkerSymbolViewModel(tedLayer.GetRenderer());
                case GeometryTypeEnum.Line:
                    return new CustomLineSymbolViewModel(tedLayer.GetRenderer());
                case GeometryTypeEnum.Polygon:
                    return new CustomFillSymbolViewModel(tedLayer.GetRenderer());
                case GeometryTypeEnum.TablaHead:
                case GeometryTypeEnum.Text:
                    return new CustomFontSymbolViewModel(tedLayer.GetRenderer(), (CustomFontSymbol) tedLayer.CustomSymbol);
                default:
                    throw new NotSupportedException($"Unsupported geometry type '{tedLayer.GeometryType}'!");
            }
        }

        /// <summary>
        /// Recurses into groups by passing each group as the item sequence. Unlike
        /// ResetLayerSymbol, it does not write to user preferences.
        /// </summary>
        private void ResetAllCustomSymbols(IEnumerable<TocItemViewModel> tocItems)
        {
            foreach (var tocItem in tocItems)
            {
                var tocLayer = tocItem.AsTocLayer();
                if (tocLayer is not null)
                {
                    if (tocLayer.CanHaveCustomSymbol)
                    {
                        tocLayer.ResetCustomSymbol();
                    }
                }
                else
                {
                    var tocGroup = tocItem.AsTocGroup();
                    if (tocGroup is not null)
                    {
                        ResetAllCustomSymbols(tocGroup);
                    }
                }
            }
        }

        /// <summary>
        /// A lazy depth-first iterator that yields layers in tree order and recurses into each
        /// group it meets.
        /// </summary>
        private IEnumerable<TocLayerViewModel> GetTocLayerViewModels(IEnumerable<TocItemViewModel> tocItems)
        {
            foreach (var tocItem in tocItems)
            {
                var tocLayer = tocItem.AsTocLayer();
                if (tocLayer is not null)
                {
                    yield return tocLayer;
                }

                var tocGroup = tocItem.AsTocGroup();
                if (tocGroup is not null)
                {
                    foreach (var tl in GetTocLayerViewModels(tocGroup))
                    {
                        yield return tl;
                    }
                }
            }
        }

        #endregion Custom Symbol Methods

        #endregion Methods

        /// <summary>
        /// Persists the grid layout so the next constructor call can load it.
        /// </summary>
        protected override void OnClosed()
        {
            UserPreferences.SaveTocGridConfiguration(GridConfiguration);
        }

    }
}
