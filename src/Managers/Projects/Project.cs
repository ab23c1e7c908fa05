/*
 * Builds the editor's in-memory model of one opened project from server DTOs: the constructor
 * walks the TOC tree recursively, creates one map layer and one view model per TOC layer entry,
 * and sorts them into flat sets. Those sets are then kept in step through each layer view model's
 * PropertyChanged event, so toggling a layer's snapping, selection or edit flags in the UI moves
 * it in or out of the matching sets. The same event makes one layer the target, and the
 * target-changed event announces it. ProjectConfiguration reads the required attribute field names
 * from a key/value map and throws on the first required key that is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Geometry;
using DevExpress.Xpf.Editors.Helpers;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    /// <summary>
    /// Owns every layer and view model it creates; Dispose detaches its handlers and disposes them.
    /// </summary>
    public class Project : IDisposable
    {
        public readonly int                              Id;
        public          Envelope                         Extent;
        /// <summary>
        /// TOC view models come in pairs of sets, one holding view models and one holding their
        /// TedFeatureLayer. AdjustLayerCollections updates both sets together so they stay in step.
        /// </summary>
        public readonly Polygon                          EditArea;
        public readonly TocGroupViewModel                TocTree;
        public readonly ISet<TocLayerViewModel>          TocLayers;
        public readonly ISet<TocGroupViewModel>          TocGroups;
        public readonly ISet<TocLayerViewModel>          EditableTocLayers;
        public readonly ISet<TocLayerViewModel>          SnappableTocLayers;
        public readonly ISet<TocLayerViewModel>          SelectableTocLayers;
        public readonly IList<TedLayer>                   Layers;
        public readonly ISet<TedFeatureLayer>             EditableLayers;
        public readonly ISet<TedFeatureLayer>             SnappableLayers;
        public readonly ISet<TedFeatureLayer>             SelectableLayers;
        public readonly IList<ValidationResultDTO>       ValidationErrors;
        /// <summary>
        /// The same dictionary instance is passed to every feature and text layer created in
        /// CreateTedLayer. A null argument becomes an empty dictionary, so layers never receive
        /// null.
        /// </summary>
        private readonly IDictionary<string, CustomSymbol> _customSymbology;
        public readonly ProjectConfiguration             Configuration;
        /// <summary>
        /// Re-entrancy guard for ToggleTargetLayer. Clearing the old target's IsTarget raises
        /// PropertyChanged again, and this flag turns that nested call into a no-op.
        /// </summary>
        private          bool                            _isDuringSettingTargetLayerCallStack;
        public           TocLayerViewModel               TargetTocLayer { get; private set; }
        private          TedFeatureLayer                 _targetLayer;
        public TedFeatureLayer TargetLayer
        {
            get { return _targetLayer; }
            // Raises TargetLayerChanged on every assignment, including assigning null and
            // assigning the same layer again.
            private set
            {
                _targetLayer = value;
                if (TargetLayerChanged != null)
                    TargetLayerChanged(this, new EventArgs());
            }
        }
        private bool _disposed;
        public event EventHandler TargetLayerChanged;
        
        /// <summary>
        /// The order matters: every collection and Configuration must exist before Init runs. Init
        /// fills the collections, and CreateTedLayer passes Configuration to map service layers.
        /// validationErrors and projectLayers must not be null, because ToList throws on null.
        /// </summary>
        public Project(int id, Envelope extent, Polygon editArea, ProjectTocGroupDTO toc,
                       IEnumerable<ProjectLayerDTO> projectLayers,
                       IDictionary<string, CustomSymbol> customSymbology,
                       IDictionary<string, string> configuration,
                       IEnumerable<ValidationResultDTO> validationErrors,
                       IMapControl mapControl)
        {
            Id = id;
            Extent = extent;
            EditArea = editArea;
            _customSymbology = customSymbology ?? new Dictionary<string, CustomSymbol>();
            
            // The root view model comes from the root DTO with no parent. It is not added to
            // TocGroups, so TocGroups holds only nested groups.
            TocTree = new TocGroupViewModel(toc, null);
            TocGroups = new HashSet<TocGroupViewModel>();
            TocLayers = new HashSet<TocLayerViewModel>();
            SnappableTocLayers = new HashSet<TocLayerViewModel>();
            SelectableTocLayers = new HashSet<TocLayerViewModel>();
            EditableTocLayers = new HashSet<TocLayerViewModel>();
            Layers = new List<TedLayer>();
            SnappableLayers = new HashSet<TedFeatureLayer>();
            SelectableLayers = new HashSet<TedFeatureLayer>();
            EditableLayers = new HashSet<TedFeatureLayer>();
            Configuration = new ProjectConfiguration(configuration);
            ValidationErrors = validationErrors.ToList();
            
            Init(toc.Items, null, projectLayers.ToList(), mapControl);
        }

        /// <summary>
        /// Applies saved per-user UI state. Every change goes through view model properties, so the
        /// PropertyChanged handler updates the layer sets as a side effect. Snappable, selectable
        /// and expanded lists only switch items on. The editable list also switches off every layer
        /// not listed.
        /// </summary>
        public void ApplyUserProjectSettings(ProjectSettings projectSettings)
        {
            if (projectSettings == null)
                return;

            // The saved target is applied only if that layer can be edited. Setting IsTarget
            // triggers ToggleTargetLayer, which clears any previous target.
            if (projectSettings.TargetLayerId != null)
            {
                var layer = TocLayers.FirstOrDefault(x => x.Id == projectSettings.TargetLayerId);
                if (layer != null && layer.CanBeEditable)
                    layer.IsTarget = true;
            }

            if (projectSettings.VisibleLayerIds != null)
            {
                // Visibility is reset for all layers: an empty saved list hides every layer, while
                // a null list leaves visibility unchanged.
                foreach (var item in TocLayers)
                    item.IsVisible = projectSettings.VisibleLayerIds.Contains(item.Id);
            }

            if (projectSettings.LayerOpacities != null && projectSettings.LayerOpacities.Any())
            {
                foreach (var item in TocLayers.Where(x => projectSettings.LayerOpacities.Keys.Contains(x.Id)))
                    item.Opacity = projectSettings.LayerOpacities[item.Id];
            }

            if (projectSettings.SnappableLayerIds != null && projectSettings.SnappableLayerIds.Any())
                TocLayers.Where(x => projectSettings.SnappableLayerIds.Contains(x.Id)).ForEach(y => y.IsSnappable = true);
            if (projectSettings.SelectableLayerIds != null && projectSettings.SelectableLayerIds.Any())
                TocLayers.Where(x => projectSettings.SelectableLayerIds.Contains(x.Id)).ForEach(y => y.IsSelectable = true);
            if (projectSettings.EditableLayerIds != null && projectSettings.EditableLayerIds.Any())
                TocLayers.ForEach(x => x.IsEditable = projectSettings.EditableLayerIds.Contains(x.Id));

            if (projectSettings.ExpandedGroupIds != null && projectSettings.ExpandedGroupIds.Any())
                TocGroups.Where(x => projectSettings.ExpandedGroupIds.Contains(x.Id)).ForEach(y => y.IsExpanded = true);
        }

        #region TocItemViewModels from ProjectOverviewDTO

        /// <summary>
        /// Walks the TOC DTO depth-first and returns the view models created at this level so the
        /// caller can attach them to its group. Children are attached to their parent group here.
        /// Items at the top level (parentGroup null) go straight into TocTree.
        /// </summary>
        IEnumerable<TocItemViewModel> Init(IEnumerable<ProjectTocItemDTO> items, TocGroupViewModel parentGroup,
                                           IList<ProjectLayerDTO> layers, IMapControl mapControl)
        {
            List<TocItemViewModel> result = new List<TocItemViewModel>();
            foreach (var item in items)
            {
                TocItemViewModel itemVm;

                if (item is ProjectTocGroupDTO)
                {
                    var toc = (ProjectTocGroupDTO) item;
                    //toc group
                    var tocGroup = new TocGroupViewModel(toc, parentGroup);
                    // The recursion passes the new group as parent, so nested items are added to
                    // this group and not to TocTree.
                    var childs = Init(toc.Items, tocGroup, layers, mapControl);
                    foreach (var child in childs)
                        tocGroup.Add(child);
                    TocGroups.Add(tocGroup);
                    itemVm = tocGroup;
                }
                else if (item is ProjectTocLayerDTO)
                {
                    //layer
                    var tocLayer = (ProjectTocLayerDTO) item;
                    // First throws if the project has no layer DTO with this id, so every TOC
                    // layer entry needs a matching layer.
                    var projectLayer = layers.First(x => x.Id == tocLayer.LayerId);

                    //fill layers for ArcGIS
                    var tedLayer = CreateTedLayer(tocLayer, projectLayer, mapControl);

                    var layerVm = new TocLayerViewModel(tocLayer, parentGroup, tedLayer, projectLayer);
                    // Subscribing after the view model's constructor means the initial flag values
                    // raise no events. That is why the initial editable state is copied into the
                    // sets by hand just below.
                    layerVm.PropertyChanged += tocLayer_PropertyChanged;
                    if (layerVm.IsEditable)
                    {
                        EditableTocLayers.Add(layerVm);
                        // This cast throws if a layer marked editable is not a TedFeatureLayer,
                        // for example a map service layer.
                        EditableLayers.Add((TedFeatureLayer) tedLayer);
                    }
                    TocLayers.Add(layerVm);
                    // Inserting at the front reverses TOC order. For TOC layers A, B, C in
                    // depth-first order, Layers ends as [C, B, A].
                    Layers.Insert(0, tedLayer);

                    itemVm = layerVm;
                }
                else
                    throw new NotSupportedException("Neznámý typ položky v projektu!");

                if (parentGroup == null)
                    TocTree.Add(itemVm);

                result.Add(itemVm);
            }
            return result;
        }

        /// <summary>
        /// Sends each relevant flag change to its set pair or to target handling. Other property
        /// names are ignored.
        /// </summary>
        private void tocLayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var tocLayer = (TocLayerViewModel) sender;
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => tocLayer.IsSnappable))
                AdjustLayerCollections(tocLayer, SnappableLayers, SnappableTocLayers, tocLayer.IsSnappable);
            else if (e.PropertyName == PropertyHelper.GetPropertyName(() => tocLayer.IsSelectable))
                AdjustLayerCollections(tocLayer, SelectableLayers, SelectableTocLayers, tocLayer.IsSelectable);
            else if (e.PropertyName == PropertyHelper.GetPropertyName(() => tocLayer.IsEditable))
                AdjustLayerCollections(tocLayer, EditableLayers, EditableTocLayers, tocLayer.IsEditable);
            else if (e.PropertyName == PropertyHelper.GetPropertyName(() => tocLayer.IsTarget))
                ToggleTargetLayer(tocLayer);
        }

        /// <summary>
        /// Keeps at most one target. Setting a new target first clears the previous one. Clearing a
        /// layer resets the target only if that layer is the current target. For example, with A as
        /// target, setting B.IsTarget clears A.IsTarget. The nested call for A returns early
        /// because of the guard, and then B becomes TargetTocLayer.
        /// </summary>
        private void ToggleTargetLayer(TocLayerViewModel tocLayer)
        {
            if (_isDuringSettingTargetLayerCallStack)
                return;
            _isDuringSettingTargetLayerCallStack = true;

            if (tocLayer.IsTarget)
            {
                // The x != tocLayer check skips the layer being set. Otherwise it would clear its
                // own flag.
                var oldTarget = TocLayers.FirstOrDefault(x => x.IsTarget && x != tocLayer);
                if (oldTarget != null)
                    oldTarget.IsTarget = false;

                var newTarget = tocLayer.TedLayer as TedFeatureLayer;
                if (newTarget == null)
                    throw new InvalidOperationException("Target layer must be TedFeatureLayer!");
                TargetTocLayer = tocLayer;
                TargetLayer = newTarget;

                // If the layer has not loaded yet, it hooks a one-shot handler so commands that
                // depend on the target can be re-evaluated once loading finishes.
                if (!TargetLayer.IsLoaded)
                    TargetLayer.Loaded += TargetLayer_Loaded;
            }
            else if (TargetTocLayer == tocLayer)
            {
                TargetTocLayer = null;
                TargetLayer = null;
            }

            _isDuringSettingTargetLayerCallStack = false;
        }

        /// <summary>
        /// Unsubscribes itself so it runs once per hook. Then it asks WPF's CommandManager to
        /// re-query CanExecute on all commands.
        /// </summary>
        private void TargetLayer_Loaded(object sender, EventArgs e)
        {
            ((TedFeatureLayer) sender).Loaded -= TargetLayer_Loaded;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Adds the view model and its feature layer to the given set pair, or removes them from
        /// it. Because these are sets, repeated adds and removes do nothing. Layers that are not
        /// TedFeatureLayer throw instead of being added.
        /// </summary>
        private void AdjustLayerCollections(TocLayerViewModel tocLayer, ISet<TedFeatureLayer> layers,
                                            ISet<TocLayerViewModel> tocLayers, bool insert)
        {
            var tedLayer = tocLayer.TedLayer as TedFeatureLayer;
            if (tedLayer == null)
                throw new InvalidOperationException("Layer must be ArcGISLocalFeatureLayer!");

            if (insert)
            {
                tocLayers.Add(tocLayer);
                layers.Add(tedLayer);
            }
            else
            {
                tocLayers.Remove(tocLayer);
                layers.Remove(tedLayer);
            }
        }

        /// <summary>
        /// Picks the concrete layer type from the runtime type of the layer DTO. Point-text and
        /// text geometries in MPK layers become text layers, other MPK layers become feature
        /// layers, and map service DTOs become map service layers. Any other DTO type throws.
        /// </summary>
        private TedLayer CreateTedLayer(ProjectTocLayerDTO tocLayer, ProjectLayerDTO projectLayer, IMapControl mapControl)
        {
            var mpkLayer = projectLayer as ProjectLayerMpkDTO;
            var mapServiceLayer = projectLayer as ProjectLayerMapServiceDTO;

            if (mpkLayer != null)
            {
                if (mpkLayer.GeometryType == GeometryTypeEnum.PointText || mpkLayer.GeometryType == GeometryTypeEnum.Text)
                    return new TedTextLayer(tocLayer, mpkLayer, this, _customSymbology, mapControl);
                return new TedFeatureLayer(tocLayer, mpkLayer, this, _customSymbology);
            }
            if (mapServiceLayer != null)
                return new TedMapServiceLayer(tocLayer, mapServiceLayer, Configuration);
            throw new ArgumentOutOfRangeException("Je potřeba doimplementovat podporu pro nový typ mapové vrstvy!");
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// There is no finalizer, so cleanup happens only through this call. Repeated calls do
        /// nothing because of _disposed.
        /// </summary>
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
                // Handlers are detached before any flags change, so the clearing below cannot
                // trigger set updates or target toggling.
                foreach (var tocLayer in TocLayers)
                    tocLayer.PropertyChanged -= tocLayer_PropertyChanged;

                // Only the top-level items in TocTree are disposed here.
                foreach (var tocGroup in TocTree)
                    tocGroup.Dispose();
                foreach (var layer in Layers)
                    layer.Dispose();

                TocTree.Clear();
                TocLayers.Clear();
                TocGroups.Clear();
                EditableTocLayers.Clear();
                SnappableTocLayers.Clear();
                SelectableTocLayers.Clear();
                TargetTocLayer = null;
                Layers.Clear();
                EditableLayers.Clear();
                SnappableLayers.Clear();
                SelectableLayers.Clear();
                // Assigning through the property raises TargetLayerChanged one last time with a
                // null target.
                TargetLayer = null;
            }
            _disposed = true;
        }

        #endregion
    }

    /// <summary>
    /// Holds the attribute field names the editor uses for audit, lock, GUID, detailed-point and
    /// text-point data. Each key is looked up under its camelCase form produced by
    /// GetJsonCompatibleFieldName.
    /// </summary>
    public class ProjectConfiguration
    {
        public string CreatorFieldName                      { get; private set; }
        public string CreatedFieldName                      { get; private set; }
        public string EditorFieldName                       { get; private set; }
        public string EditedFieldName                       { get; private set; }
        public string DeletorFieldName                      { get; private set; }
        public string DeletedFieldName                      { get; private set; }
        public string FeatureTypeCodeFieldName              { get; private set; }
        public string LockFieldName                         { get; private set; }
        public string GuidFieldName                         { get; private set; }
        public IList<int>   DetailedPointsFeatureTypeCodes  { get; private set; }
        public string DetailedPointsNumberFieldName         { get; private set; }
        public string DetailedPointsDescriptionFieldName    { get; private set; }
        public string DetailedPointsPrecisionClassFieldName { get; private set; }
        //Textový bod
        public string TextPointTextFieldName                { get; private set; }
        public string TextPointAngleFieldName               { get; private set; }
        public string TextPointSizeFieldName                { get; private set; }
        public string TextPointJustificationFieldName       { get; private set; }

        /// <summary>
        /// The nine editor fields are checked in order, and the first missing or empty value throws
        /// with that property's name. For example, the key for CreatorFieldName is
        /// "creatorFieldName".
        /// </summary>
        public ProjectConfiguration(IDictionary<string, string> config)
        {
            string tmp;
            //Editor
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(CreatorFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(CreatorFieldName));
            CreatorFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(CreatedFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(CreatedFieldName));
            CreatedFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(EditorFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(EditorFieldName));
            EditorFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(EditedFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(EditedFieldName));
            EditedFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(DeletorFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(DeletorFieldName));
            DeletorFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(DeletedFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(DeletedFieldName));
            DeletedFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(FeatureTypeCodeFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(FeatureTypeCodeFieldName));
            FeatureTypeCodeFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(LockFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(LockFieldName));
            LockFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName(nameof(GuidFieldName)), out tmp) || string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException(nameof(GuidFieldName));
            GuidFieldName = tmp;
            //Detailed point
            DetailedPointsFeatureTypeCodes = new List<int>();
            // Parses a comma-separated list and skips entries that are empty or not integers. For
            // example, "1,x,,3" gives [1, 3]. If the key is missing, the list stays empty.
            if (config.TryGetValue(GetJsonCompatibleFieldName("DetailPoint.FeatureTypeCodes"), out tmp))
            {
                foreach (var str in tmp.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int val;
                    if (int.TryParse(str, out val))
                        DetailedPointsFeatureTypeCodes.Add(val);
                }
            }
            if (!config.TryGetValue(GetJsonCompatibleFieldName("DetailPoint.NumberFieldName"), out tmp) && DetailedPointsFeatureTypeCodes.Any() && string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException("DetailPoint.NumberFieldName");
            DetailedPointsNumberFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName("DetailPoint.DescriptionFieldName"), out tmp) && DetailedPointsFeatureTypeCodes.Any() && string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException("DetailPoint.DescriptionFieldName");
            DetailedPointsDescriptionFieldName = tmp;
            if (!config.TryGetValue(GetJsonCompatibleFieldName("DetailPoint.PrecisionClassFieldName"), out tmp) && DetailedPointsFeatureTypeCodes.Any() && string.IsNullOrEmpty(tmp))
                throw new MissingProjectConfigurationException("DetailPoint.PrecisionClassFieldName");
            DetailedPointsPrecisionClassFieldName = tmp;
            //Text point
            config.TryGetValue(GetJsonCompatibleFieldName("TextPoint.TextFieldName"), out tmp);
            TextPointTextFieldName                = tmp;
            config.TryGetValue(GetJsonCompatibleFieldName("TextPoint.AngleFieldName"), out tmp);
            TextPointAngleFieldName               = tmp;
            config.TryGetValue(GetJsonCompatibleFieldName("TextPoint.SizeFieldName"), out tmp);
            TextPointSizeFieldName                = tmp;
            config.TryGetValue(GetJsonCompatibleFieldName("TextPoint.JustificationFieldName"), out tmp);
            TextPointJustificationFieldName       = tmp;
        }

        /// <summary>
        /// Lower-cases only the first character and keeps the rest. For example,
        /// "DetailPoint.NumberFieldName" becomes "detailPoint.NumberFieldName", and "A" becomes
        /// "a". Null and empty input are returned unchanged.
        /// </summary>
        string GetJsonCompatibleFieldName(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return fieldName;
            if (fieldName.Length == 1)
                return fieldName.ToLower();
            return fieldName.Substring(0, 1).ToLower() + fieldName.Substring(1);
        }
    }
}
