/*
 * Searches the open project's editable layers for features that were created, edited or deleted
 * within a date range, by a changeset id, or both. It shows the matches as a tree that follows the
 * table of contents. The six criteria properties feed HasAnyCriteria, which together with an open
 * project enables FindFeaturesCommand. The ProjectOpened handler caches the attribute field names
 * that FilterLayer and DoesFeatureSatisfyDateInterval read, so a search depends on that handler
 * having run for the current project. FindFeatures filters each layer, sets the count and rebuilds
 * FoundFeatures through GetTocSubtree. The result commands send Messenger messages to open the TOC
 * or the attribute table, drive the map control, select features on the map, or pass undelete
 * editing changes to the inherited OnCompleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Ribbon.Customization;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.AttributeTable;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.TOC;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures {
    /// <summary>
    /// Panel view model shown on the Search ribbon page; OnShown, CanBeActivated,
    /// GetDefaultFloatingSize and OnCompleted come from or override RibbonEditorPanelViewModel.
    /// </summary>
    public class SearchFeaturesViewModel : RibbonEditorPanelViewModel {
        private readonly IProjectManager _projectManager;
        private readonly IMapControl _mapControl;

        /// <summary>
        /// Attribute field names from the current project's configuration, copied in the
        /// ProjectOpened handler; they stay null until a project opens and are used as keys into
        /// feature attributes during filtering.
        /// </summary>
        private string _creatorField;
        private string _createdField;
        private string _editorField;
        private string _editedField;
        private string _deletorField;
        private string _deletedField;

        private DateTime? _dateFrom;
        /// <summary>
        /// The three setters (including this one) also raise HasAnyCriteria, because that value is
        /// computed from these six properties and gets no notification of its own.
        /// </summary>
        public DateTime? DateFrom {
            get { return _dateFrom; }
            set {
                _dateFrom = value;
                this.RaisePropertyChanged(() => DateFrom);
                this.RaisePropertyChanged(() => HasAnyCriteria);
            }
        }

        private DateTime? _dateTo;
        public DateTime? DateTo {
            get { return _dateTo; }
            set {
                _dateTo = value;
                this.RaisePropertyChanged(() => DateTo);
                this.RaisePropertyChanged(() => HasAnyCriteria);
            }
        }

        private int? _changesetId;
        public int? ChangesetId {
            get { return _changesetId; }
            set {
                _changesetId = value;
                this.RaisePropertyChanged(() => ChangesetId);
                this.RaisePropertyChanged(() => HasAnyCriteria);
            }
        }

        private bool _created;
        public bool Created {
            get { return _created; }
            set {
                _created = value;
                this.RaisePropertyChanged(() => Created);
                this.RaisePropertyChanged(() => HasAnyCriteria);
            }
        }

        private bool _edited;
        public bool Edited {
            get { return _edited; }
            set {
                _edited = value;
                this.RaisePropertyChanged(() => Edited);
                this.RaisePropertyChanged(() => HasAnyCriteria);
            }
        }

        private bool _deleted;
        public bool Deleted {
            get { return _deleted; }
            set {
                _deleted = value;
                this.RaisePropertyChanged(() => Deleted);
                this.RaisePropertyChanged(() => HasAnyCriteria);
            }
        }

        /// <summary>
        /// True as soon as any one criterion is set; after OnShown both dates are today, so it is
        /// normally true when the panel appears.
        /// </summary>
        public bool HasAnyCriteria {
            get {
                return DateFrom.HasValue || DateTo.HasValue || ChangesetId.HasValue || Created || Edited || Deleted;
            }
        }

        private DelegateCommand _findFeaturesCommand;
        public DelegateCommand FindFeaturesCommand {
            get {
                // Created lazily on first access; it can execute only when some criterion is set
                // and a project is open.
                return _findFeaturesCommand ?? (_findFeaturesCommand = new DelegateCommand(FindFeatures, () => HasAnyCriteria && _projectManager.IsProjectOpened));
            }
        }

        private DelegateCommand _setCurrentProjectIdCommand;
        public DelegateCommand SetCurrentProjectIdCommand {
            // Copies the current project's Id into ChangesetId, which through its setter also
            // refreshes HasAnyCriteria.
            get { return _setCurrentProjectIdCommand ?? (_setCurrentProjectIdCommand = new DelegateCommand(() => ChangesetId = _projectManager.CurrentProject.Id, () => _projectManager.IsProjectOpened)); }
        }

        private int _foundFeaturesCount;
        public int FoundFeaturesCount {
            get { return _foundFeaturesCount; }
            private set {
                _foundFeaturesCount = value;
                // FoundFeaturesText is derived from the count, so both notifications are raised
                // together.
                this.RaisePropertiesChanged(() => FoundFeaturesCount, () => FoundFeaturesText);
            }
        }

        private ObservableCollection<SearchItem> _foundFeatures;
        public ObservableCollection<SearchItem> FoundFeatures {
            get { return _foundFeatures; }
            private set {
                _foundFeatures = value;
                this.RaisePropertyChanged(() => FoundFeatures);
            }
        }

        /// <summary>
        /// Chooses among three message forms by count: exactly 1 uses Found with Feature; 2 to 4
        /// uses Found_2_4 with Features (for example 3 gives Found_2_4 formatted with 3); 0 and
        /// anything from 5 up fall through to Found_5 with Features_2p.
        /// </summary>
        public string FoundFeaturesText {
            get {
                if (FoundFeaturesCount == 1) {
                    return string.Format(Messages.Found, 1) + " " + Messages.Feature.ToLower();
                }
                if (FoundFeaturesCount > 1 && FoundFeaturesCount < 5) {
                    return string.Format(Messages.Found_2_4, FoundFeaturesCount) + " " + Messages.Features.ToLower();
                }
                return string.Format(Messages.Found_5, FoundFeaturesCount) + " " + Messages.Features_2p.ToLower();
            }
        }

        /// <summary>
        /// Hidden until the first search runs and hidden again when the project closes.
        /// </summary>
        private bool _isSearchResultTextVisible;
        public bool IsSearchResultTextVisible {
            get { return _isSearchResultTextVisible; }
            private set {
                _isSearchResultTextVisible = value;
                this.RaisePropertyChanged(() => IsSearchResultTextVisible);
            }
        }

        private DelegateCommand<TocItemViewModel> _findInTocCommand;
        public DelegateCommand<TocItemViewModel> FindInTocCommand {
            get {
                return _findInTocCommand ?? (_findInTocCommand = new DelegateCommand<TocItemViewModel>(ShowTocAndSelectTocItem, tocItem => tocItem != null));
            }
        }

        private AsyncCommand<TedFeature> _panToAndFlashFeatureCommand;
        public AsyncCommand<TedFeature> PanToAndFlashFeatureCommand {
            get { return _panToAndFlashFeatureCommand ?? (_panToAndFlashFeatureCommand = new AsyncCommand<TedFeature>(PanToAndFlashFeature, feature => feature != null)); }
        }

        private AsyncCommand<TedFeature> _zoomToAndFlashFeatureCommand;
        public AsyncCommand<TedFeature> ZoomToAndFlashFeatureCommand {
            get { return _zoomToAndFlashFeatureCommand ?? (_zoomToAndFlashFeatureCommand = new AsyncCommand<TedFeature>(ZoomToAndFlashFeature, feature => feature != null)); }
        }

        private DelegateCommand<TocLayerViewModel> _showAttributeTableCommand;
        public DelegateCommand<TocLayerViewModel> ShowAttributeTableCommand {
            get { return _showAttributeTableCommand ?? (_showAttributeTableCommand = new DelegateCommand<TocLayerViewModel>(tocLayer => ShowAttributeTable(tocLayer), tocLayer => tocLayer != null)); }
        }

        private DelegateCommand<SearchFeatureInfo> _selectFeatureCommand;
        public DelegateCommand<SearchFeatureInfo> SelectFeatureCommand {
            // Selecting is offered only for a feature that is not deleted and whose TOC layer is
            // selectable.
            get { return _selectFeatureCommand ?? (_selectFeatureCommand = new DelegateCommand<SearchFeatureInfo>(SelectFeature, featureInfo => featureInfo != null && !featureInfo.IsDeleted && featureInfo.TocLayer.IsSelectable)); }
        }

        private DelegateCommand<SearchFeatureInfo> _showAttributeTableAndFindFeatureCommand;
        public DelegateCommand<SearchFeatureInfo> ShowAttributeTableAndFindFeatureCommand {
            // A deleted feature can be located in the attribute table only while its layer is
            // showing deleted features; a live feature always can.
            get { return _showAttributeTableAndFindFeatureCommand ?? (_showAttributeTableAndFindFeatureCommand = new DelegateCommand<SearchFeatureInfo>(featureInfo => ShowAttributeTable(featureInfo.TocLayer, featureInfo.Feature), featureInfo => featureInfo != null && (!featureInfo.IsDeleted || featureInfo.FeatureLayer.ShowingDeletedFeatures))); }
        }

        private DelegateCommand _selectFoundFeaturesCommand;
        public DelegateCommand SelectFoundFeaturesCommand {
            // FoundFeatures is assigned in the constructor, so this Any() has a collection to
            // check even before the first search.
            get { return _selectFoundFeaturesCommand ?? (_selectFoundFeaturesCommand = new DelegateCommand(SelectFoundFeatures, () => FoundFeatures.Any())); }
        }

        private DelegateCommand<SearchLayer> _undeleteFeaturesCommand;
        public DelegateCommand<SearchLayer> UndeleteFeaturesCommand {
            // Enabled only when the layer node holds at least one deleted feature.
            get { return _undeleteFeaturesCommand ?? (_undeleteFeaturesCommand = new DelegateCommand<SearchLayer>(UndeleteAllFeaturesInLayer, layer => layer != null && layer.Features.Any(x => x.IsDeleted))); }
        }

        private DelegateCommand<SearchFeatureInfo> _undeleteFeatureCommand;
        public DelegateCommand<SearchFeatureInfo> UndeleteFeatureCommand {
            get { return _undeleteFeatureCommand ?? (_undeleteFeatureCommand = new DelegateCommand<SearchFeatureInfo>(UndeleteFeature, f => f != null && f.IsDeleted)); }
        }

        public bool IsProjectOpened {
            get { return _projectManager.IsProjectOpened; }
        }

        public SearchFeaturesViewModel(IMapControl mapControl, IProjectManager projectManager)
            : base(Messages.SearchFeatures, ApplicationIcons.SearchFeaturesIcon, RibbonPosition.Search, 0, Messages.ActionDescription_AttributeEdit, PanelPosition.Float) {
            _mapControl = mapControl;
            _projectManager = projectManager;
            // These handlers keep the cached field names and IsProjectOpened in step with the
            // project manager.
            _projectManager.ProjectOpened += _projectManager_ProjectOpened;
            _projectManager.ProjectClosing += _projectManager_ProjectClosing;
            // Starts empty so the result commands and bindings can enumerate it before any search.
            FoundFeatures = new ObservableCollection<SearchItem>();
        }

        private void _projectManager_ProjectOpened(object sender, EventArgs e) {
            // IsProjectOpened only forwards the manager's value, so the change has to be raised
            // here by hand.
            this.RaisePropertyChanged(() => IsProjectOpened);
            _creatorField = _projectManager.CurrentProject.Configuration.CreatorFieldName;
            _createdField = _projectManager.CurrentProject.Configuration.CreatedFieldName;
            _editorField = _projectManager.CurrentProject.Configuration.EditorFieldName;
            _editedField = _projectManager.CurrentProject.Configuration.EditedFieldName;
            _deletorField = _projectManager.CurrentProject.Configuration.DeletorFieldName;
            _deletedField = _projectManager.CurrentProject.Configuration.DeletedFieldName;
        }

        private void _projectManager_ProjectClosing(object sender, EventArgs e) {
            // Drops the results of the closing project and hides the result text before the next
            // project is loaded.
            FoundFeatures.Clear();
            this.RaisePropertyChanged(() => IsProjectOpened);
            IsSearchResultTextVisible = false;
        }

        public override bool CanBeActivated() {
            return _projectManager.IsProjectOpened;
        }

        protected override void OnShown() {
            // Each time the panel is shown the criteria are reset: both dates to today, all three
            // flags off, and the changeset to the current project if one is open. A search with no
            // other changes therefore finds features with a change date of today made under that
            // changeset.
            DateFrom = DateTime.Today;
            DateTo = DateTime.Today;
            Created = Edited = Deleted = false;
            if (_projectManager.IsProjectOpened) {
                ChangesetId = _projectManager.CurrentProjectId;
            }
            base.OnShown();
        }

        public override Size GetDefaultFloatingSize() {
            return new Size(350, 400);
        }

        /// <summary>
        /// Examines only layers that report CanBeEditable and casts their TedLayer to
        /// TedFeatureLayer. Layers without matches are left out of the dictionary, so they do not
        /// appear in the tree. The count is the total over all per-layer lists, and the collection
        /// is cleared and refilled in place rather than replaced.
        /// </summary>
        private void FindFeatures() {
            IDictionary<TocLayerViewModel, IList<TedFeature>> layersAndFeatures = new Dictionary<TocLayerViewModel, IList<TedFeature>>();

            foreach (TocLayerViewModel tocLayer in _projectManager.CurrentProject.TocLayers) {
                if (tocLayer.CanBeEditable) {
                    TedFeatureLayer featureLayer = (TedFeatureLayer)tocLayer.TedLayer;
                    IList<TedFeature> features = FilterLayer(featureLayer);
                    if (features.Any()) {
                        layersAndFeatures.Add(tocLayer, features);
                    }
                }
            }

            FoundFeaturesCount = layersAndFeatures.SelectMany(x => x.Value).Count();
            IsSearchResultTextVisible = true;
            FoundFeatures.Clear();
            FoundFeatures.AddRange(GetTocSubtree(layersAndFeatures, _projectManager.CurrentProject.TocTree));
        }

        /// <summary>
        /// Each checked flag contributes its own set: features whose creator, editor or deletor
        /// attribute is non-null and whose matching date field passes the date check, narrowed to
        /// that changeset when one is given. The sets are combined with Union, which drops
        /// duplicates, so a feature that was both created and edited counts once. For example, with
        /// Created and Edited checked and changeset 7, a feature with creator 7 and editor 9
        /// matches through the created set only.
        /// </summary>
        private IList<TedFeature> FilterLayer(TedFeatureLayer layer) {
            // The layer's features are copied into a list once, and every query below reads that
            // list.
            List<TedFeature> foundFeatures = layer.Features.ToList();
            IEnumerable<TedFeature> filteredFeatures = new List<TedFeature>();

            if (Created) {
                IEnumerable<TedFeature> createdFeatures = foundFeatures.Where(g => g.Attributes[_creatorField] != null && DoesFeatureSatisfyDateInterval(g, _createdField));
                if (ChangesetId.HasValue) {
                    createdFeatures = createdFeatures.Where(g => (int?)g.Attributes[_creatorField] == ChangesetId.Value);
                }
                filteredFeatures = filteredFeatures.Union(createdFeatures);
            }

            if (Edited) {
                IEnumerable<TedFeature> modifiedFeatures = foundFeatures.Where(g => g.Attributes[_editorField] != null && DoesFeatureSatisfyDateInterval(g, _editedField));
                if (ChangesetId.HasValue) {
                    modifiedFeatures = modifiedFeatures.Where(g => (int?)g.Attributes[_editorField] == ChangesetId.Value);
                }
                filteredFeatures = filteredFeatures.Union(modifiedFeatures);
            }

            if (Deleted) {
                IEnumerable<TedFeature> deletedFeatures = foundFeatures.Where(g => g.Attributes[_deletorField] != null && DoesFeatureSatisfyDateInterval(g, _deletedField));
                if (ChangesetId.HasValue) {
                    deletedFeatures = deletedFeatures.Where(g => (int?)g.Attributes[_deletorField] == ChangesetId.Value);
                }
                filteredFeatures = filteredFeatures.Union(deletedFeatures);
            }

            // With no flag checked, any of the three date fields may satisfy the range, and the
            // changeset may match any of the three id attributes. This result replaces the
            // still-empty union.
            if (!Created && !Edited && !Deleted) {
                IEnumerable<TedFeature> changesFromSelectedDates = foundFeatures.Where(feature => DoesFeatureSatisfyDateInterval(feature, _createdField, _editedField, _deletedField));
                if (ChangesetId.HasValue) {
                    changesFromSelectedDates = changesFromSelectedDates.Where(g => (int?)g.Attributes[_creatorField] == ChangesetId.Value
                                                                  || (int?)g.Attributes[_editorField] == ChangesetId.Value
                                                                  || (int?)g.Attributes[_deletorField] == ChangesetId.Value);
                }
                filteredFeatures = changesFromSelectedDates;
            }

            // The queries are deferred until this point, so they read ChangesetId and the dates as
            // they stand now.
            return filteredFeatures.ToList();
        }

        /// <summary>
        /// When neither bound is set, every feature passes, even one with no date values.
        /// </summary>
        private bool DoesFeatureSatisfyDateInterval(TedFeature feature, params string[] dateFieldNames) {
            if (!DateFrom.HasValue && !DateTo.HasValue) {
                return true;
            }
            // Null date attributes are skipped; a feature with no date in any of the given fields
            // is rejected just below.
            IList<DateTime> dates = dateFieldNames.Select(x => (DateTime?)feature.Attributes[x]).Where(x => x.HasValue).Select(x => x.Value).ToList();
            if (!dates.Any()) { // Feature se nemuze filtrovat podle zadaneho data, protoze Datum Vytvoreni/modifikace/zruseni se u nej nenachazi
                return false; // nacetl se sice do FoundFeatures, zde se ale vyfiltruje nyni
            }
            // A feature is rejected when all of its dates fall before the start of DateFrom's day,
            // or all fall after the midnight that ends DateTo's day. With several fields, one date
            // can satisfy the lower bound and another the upper bound. Example: with both bounds
            // on the 10th, a feature created on the 5th and edited on the 10th at 14:00 passes,
            // while a single created date of the 9th at 23:00 fails.
            if (DateFrom.HasValue && dates.All(date => date < DateFrom.Value.Date)) {
                return false;
            }
            if (DateTo.HasValue && dates.All(date => date > DateTo.Value.Date.AddDays(1))) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the TOC tree recursively and keeps its order. A layer becomes a SearchLayer only
        /// if it has matches. A group is included only if one of its Layers is a key, and the group
        /// itself is passed as the child sequence for the recursion. Items that are neither a layer
        /// nor a group are skipped.
        /// </summary>
        private IEnumerable<SearchItem> GetTocSubtree(IDictionary<TocLayerViewModel, IList<TedFeature>> layersAndFeatures, IEnumerable<TocItemViewModel> rootItems) {
            List<SearchItem> searchItems = new List<SearchItem>();
            foreach (TocItemViewModel tocItem in rootItems) {
                TocLayerViewModel tocLayer = tocItem as TocLayerViewModel;
                TocGroupViewModel tocGroup = tocItem as TocGroupViewModel;
                if (tocLayer != null && layersAndFeatures.ContainsKey(tocLayer)) {
                    SearchLayer layer = new SearchLayer(tocLayer, layersAndFeatures[tocLayer]);
                    searchItems.Add(layer);
                }
                else if(tocGroup != null) {                    
                    if (tocGroup.Layers.Any(layersAndFeatures.Keys.Contains)) {
                        SearchLayerGroup layerGroup = new SearchLayerGroup(tocGroup);
                        foreach (SearchItem item in GetTocSubtree(layersAndFeatures, tocGroup)) {
                            layerGroup.Items.Add(item);
                        }
                        searchItems.Add(layerGroup);
                    }
                }
            }

            return searchItems;
        }

        private static void ShowTocAndSelectTocItem(TocItemViewModel tocItem) {
            // The TOC panel is requested first and the item selection is sent after it.
            Messenger.Default.Send(new ShowPanelMessage(typeof(TocViewModel)));
            Messenger.Default.Send(new SelectTocItemMessage(tocItem));
        }

        /// <summary>
        /// With no feature given, as from ShowAttributeTableCommand, the table is loaded for the
        /// layer without a target feature.
        /// </summary>
        private void ShowAttributeTable(TocLayerViewModel tocLayer, TedFeature feature = null) {
            Messenger.Default.Send(new ShowPanelMessage(typeof(AttributeTableViewModel)));
            Messenger.Default.Send(new LoadAttributeTableMessage(tocLayer, feature));
        }

        private void SelectFeature(SearchFeatureInfo featureInfo) {
            // Clears the selection on every feature layer in the project first, so that only this
            // one feature ends up selected. It is then picked by the value of the layer's object
            // id field.
            foreach (TedFeatureLayer layer in _projectManager.CurrentProject.Layers.OfType<TedFeatureLayer>()) {
                layer.ClearSelection();
            }
            TedFeatureLayer featureLayer = featureInfo.FeatureLayer;
            featureLayer.SelectFeaturesByObjectId(new List<object>{featureInfo.Feature.Attributes[featureLayer.LayerInfo.ObjectIdField]});
        }

        private async System.Threading.Tasks.Task PanToAndFlashFeature(TedFeature feature) {
            // The pan, a 300 ms pause and the flash are awaited one after another, so the flash
            // starts only after the pan has completed.
            await _mapControl.PanToFeatureAsync(feature);
            await System.Threading.Tasks.Task.Delay(300); // kvuli eleganci
            await _mapControl.FlashFeatureAsync(feature);
        }

        private async System.Threading.Tasks.Task ZoomToAndFlashFeature(TedFeature feature) {
            await _mapControl.ZoomToFeatureAsync(feature);
            await System.Threading.Tasks.Task.Delay(300); // kvuli eleganci
            await _mapControl.FlashFeatureAsync(feature);
        }

        /// <summary>
        /// Flattens the result tree, groups the entries by TOC layer and clears the selection on
        /// every feature layer. Each layer is then made selectable if needed before its found
        /// features are selected by object id.
        /// </summary>
        private void SelectFoundFeatures() {
            // Ted vybereme na mape prvky, ktere jsou ve FoundFeatures:
            var featuresGroupedByLayer = FoundFeatures.SelectMany(GetFeatures).GroupBy(x => x.TocLayer); // bude to group co bude mit jako klic layer a hodnotu fci, ktere v nem lezi
            foreach (TedFeatureLayer layer in _projectManager.CurrentProject.Layers.OfType<TedFeatureLayer>()) {
                layer.ClearSelection();
            }
            foreach (var group in featuresGroupedByLayer) {
                TocLayerViewModel tocLayer = group.Key;
                if (!tocLayer.IsSelectable) {
                    tocLayer.IsSelectable = true;
                }
                
                // GroupBy produces no empty groups, so First() always finds an entry; its
                // FeatureLayer and object id field are used for the whole group.
                TedFeatureLayer featureLayer = group.First().FeatureLayer;
                IEnumerable<object> objectIds = group.Select(x => x.Feature.Attributes[featureLayer.LayerInfo.ObjectIdField]);
                featureLayer.SelectFeaturesByObjectId(objectIds);
            }
        }

        /// <summary>
        /// Recurses through nested groups down to the layer entries; any other SearchItem type
        /// raises NotSupportedException.
        /// </summary>
        private IEnumerable<SearchFeatureInfo> GetFeatures(SearchItem searchItem) {
            SearchLayerGroup layerGroup = searchItem as SearchLayerGroup;
            if (layerGroup != null) {
                return layerGroup.Items.SelectMany(GetFeatures);
            }
            SearchLayer layer = searchItem as SearchLayer;
            if (layer != null) {
                return layer.Features;
            }

            throw new NotSupportedException();
        }

        private void UndeleteAllFeaturesInLayer(SearchLayer layer) {
            // Repeats the command's check, so a call with no deleted features sends nothing.
            if (!layer.Features.Any(x => x.IsDeleted)) {
                return;
            }
            // One undelete change is made per deleted feature. The sequence stays deferred here
            // and is handed to OnCompleted together with the plural message.
            IEnumerable<EditingChange> editingChanges = layer.Features.Where(x => x.IsDeleted).Select(x => EditingChange.GetUndeleteFeatureEditingChange(x.Feature));
            OnCompleted(editingChanges, Messages.UndeleteFeatures);
        }

        private void UndeleteFeature(SearchFeatureInfo fi) {
            // Sends a single undelete change with the singular message; the command has already
            // ensured that the feature is deleted.
            OnCompleted(EditingChange.GetUndeleteFeatureEditingChange(fi.Feature), Messages.UndeleteFeature);
        }
    }
}
