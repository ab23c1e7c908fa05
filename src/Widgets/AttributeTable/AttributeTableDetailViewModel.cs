/*
 * Builds and drives one tab of the attribute table for a single feature layer, turning the layer's
 * features into grid rows and columns and exposing commands for selection, zooming, filtering and
 * attribute editing. The constructor subscribes to the layer and its table-of-contents entry, then
 * fills the grid at once or waits for the layer's Loaded event. Selection changes flow back from
 * the layer through SelectionChanged. The grid filter is rebuilt by SetFilter from any user
 * criteria plus two built-in operators, "selected only" and "non-deleted only". Selection commands
 * run through PerformSelectionOperation, which suspends the "selected only" filter and the
 * SelectionChanged handler while the layer's selection is changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Widgets.AttributeEdit;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.TOC;
using Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes;
using Field = ESRI.ArcGIS.Client.Field;

namespace Welnevel.Ted.Editor.Widgets.AttributeTable
{
    public class AttributeTableDetailViewModel : ViewModelBase
    {
        private bool _isSelected;
        private bool _isVisible;
        private CriteriaOperator _filterCriteria;
        private bool _showOnlySelected;
        private bool _isBusy;
        private AttributeTableFeatureModel _selectedFeature;
        private ObservableCollection<AttributeTableGridColumnViewModel> _columns;
        private ObservableCollection<AttributeTableFeatureModel> _features;
        private DelegateCommand<AttributeTableFeatureModel> _panToAndFlashFeatureCommand;
        private DelegateCommand<AttributeTableFeatureModel> _selectFeatureCommand;
        private DelegateCommand _invertSelectionCommand;
        private DelegateCommand _clearSelectionCommand;
        private DelegateCommand _zoomToSelectedCommand;
        private DelegateCommand<AttributeTableFeatureModel> _showMassAttributeEditCommand;
        private DelegateCommand<AttributeTableFeatureModel> _showAttributeEditorCommand;
        private DelegateCommand _clearGridFilterCommand;
        private DelegateCommand _toggleGridFilterCommand;
        private DelegateCommand<AttributeTableFeatureModel> _showSelectionByAttributesCommand;
        private DelegateCommand<AttributeTableFeatureModel> _undeleteFeatureCommand;
        private DelegateCommand _selectFeaturesByKeyPressCommand;
        private DelegateCommand _findLayerInTocCommand;
        private DelegateCommand<AttributeTableFeatureModel> _zoomToFeatureCommand;
        private DelegateCommand<AttributeTableFeatureModel> _featureClickedCommand;
        /// <summary>
        /// Property names on AttributeTableFeatureModel that the built-in filter operators test;
        /// set once by the static constructor.
        /// </summary>
        private static readonly string SelectedPropertyName;
        private static readonly string IsDeletedFeaturePropertyName;
        /// <summary>
        /// Built-in grid filter parts: IsSelected = true for "show only selected" and IsDeleted =
        /// false for hiding deleted features. SetFilter adds and removes them and IsGridFilterSetUp
        /// ignores them.
        /// </summary>
        private static readonly CriteriaOperator SelectedOnlyFilterOperator;
        private static readonly CriteriaOperator NonDeletedOnlyFilterOperator;
        private readonly AttributeTableViewModel _parentViewModel;
        private readonly TedFeatureLayer _featureLayer;
        private readonly IMapControl _mapControl;
        private readonly IProjectManager _projectManager;
        /// <summary>
        /// Source for the single pending delayed filter reapply; a new selection change cancels the
        /// previous one so that only the latest reapply runs.
        /// </summary>
        private CancellationTokenSource _selectionChangedCancellationTokenSource;
        /// <summary>
        /// Row to select once a layer that was not loaded at construction finishes loading; cleared
        /// after the Loaded handler uses it.
        /// </summary>
        private object _featureToSelectObjectId;

        public TocLayerViewModel TocLayer { get; private set; }

        public bool IsSelected 
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public bool ShowOnlySelected
        {
            get { return _showOnlySelected; }
            set
            {
                // Returning early on an unchanged value avoids rebuilding the filter and raising
                // change notifications for nothing.
                if (_showOnlySelected == value)
                {
                    return;
                }
                _showOnlySelected = value;
                SetFilter(value, TocLayer);
                RaisePropertyChanged(() => ShowOnlySelected);
            }
        }

        public CriteriaOperator FilterCriteria 
        {
            get { return _filterCriteria; }
            set 
            {
                _filterCriteria = value;
                RaisePropertyChanged(() => FilterCriteria);
                RaisePropertyChanged(() => IsGridFilterSetUp);
            }
        }

        /// <summary>
        /// True only when the filter holds something besides the built-in operators, i.e. the user
        /// set a grid filter. Both AND orders are compared because equality of a combined operator
        /// depends on operand order, and SetFilter appends the deleted operator after the selected
        /// one.
        /// </summary>
        public bool IsGridFilterSetUp
        {
            get
            {
                if (FilterCriteria == null)
                {
                    return false;
                }
                var isSelectedOnly = FilterCriteria.Equals(SelectedOnlyFilterOperator);
                var isNonDeletedOnly = FilterCriteria.Equals(NonDeletedOnlyFilterOperator);
                var isSelectedOnlyAndNonDeletedOnly = FilterCriteria.Equals(SelectedOnlyFilterOperator & NonDeletedOnlyFilterOperator);
                var isNonDeletedOnlyAndSelectedOnly = FilterCriteria.Equals(NonDeletedOnlyFilterOperator & SelectedOnlyFilterOperator);
                return !(isSelectedOnly || isNonDeletedOnly || isSelectedOnlyAndNonDeletedOnly || isNonDeletedOnlyAndSelectedOnly);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string SelectionCountText
        {
            get
            {
                // Selection count picks a localized form by count: exactly 1, 2 to 4, or
                // everything else (0 and 5 or more). For example, 3 selected out of 10 features
                // gives SelectedCount_2_4 formatted with 3, then a space, then OutOf in lower
                // case, " 10 " and Features_2p in lower case.
                var selectionCountText = _featureLayer.SelectionCount == 1
                                             ? string.Format(Messages.SelectedCount, 1)
                                             : _featureLayer.SelectionCount > 1 && _featureLayer.SelectionCount < 5
                                                   ? string.Format(
                                                       Messages.SelectedCount_2_4, _featureLayer.SelectionCount)
                                                   : string.Format(
                                                       Messages.SelectedCount_5, _featureLayer.SelectionCount);

                selectionCountText += " ";
                
                // The feature count has the same three bands; a count of 0 falls into the last
                // branch.
                if(TocLayer.FeaturesCount == 1)
                {
                    selectionCountText += Messages.OutOf.ToLower() + " 1 " + Messages.Feature_2p.ToLower();
                }else if(TocLayer.FeaturesCount > 1 && TocLayer.FeaturesCount < 5)
                {
                    selectionCountText += Messages.OutOf_2_4.ToLower() + string.Format(" {0} ", TocLayer.FeaturesCount) +
                                          Messages.Features_2p.ToLower();
                }
                
                else
                {
                    selectionCountText += Messages.OutOf.ToLower() + string.Format(" {0} ", TocLayer.FeaturesCount) +
                                          Messages.Features_2p.ToLower();
                }

                return selectionCountText;
            }
        }

        public ObservableCollection<AttributeTableFeatureModel> Features 
        {
            // Features and Columns are created lazily on first read, so they are never null to the
            // view.
            get { return _features ?? (_features = new ObservableCollection<AttributeTableFeatureModel>()); }
        }

        public ObservableCollection<AttributeTableGridColumnViewModel> Columns 
        {
            get { return _columns ?? (_columns = new ObservableCollection<AttributeTableGridColumnViewModel>()); }
        }

        public AttributeTableFeatureModel SelectedFeature
        {
            get { return _selectedFeature; }
            set
            {
                _selectedFeature = value;
                RaisePropertyChanged(() => SelectedFeature);
            }
        }

        static AttributeTableDetailViewModel()
        {
            // A model around TedFeature.None is used only to read property names through
            // expressions, so the filter operators stay tied to the real property names of
            // AttributeTableFeatureModel.
            var fakeFeatureModel = new AttributeTableFeatureModel(TedFeature.None);
            SelectedPropertyName = GetPropertyName(() => fakeFeatureModel.IsSelected);
            SelectedOnlyFilterOperator = new BinaryOperator(SelectedPropertyName, true);
            IsDeletedFeaturePropertyName = GetPropertyName(() => fakeFeatureModel.IsDeleted);
            NonDeletedOnlyFilterOperator = new BinaryOperator(IsDeletedFeaturePropertyName, false);
        }

        public AttributeTableDetailViewModel(AttributeTableViewModel parentViewModel, IMapControl mapControl, IProjectManager projectManager, TocLayerViewModel tocLayer, object featureToSelectObjectId)
        {
            if (tocLayer == null)
            {
                throw new ArgumentNullException("tocLayer");
            }

            // IsBusy stays true until the rows are built, either right away below or later in the
            // Loaded handler.
            IsBusy = true;
            TocLayer = tocLayer;
            TocLayer.PropertyChanged += TocLayer_PropertyChanged;
            // Called before _featureLayer is assigned; SetFilter reads only FilterCriteria and the
            // TOC layer, so the initial filter (possibly the non-deleted operator) can already be
            // in place.
            SetFilter(ShowOnlySelected, TocLayer);
            _parentViewModel = parentViewModel;
            _mapControl = mapControl;
            _projectManager = projectManager;
            // The layer must be a TedFeatureLayer; any other layer type throws after the TOC
            // handler has already been attached.
            _featureLayer = TocLayer.TedLayer as TedFeatureLayer;
            
            if (_featureLayer == null)
            {
                throw new InvalidOperationException("Attribute table can be only show for ArcGISLocalFeatureLayer!");
            }

            _featureLayer.SelectionChanged += _featureLayer_SelectionChanged;
            _featureLayer.FeaturesChanged += _featureLayer_FeaturesChanged;

            // A loaded layer is shown at once; otherwise the requested row id is kept and applied
            // when Loaded fires.
            if (_featureLayer.IsLoaded)
            {
                InitAttributeTable(featureToSelectObjectId);
                IsBusy = false;
            }
            else
            {
                _featureToSelectObjectId = featureToSelectObjectId;
                _featureLayer.Loaded += _featureLayer_Loaded;
            }
            // Marks this tab as the active, visible one in the parent attribute table.
            IsSelected = IsVisible = true;
        }

        /// <summary>
        /// Brings an existing tab to the front and, when an object id is given, moves the grid's
        /// current row to that feature. An id with no matching row leaves the current row
        /// unchanged.
        /// </summary>
        public void Show(object featureToSelectObjectId)
        {
            IsSelected = IsVisible = true;
            if (featureToSelectObjectId != null)
            {
                // SingleOrDefault throws if two rows match.
                var selectedFeature = Features.SingleOrDefault(x => Equals(x.ObjectId, featureToSelectObjectId));
                if (selectedFeature != null)
                {
                    SelectedFeature = selectedFeature;
                }
            }
        }

        public DelegateCommand<AttributeTableFeatureModel> PanToAndFlashFeatureCommand 
        {
            // Command properties create their DelegateCommand on first access and reuse it
            // afterwards; their CanExecute predicates read live layer state such as IsSelectable
            // and SelectionCount.
            get { return _panToAndFlashFeatureCommand ?? (_panToAndFlashFeatureCommand = new DelegateCommand<AttributeTableFeatureModel>(PanToAndFlashFeature)); }
        }

        public DelegateCommand<AttributeTableFeatureModel> SelectFeatureCommand
        {
            get
            {
                return _selectFeatureCommand ??
                       (_selectFeatureCommand =
                        new DelegateCommand<AttributeTableFeatureModel>(SelectFeature,
                                                                        feature => TocLayer.IsSelectable));
            }
        }

        public DelegateCommand InvertSelectionCommand
        {
            get
            {
                return _invertSelectionCommand ??
                       (_invertSelectionCommand =
                        new DelegateCommand(() => PerformSelectionOperation(InvertSelection), () => TocLayer.IsSelectable));
            }
        }

        public DelegateCommand ClearSelectionCommand
        {
            get 
            {
                return _clearSelectionCommand ??
                       (_clearSelectionCommand =
                        new DelegateCommand(() => PerformSelectionOperation(layer => layer.ClearSelection()),
                                            () => TocLayer.IsSelectable && _featureLayer.SelectionCount > 0));
            }
        }

        public DelegateCommand ZoomToSelectedCommand 
        {
            get 
            {
                return _zoomToSelectedCommand ??
                       (_zoomToSelectedCommand =
                        new DelegateCommand(ZoomToSelectedFeatures, () => _featureLayer.SelectionCount > 0));
            }
        }

        public DelegateCommand<AttributeTableFeatureModel> ShowSelectionByAttributesCommand
        {
            get
            {
                return _showSelectionByAttributesCommand ??
                       (_showSelectionByAttributesCommand =
                        new DelegateCommand<AttributeTableFeatureModel>(ShowSelectionByAttributes,
                                                                        g => g != null && TocLayer.IsSelectable));
            }
        }

        public DelegateCommand<AttributeTableFeatureModel> ShowMassAttributeEditCommand 
        {
            get 
            {
                return _showMassAttributeEditCommand ??
                       (_showMassAttributeEditCommand =
                        new DelegateCommand<AttributeTableFeatureModel>(ShowMassAttributeEdit,
                                                                        g => g != null && _featureLayer.SelectionCount > 0));
            }
        }

        public DelegateCommand<AttributeTableFeatureModel> ShowAttributeEditorCommand
        {
            get
            {
                return _showAttributeEditorCommand ??
                       (_showAttributeEditorCommand =
                        new DelegateCommand<AttributeTableFeatureModel>(ShowAttributeEditor,
                                                                        featureModel =>
                                                                        featureModel != null &&
                                                                        !featureModel.IsDeleted));
            }
        }

        public DelegateCommand ToggleGridFilterCommand
        {
            get
            {
                return _toggleGridFilterCommand ??
                       (_toggleGridFilterCommand = new DelegateCommand(() => ShowOnlySelected = !ShowOnlySelected));
            }
        }

        public DelegateCommand ClearGridFilterCommand
        {
            get
            {
                return _clearGridFilterCommand ??
                       (_clearGridFilterCommand =
                        new DelegateCommand(ClearGridFilter, () => IsGridFilterSetUp));
            }
        }

        public DelegateCommand<AttributeTableFeatureModel> UndeleteFeatureCommand 
        {
            get
            {
                return _undeleteFeatureCommand ??
                       (_undeleteFeatureCommand =
                        new DelegateCommand<AttributeTableFeatureModel>(UndeleteFeature, f => f != null && f.IsDeleted));
            }
        }

        public DelegateCommand SelectFeaturesByKeyPressCommand 
        {
            get 
            {
                return _selectFeaturesByKeyPressCommand ??
                       (_selectFeaturesByKeyPressCommand =
                        new DelegateCommand(SelectFeaturesByKeyPress, () => TocLayer.IsSelectable));
            }
        }

        public DelegateCommand FindLayerInTocCommand 
        {
            get { return _findLayerInTocCommand ?? (_findLayerInTocCommand = new DelegateCommand(ShowTocAndSelectTocItem)); }
        }

        public DelegateCommand<AttributeTableFeatureModel> ZoomToAndFlashFeatureCommand 
        {
            get { return _zoomToFeatureCommand ?? (_zoomToFeatureCommand = new DelegateCommand<AttributeTableFeatureModel>(ZoomToAndFlashFeature)); }
        }

        public DelegateCommand<AttributeTableFeatureModel> FeatureClickedCommand 
        {
            get
            {
                return _featureClickedCommand ??
                       (_featureClickedCommand = new DelegateCommand<AttributeTableFeatureModel>(OnFeatureClicked));
            }
        }

        private void TocLayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Showing or hiding deleted features on the layer adds or removes the non-deleted
            // operator; a change in the feature count only refreshes the count text.
            if (e.PropertyName == GetPropertyName(() => TocLayer.ShowingDeletedFeatures))
            {
                SetFilter(ShowOnlySelected, TocLayer);
            }
            else if (e.PropertyName == GetPropertyName(() => TocLayer.FeaturesCount))
            {
                RaisePropertyChanged(() => SelectionCountText);
            }
        }

        private void _featureLayer_Loaded(object sender, EventArgs e)
        {
            // Unsubscribing first makes the table build run only once, even if the layer raises
            // Loaded again.
            _featureLayer.Loaded -= _featureLayer_Loaded;
            InitAttributeTable(_featureToSelectObjectId);
            _featureToSelectObjectId = null;
            IsBusy = false;
        }

        /// <summary>
        /// New features from the layer are appended as rows. No rows are removed here, so this
        /// handler only adds to Features.
        /// </summary>
        private void _featureLayer_FeaturesChanged(object sender, FeaturesChangedEventArgs e)
        {
            RaisePropertyChanged(() => SelectionCountText);

            foreach(var feat in e.NewFeatures)
            {
                Features.Add(new AttributeTableFeatureModel(feat));
            }
        }

        /// <summary>
        /// Debounces selection changes while "show only selected" is on. The selected-only operator
        /// is dropped at once, and a reapply is scheduled 100 ms later. A further change within
        /// that time cancels the pending reapply and schedules a new one, so a burst of changes
        /// ends with one filter rebuild.
        /// </summary>
        private async void _featureLayer_SelectionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => SelectionCountText);

            if (ShowOnlySelected)
            {
                if (_selectionChangedCancellationTokenSource != null)
                {
                    _selectionChangedCancellationTokenSource.Cancel();
                }

                _selectionChangedCancellationTokenSource = new CancellationTokenSource();
                
                if(FilterCriteria != null)
                {
                    SetFilter(false, TocLayer);
                }
                
                await DelayedFilterSetUp(_selectionChangedCancellationTokenSource.Token);
            }
        }

        private void InitAttributeTable(object featureToSelectObjectId)
        {
            // Columns are built before rows so the grid has its column set when the first features
            // arrive.
            CreateColumns(_featureLayer);
            foreach (var featureModel in _featureLayer.Features.Select(x => new AttributeTableFeatureModel(x)))
            {
                Features.Add(featureModel);
            }
            // The requested row is matched by ObjectId with Equals, so boxed ids of the same value
            // and type match.
            if (featureToSelectObjectId != null)
            {
                var selectedFeature = Features.SingleOrDefault(x => Equals(x.ObjectId, featureToSelectObjectId));
                if (selectedFeature != null)
                {
                    SelectedFeature = selectedFeature;
                }
            }
        }

        /// <summary>
        /// Builds one grid column per layer field. The object id column always comes first at index
        /// 0 with false as its third argument; the other fields get true and consecutive indexes.
        /// The global id field and the project's GUID field get no column. Example: fields
        /// OBJECTID, Name, GlobalID, Type give columns OBJECTID (0), Name (1), Type (2).
        /// </summary>
        private void CreateColumns(TedFeatureLayer featureLayer) 
        {
            var objectIdFieldName = featureLayer.LayerInfo.ObjectIdField;
            var globalIdFieldName = featureLayer.LayerInfo.GlobalIdField;
            var guidFieldName = _projectManager.CurrentProject.Configuration.GuidFieldName;
            Columns.Add(new AttributeTableGridColumnViewModel(objectIdFieldName, 0, false));
            foreach (Field fieldInfo in featureLayer.LayerInfo.Fields)
            {
                if(fieldInfo.FieldName == objectIdFieldName || fieldInfo.FieldName == globalIdFieldName || fieldInfo.FieldName == guidFieldName)
                {
                    continue;
                }
                Columns.Add(new AttributeTableGridColumnViewModel(fieldInfo.FieldName, Columns.Count, true));
            }
        }

        /// <summary>
        /// Rebuilds the grid filter from the user's part of the current criteria. Any IsSelected
        /// and IsDeleted parts are first removed by field name, then added back as the arguments
        /// require. DevExpress treats AND with a null operand as the other operand, so these steps
        /// also work with no user filter. Example: user filter [Name] = 'A', selected-only on,
        /// deleted hidden gives [Name] = 'A' And IsSelected = true And IsDeleted = false.
        /// </summary>
        private void SetFilter(bool selectedFeaturesOnly, TocLayerViewModel tocLayer)
        {
            var newFilterCriteria = FilterCriteria != null ? FilterCriteria.RemoveCriteriaByFieldName(SelectedPropertyName) : null;
            newFilterCriteria = newFilterCriteria != null ? newFilterCriteria.RemoveCriteriaByFieldName(IsDeletedFeaturePropertyName) : null;
            if(selectedFeaturesOnly)
            {
                newFilterCriteria &= SelectedOnlyFilterOperator;
            }
            // The non-deleted operator is added only when the layer hides deleted features and
            // CanShowDeletedFeatures returns true for it.
            if(!tocLayer.ShowingDeletedFeatures && tocLayer.CanShowDeletedFeatures())
            {
                newFilterCriteria &= NonDeletedOnlyFilterOperator;
            }
            FilterCriteria = newFilterCriteria;
        }

        private async Task DelayedFilterSetUp(CancellationToken cancellationToken)
        {
            // The 100 ms wait is the debounce window; a token cancelled during it skips the
            // reapply.
            await Task.Delay(100);
            if (!cancellationToken.IsCancellationRequested)
            {
                SetFilter(true, TocLayer);
            }
        }

        /// <summary>
        /// Pans first, waits 300 ms, then flashes the same feature. As async void, exceptions from
        /// these calls are not returned to the command.
        /// </summary>
        private async void PanToAndFlashFeature(AttributeTableFeatureModel featureModel)
        {
            var feature = featureModel.GetFeature();
            await _mapControl.PanToFeatureAsync(feature);
            await Task.Delay(300);
            await _mapControl.FlashFeatureAsync(feature);
        }

        private async void ZoomToAndFlashFeature(AttributeTableFeatureModel featureModel) 
        {
            var feature = featureModel.GetFeature();
            await _mapControl.ZoomToFeatureAsync(feature);
            await Task.Delay(300);
            await _mapControl.FlashFeatureAsync(feature);
        }

        /// <summary>
        /// A plain click pans to and flashes the row. Holding Shift or Ctrl changes the selection
        /// instead, without moving the map.
        /// </summary>
        private void OnFeatureClicked(AttributeTableFeatureModel featureModel)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                SelectFeatures(featureModel);
                return;
            }
            PanToAndFlashFeature(featureModel);
        }

        /// <summary>
        /// Calls SelectFeaturesByObjectId with only this row's id and does not use
        /// PerformSelectionOperation, so the SelectionChanged handler runs as usual.
        /// </summary>
        private void SelectFeature(AttributeTableFeatureModel featureModel)
        {
            if (!TocLayer.IsSelectable)
            {
                return;
            }
            _featureLayer.SelectFeaturesByObjectId(new object[] { featureModel.ObjectId });
        }

        /// <summary>
        /// Builds the lists to select and unselect from the modifier keys, then applies both in one
        /// PerformSelectionOperation call. Shift is checked first, so Shift+Ctrl acts as Shift.
        /// With Ctrl, a non-deleted row toggles and a deleted row does nothing.
        /// </summary>
        private void SelectFeatures(AttributeTableFeatureModel featureModel)
        {
            if (!TocLayer.IsSelectable)
            {
                return;
            }
            var featuresToSelect = new List<AttributeTableFeatureModel>();
            var featuresToUnselect = new List<AttributeTableFeatureModel>();
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Shift with no selection starts one at the clicked row. Shift on the only
                // selected row clears it. Every other Shift click extends or shrinks the range in
                // SelectRange.
                if(_featureLayer.SelectionCount == 0)
                {
                    if (!featureModel.IsDeleted)
                    {
                        featuresToSelect.Add(featureModel);
                    }
                }
                else if(_featureLayer.SelectionCount == 1 && featureModel.IsSelected)
                {
                    featuresToUnselect.Add(featureModel);
                }
                else
                {
                    var selectedRange = SelectRange(featureModel);
                    featuresToSelect.AddRange(selectedRange.Item1);
                    featuresToUnselect.AddRange(selectedRange.Item2);
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (!featureModel.IsDeleted)
                {
                    if (featureModel.IsSelected)
                    {
                        featuresToUnselect.Add(featureModel);
                    }
                    else
                    {
                        featuresToSelect.Add(featureModel);
                    }
                }
            }
            
            PerformSelectionOperation(() =>
            {
                _featureLayer.SelectFeaturesByObjectId(featuresToSelect.Select(x => x.ObjectId));
                _featureLayer.UnselectFeaturesByObjectId(featuresToUnselect.Select(x => x.ObjectId));
            });
        }

        /// <summary>
        /// Works on the rows in the grid's current filter and sort order from IGridInfoService and
        /// returns (to select, to unselect). With no visible selected rows, only the clicked row is
        /// selected, unless it is deleted. Otherwise the clicked position is compared with the
        /// first and last selected visible rows. A click exactly on either end row returns two
        /// empty lists.
        /// </summary>
        private Tuple<IList<AttributeTableFeatureModel>, IList<AttributeTableFeatureModel>> SelectRange(AttributeTableFeatureModel feature)
        {
            var featuresToSelect = new List<AttributeTableFeatureModel>();
            var featuresToUnselect = new List<AttributeTableFeatureModel>();
            var filteredAndSortedRows = GetService<IGridInfoService>().GetFilteredAndSortedRows().Cast<AttributeTableFeatureModel>().ToList();
            if (filteredAndSortedRows.Count(x => x.IsSelected) == 0)
            {
                if (!feature.IsDeleted)
                {
                    featuresToSelect.Add(feature);
                }
            }
            else
            {
                var newRowPosition = filteredAndSortedRows.IndexOf(feature);
                if (newRowPosition == -1)
                {
                    // A clicked row that is not among the visible rows throws here.
                    throw new ArgumentException();
                }
                var firstSelectedRowPosition = filteredAndSortedRows.IndexOf(filteredAndSortedRows.First(x => x.IsSelected));
                var lastSelectedRowPosition = filteredAndSortedRows.IndexOf(filteredAndSortedRows.Last(x => x.IsSelected));

                // Clicked above the selection: selects from the clicked row down to just before
                // the first selected row, skipping deleted rows. Example: selected rows 4 and 7,
                // click 1 selects rows 1, 2 and 3.
                if (newRowPosition < firstSelectedRowPosition)
                {
                    for (var i = newRowPosition; i < firstSelectedRowPosition; i++)
                    {
                        if (!filteredAndSortedRows[i].IsDeleted)
                        {
                            featuresToSelect.Add(filteredAndSortedRows[i]);
                        }
                    }
                }
                // Clicked below the selection: selects from the row after the last selected one
                // down to the clicked row. Example: selected 4 and 7, click 9 selects 8 and 9.
                if (newRowPosition > lastSelectedRowPosition)
                {
                    for (var i = lastSelectedRowPosition + 1; i <= newRowPosition; i++)
                    {
                        if (!filteredAndSortedRows[i].IsDeleted)
                        {
                            featuresToSelect.Add(filteredAndSortedRows[i]);
                        }
                    }
                }
                // Clicked inside the selection: the range is cut at the clicked row. Every row
                // after it, up to the last selected row, is unselected, and the unselected,
                // non-deleted rows from just after the first selected row up to the clicked row
                // are selected. Example: selected 2 and 7, click 5 unselects 6 and 7 and selects
                // 3, 4 and 5, leaving 2 to 5 selected.
                if (newRowPosition > firstSelectedRowPosition && newRowPosition < lastSelectedRowPosition)
                {
                    for (var i = newRowPosition + 1; i <= lastSelectedRowPosition; i++)
                    {
                        featuresToUnselect.Add(filteredAndSortedRows[i]);
                    }
                    for (var i = firstSelectedRowPosition + 1; i <= newRowPosition; i++)
                    {
                        if (!filteredAndSortedRows[i].IsSelected && !filteredAndSortedRows[i].IsDeleted)
                        {
                            featuresToSelect.Add(filteredAndSortedRows[i]);
                        }
                    }
                }
            }
            return new Tuple<IList<AttributeTableFeatureModel>, IList<AttributeTableFeatureModel>>(featuresToSelect, featuresToUnselect);
        }

        /// <summary>
        /// Ctrl+A selects every row in Features by its object id attribute, deleted rows included.
        /// Ctrl+Delete clears the selection. Without Ctrl held, nothing happens.
        /// </summary>
        private void SelectFeaturesByKeyPress()
        {
            if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                return;
            }
            if (Keyboard.IsKeyDown(Key.A))
            {
                PerformSelectionOperation(() => _featureLayer.SelectFeaturesByObjectId(Features.Select(x => x.Attributes[_featureLayer.LayerInfo.ObjectIdField])));
            }
            else if (Keyboard.IsKeyDown(Key.Delete))
            {
                PerformSelectionOperation(layer => layer.ClearSelection());
            }
        }

        /// <summary>
        /// Adapter so lambdas can take the layer as a parameter; it forwards to the overload below.
        /// </summary>
        private void PerformSelectionOperation(Action<TedFeatureLayer> selectionAction)
        {
            PerformSelectionOperation(() => selectionAction(_featureLayer));
        }

        /// <summary>
        /// While "show only selected" is on, the SelectionChanged handler is detached and the
        /// selected-only operator removed, so the action's own changes skip the debounced refresh.
        /// Afterwards the count text is refreshed, the filter is reapplied right away and the
        /// handler attached again. The order matters: attaching before reapplying would let the
        /// action's changes start a delayed rebuild as well.
        /// </summary>
        private void PerformSelectionOperation(Action selectionAction)
        {
            if (ShowOnlySelected)
            {
                _featureLayer.SelectionChanged -= _featureLayer_SelectionChanged;
                SetFilter(false, TocLayer);
            }
            selectionAction();
            RaisePropertyChanged(() => SelectionCountText);

            if (ShowOnlySelected)
            {
                SetFilter(true, TocLayer);
                _featureLayer.SelectionChanged += _featureLayer_SelectionChanged;
            }
        }

        private void InvertSelection(TedFeatureLayer featureLayer)
        {
            // Both id lists are built with ToList before anything changes. Deferred queries would
            // otherwise be evaluated after the select call and would unselect the newly selected
            // features too. Deleted features keep their current state.
            var selectFeatures = featureLayer.Features.Where(x => !x.IsSelected && !x.IsDeleted).Select(x => x.Attributes[featureLayer.LayerInfo.ObjectIdField]).ToList();
            var unselectFeatures = featureLayer.Features.Where(x => x.IsSelected && !x.IsDeleted).Select(x => x.Attributes[featureLayer.LayerInfo.ObjectIdField]).ToList();
            featureLayer.SelectFeaturesByObjectId(selectFeatures);
            featureLayer.UnselectFeaturesByObjectId(unselectFeatures);
        }

        private void ZoomToSelectedFeatures()
        {
            // Zooms to the combined extent of all selected geometries; the async zoom is started
            // and not awaited.
            var envelope = EsriUtils.GetExtent(_featureLayer.SelectedFeatures.Select(x => x.Geometry).ToList());
            _mapControl.ZoomToAsync(envelope, true);
        }

        private void ShowSelectionByAttributes(AttributeTableFeatureModel featureModel) 
        {
            // Opens the select-by-attributes panel through the messenger, passing this layer and
            // the clicked row's feature.
            var message = new ShowPanelMessage(typeof(SelectionByAttributesViewModel), TocLayer, featureModel.GetFeature());
            Messenger.Default.Send(message);
        }

        private void ShowMassAttributeEdit(AttributeTableFeatureModel featureModel) 
        {
            var massAttributeEditViewModel = new MassAttributeEditViewModel(featureModel.GetFeature(), _projectManager.CurrentProject.Configuration);
            // OK stays disabled until at least one attribute is checked in the dialog. Cancel is
            // the default button and is listed first.
            var okCommand = new UICommand
            {
                Id = MessageBoxResult.OK,
                Caption = Messages.OK,
                IsCancel = false,
                IsDefault = false,
                Command = new DelegateCommand<CancelEventArgs>(
                    x => { }, x => { return massAttributeEditViewModel.AnyAttributeSelected; })
            };
            var cancelCommand = new UICommand { Id = MessageBoxResult.Cancel, Caption = Messages.Cancel, IsCancel = true, IsDefault = true };
            var result = GetService<IDialogService>().ShowDialog(new[] { cancelCommand, okCommand }, Messages.MassAttributeEdit, massAttributeEditViewModel);
            if (result == okCommand)
            {
                // Only checked attributes are written. They go to the selected features of the
                // clicked row's layer, skipping locked and deleted ones.
                var newAttributeValues = massAttributeEditViewModel.Attributes.Where(a => a.IsSelected)
                                                                 .ToDictionary(a => a.AttributeName, b => b.AttributeValue);
                var features = massAttributeEditViewModel.Feature.Layer.SelectedFeatures.Where(f => !f.IsLocked && !f.IsDeleted);
                _parentViewModel.ChangeAttributes(features, newAttributeValues);
            }
        }

        /// <summary>
        /// Edits a single feature. On OK every attribute in the dialog, changed or not, is passed
        /// to the parent view model.
        /// </summary>
        private void ShowAttributeEditor(AttributeTableFeatureModel featureModel) 
        {
            var okCommand = new UICommand { Id = MessageBoxResult.OK, Caption = Messages.OK, IsCancel = false, IsDefault = false };
            var cancelCommand = new UICommand { Id = MessageBoxResult.Cancel, Caption = Messages.Cancel, IsCancel = true, IsDefault = true };
            var attributeEditorViewModel = new AttributeEditorViewModel(featureModel.GetFeature(), _projectManager.CurrentProject.Configuration);
            var result = GetService<IDialogService>().ShowDialog(new[] { okCommand, cancelCommand }, Messages.AttributeEdit, attributeEditorViewModel);
            if (result == okCommand)
            {
                var newAttributeValues = attributeEditorViewModel.Attributes.ToDictionary(a => a.AttributeName, b => b.AttributeValue);
                _parentViewModel.ChangeAttributes(featureModel.GetFeature(), newAttributeValues);
            }
        }

        /// <summary>
        /// Clearing the grid filter keeps the "selected only" operator when that mode is on. The
        /// non-deleted operator is kept when deleted features are switched off on the layer.
        /// </summary>
        private void ClearGridFilter()
        {
            // Clearing FilterCriteria first also drops the user's criteria, since SetFilter
            // rebuilds from whatever criteria remain.
            FilterCriteria = null;
            SetFilter(ShowOnlySelected, TocLayer);
        }

        private void UndeleteFeature(AttributeTableFeatureModel featureModel) 
        {
            // Restoring a deleted feature is done by the parent view model; the command only
            // allows rows already marked deleted.
            _parentViewModel.UndeleteFeature(featureModel.GetFeature());
        }

        private void ShowTocAndSelectTocItem()
        {
            // The TOC panel is opened before its item is selected, so the selection message is
            // sent after the panel is requested.
            Messenger.Default.Send(new ShowPanelMessage(typeof(TocViewModel)));
            Messenger.Default.Send(new SelectTocItemMessage(TocLayer));
        }
    }
}
