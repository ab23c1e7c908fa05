/*
 * Info tool panel: while active it turns each map click into a small map-space box, asks the
 * geometry service which features in each visible feature layer intersect it, and shows the hits
 * as a tree that follows the project's TOC order and grouping. ActivateCore sets the cursor and
 * subscribes the click handler; DeactivateCore unsubscribes it and resets the results, count and
 * hint. Commands on the tree nodes send messenger requests to the TOC and attribute table panels,
 * select or undelete features, or pan or zoom the map and flash a feature.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Ribbon.Customization;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Widgets.AttributeTable;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.TOC;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using MouseEventArgs = ESRI.ArcGIS.Client.Map.MouseEventArgs;

namespace Welnevel.Ted.Editor.Widgets.Info
{
    internal class InfoViewModel : RibbonEditorToolPanelViewModel
    {
        private readonly IMapControl _mapControl;
        private readonly IProjectManager _projectManager;
        private readonly IGeometryService _geometryService;

        /// <summary>
        /// Replaced only in the constructor; each click clears and refills the same instance, so
        /// bindings keep one collection.
        /// </summary>
        private ObservableCollection<InfoItem> _featureInfos;
        /// <summary>
        /// Total number of features hit across all layers, not the number of layers.
        /// </summary>
        private int _featuresCount;
        /// <summary>
        /// True before the first click result and again after deactivation; the click handler sets
        /// it to false.
        /// </summary>
        private bool _isHintVisible;

        public ObservableCollection<InfoItem> FeatureInfos
        {
            get => _featureInfos;
            private set
            {
                _featureInfos = value;
                RaisePropertyChanged(() => FeatureInfos);
            }
        }

        public int FeaturesCount
        {
            get => _featuresCount;
            private set
            {
                _featuresCount = value;
                RaisePropertyChanged(() => FeaturesCount);
            }
        }

        public bool IsHintVisible
        {
            get => _isHintVisible;
            private set
            {
                _isHintVisible = value;
                RaisePropertyChanged(() => IsHintVisible);
            }
        }

        public InfoViewModel(IMapControl mapControl, IProjectManager projectManager, IGeometryService geometryService)
            : base(Messages.Info, ApplicationIcons.InfoToolIcon, RibbonPosition.Search, 10, string.Empty, PanelPosition.Float)
        {
            _mapControl = mapControl;
            _projectManager = projectManager;
            _geometryService = geometryService;

            FeatureInfos = new ObservableCollection<InfoItem>();

            IsHintVisible = true;
        }

        #region Commands

        private DelegateCommand<TocItemViewModel> _findInTocCommand;
        /// <summary>
        /// Commands are created on first access and cached, so the view always binds the same
        /// instance.
        /// </summary>
        public DelegateCommand<TocItemViewModel> FindInTocCommand => _findInTocCommand ?? (_findInTocCommand =
                                                                         new DelegateCommand<TocItemViewModel>(
                                                                             ShowTocAndSelectTocItem,
                                                                             tocItem => tocItem != null));

        private DelegateCommand<TocLayerViewModel> _showAttributeTableCommand;
        public DelegateCommand<TocLayerViewModel> ShowAttributeTableCommand => _showAttributeTableCommand ??
                                                                  (_showAttributeTableCommand = new DelegateCommand<TocLayerViewModel>(
                                                                      tocLayer => ShowAttributeTable(tocLayer),
                                                                      tocLayer => tocLayer != null));

        private DelegateCommand<FeatureInfo> _showAttributeTableAndFindFeatureCommand;
        /// <summary>
        /// A deleted feature can be opened in the attribute table only while its layer is showing
        /// deleted features.
        /// </summary>
        public DelegateCommand<FeatureInfo> ShowAttributeTableAndFindFeatureCommand => _showAttributeTableAndFindFeatureCommand ??
                                                                    (_showAttributeTableAndFindFeatureCommand = new DelegateCommand<FeatureInfo>(
                                                                        featureInfo => ShowAttributeTable(featureInfo.TocLayer, featureInfo.Feature),
                                                                        featureInfo => featureInfo != null && (!featureInfo.IsDeleted || featureInfo.Feature.Layer.ShowingDeletedFeatures)));

        private DelegateCommand<FeatureInfo> _selectFeatureCommand;
        /// <summary>
        /// Selection is offered only for live features in layers marked selectable.
        /// </summary>
        public DelegateCommand<FeatureInfo> SelectFeatureCommand => _selectFeatureCommand ??
                (_selectFeatureCommand = new DelegateCommand<FeatureInfo>(
                    SelectFeature,
                    featureInfo => featureInfo != null && featureInfo.TocLayer.IsSelectable && !featureInfo.IsDeleted));

        private DelegateCommand<FeatureInfo> _undeleteFeatureCommand;
        public DelegateCommand<FeatureInfo> UndeleteFeatureCommand => _undeleteFeatureCommand ??
                                                                            (_undeleteFeatureCommand =
                                                                                new DelegateCommand<FeatureInfo>(
                                                                                    UndeleteFeature,
                                                                                    fi => fi != null && fi.IsDeleted));

        private DelegateCommand<InfoLayer> _undeleteFeaturesCommand;
        /// <summary>
        /// Enabled only when at least one feature in the layer is deleted; the method repeats this
        /// check itself.
        /// </summary>
        public DelegateCommand<InfoLayer> UndeleteFeaturesCommand => _undeleteFeaturesCommand ??
                                                                                (_undeleteFeaturesCommand =
                                                                                    new DelegateCommand<InfoLayer>(
                                                                                        UndeleteAllFeaturesInLayer,
                                                                                        layer => layer != null && layer.Features.Any(x => x.IsDeleted)));

        private AsyncCommand<TedFeature> _panToAndFlashFeatureCommand;
        public AsyncCommand<TedFeature> PanToAndFlashFeatureCommand => _panToAndFlashFeatureCommand ??
                                                      (_panToAndFlashFeatureCommand = new AsyncCommand<TedFeature>(
                                                          PanToAndFlashFeature,
                                                          feature => feature != null));

        private AsyncCommand<TedFeature> _zoomToAndFlashFeatureCommand;
        public AsyncCommand<TedFeature> ZoomToAndFlashFeatureCommand => _zoomToAndFlashFeatureCommand ??
                                                      (_zoomToAndFlashFeatureCommand = new AsyncCommand<TedFeature>(
                                                          ZoomToAndFlashFeature,
                                                          feature => feature != null));

        #endregion

        protected override void ActivateCore()
        {
            _mapControl.Map.Cursor = CustomCursors.SelectionInfo;
            // The handler is attached here and removed in DeactivateCore; the two calls must stay
            // paired.
            _mapControl.Map.MouseClick += Map_MouseClick;
        }

        protected override void DeactivateCore()
        {
            // Results are dropped so the next activation starts empty and shows the hint.
            FeatureInfos.Clear();
            FeaturesCount = 0;
            IsHintVisible = true;
            _mapControl.Map.MouseClick -= Map_MouseClick;
            _mapControl.Map.Cursor = Cursors.Arrow;
        }

        public override bool CanBeActivated()
        {
            return _projectManager.IsProjectOpened;
        }

        /// <summary>
        /// Async void event handler: the old tree is cleared right away, and the new one appears
        /// only after every layer query has finished.
        /// </summary>
        private async void Map_MouseClick(object sender, MouseEventArgs e)
        {
            FeatureInfos.Clear();
            // A 5-pixel tolerance makes a 10 by 10 pixel search square around the click.
            var infoEnvelope = GetInfoEnvelope(e.ScreenPoint, 5);
            var layersAndFeatures = await GetUnderlyingFeatures(infoEnvelope);

            IsHintVisible = false;
            // Counts features across all layers, for example 3 hits in one layer and 1 in another
            // give 4.
            FeaturesCount = layersAndFeatures.SelectMany(x => x.Value).Count();

            // The tree is built from the current project's TOC roots, so only branches that lead
            // to a layer with hits are added.
            FeatureInfos.AddRange(GetTocSubtree(layersAndFeatures, _projectManager.CurrentProject.TocTree));
        }

        /// <summary>
        /// Builds a square of side 2 × pixelTolerance around the screen point and converts its
        /// corners to map coordinates. Near the top or left edge the square is shifted instead of
        /// cut: a click at (3, 40) with tolerance 5 gives x 0 to 10 and y 35 to 45. The envelope
        /// takes the map's spatial reference so the query compares like coordinates.
        /// </summary>
        private Envelope GetInfoEnvelope(Point centerPoint, int pixelTolerance)
        {
            double xLeft = centerPoint.X < pixelTolerance ? 0 : centerPoint.X - pixelTolerance;
            double yTop = centerPoint.Y < pixelTolerance ? 0 : centerPoint.Y - pixelTolerance;

            double xRight = centerPoint.X < pixelTolerance ? (2 * pixelTolerance) : centerPoint.X + pixelTolerance;
            double yBottom = centerPoint.Y < pixelTolerance ? (2 * pixelTolerance) : centerPoint.Y + pixelTolerance;
            return new Envelope(_mapControl.Map.ScreenToMap(new Point(xLeft, yTop)),
                    _mapControl.Map.ScreenToMap(new Point(xRight, yBottom)))
            { SpatialReference = _mapControl.Map.SpatialReference };
        }

        private async Task<Dictionary<TocLayerViewModel, IList<TedFeature>>> GetUnderlyingFeatures(Envelope infoEnvelope)
        {
            // Only layers switched on and visible at the current scale are queried, in TocLayers
            // order.
            var activeLayers = _projectManager.CurrentProject.TocLayers.Where(x => x.IsVisible && x.IsVisibleInCurrentScale);
            var underlyingFeatures = new Dictionary<TocLayerViewModel, IList<TedFeature>>();

            foreach (var tocLayer in activeLayers)
            {
                // Layers that are not feature layers have nothing to query and are skipped.
                if (!(tocLayer.TedLayer is TedFeatureLayer featureLayer))
                    continue;

                // Layers are queried one after another, each awaited before the next starts.
                var queryResults = await _geometryService.GetIntersectingFeaturesIds(featureLayer, infoEnvelope, true);
                var featureIds = queryResults.ToList();
                // The returned ids are matched against features already held by the layer; an id
                // with no loaded feature gives no row.
                var features = featureLayer.Features.Where(x => featureIds.Contains(x.ObjectId)).ToList();
                // Layers with no hits get no entry, so the dictionary keys are exactly the layers
                // to show.
                if (features.Any())
                    underlyingFeatures.Add(tocLayer, features);
            }

            return underlyingFeatures;
        }

        /// <summary>
        /// Walks the TOC recursively, keeping TOC order. A layer is kept only if it has hits. A
        /// group is kept only if some layer in its Layers has hits; its children then come from
        /// recursing over the group itself, so nested groups and layers are filtered the same way.
        /// </summary>
        private IEnumerable<InfoItem> GetTocSubtree(IDictionary<TocLayerViewModel, IList<TedFeature>> layersAndFeatures, IEnumerable<TocItemViewModel> rootItems)
        {
            var result = new List<InfoItem>();

            foreach (var tocItem in rootItems)
            {
                if (tocItem is TocLayerViewModel tocLayer && layersAndFeatures.ContainsKey(tocLayer))
                {
                    var infoLayer = new InfoLayer(tocLayer, layersAndFeatures[tocLayer], _projectManager.CurrentProject);
                    result.Add(infoLayer);
                }
                else if (tocItem is TocGroupViewModel tocGroup)
                {
                    if (tocGroup.Layers.Any(layersAndFeatures.Keys.Contains))
                    {
                        var layerGroup = new InfoLayerGroup(tocGroup);
                        foreach (var child in GetTocSubtree(layersAndFeatures, tocGroup))
                        {
                            layerGroup.Items.Add(child);
                        }

                        result.Add(layerGroup);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks for the attribute table panel to be shown, then asks it to load the layer; a null
        /// feature loads the layer without a feature to find.
        /// </summary>
        private void ShowAttributeTable(TocLayerViewModel tocLayer, TedFeature feature = null)
        {
            Messenger.Default.Send(new ShowPanelMessage(typeof(AttributeTableViewModel)));
            Messenger.Default.Send(new LoadAttributeTableMessage(tocLayer, feature));
        }

        private void SelectFeature(FeatureInfo featureInfo)
        {
            // Every feature layer in the project has its selection cleared first, so afterwards
            // only the clicked feature is selected.
            foreach (var layer in _projectManager.CurrentProject.Layers.OfType<TedFeatureLayer>())
            {
                layer.ClearSelection();
            }

            var featureLayer = (TedFeatureLayer)featureInfo.TocLayer.TedLayer;
            // Selection is done by the value of the layer's object id attribute, passed as a
            // one-item array.
            featureLayer.SelectFeaturesByObjectId(new[] { featureInfo.Feature.Attributes[featureLayer.LayerInfo.ObjectIdField] });
        }

        private void UndeleteFeature(FeatureInfo featureInfo)
        {
            // The undelete change and its label are handed to the base class's OnCompleted.
            OnCompleted(
                EditingChange.GetUndeleteFeatureEditingChange(featureInfo.Feature), Messages.UndeleteFeature);
        }

        private void UndeleteAllFeaturesInLayer(InfoLayer infoLayer)
        {
            // With nothing deleted no change set is submitted.
            if (!infoLayer.Features.Any(x => x.IsDeleted))
                return;

            // The query is lazy; it is evaluated when OnCompleted enumerates it.
            var changes = infoLayer.Features.Where(x => x.IsDeleted)
                .Select(x => EditingChange.GetUndeleteFeatureEditingChange(x.Feature));

            OnCompleted(changes, Messages.UndeleteFeatures);
        }

        private async Task PanToAndFlashFeature(TedFeature feature)
        {
            await _mapControl.PanToFeatureAsync(feature);
            // The flash starts 300 ms after the pan has completed; the zoom command below uses the
            // same delay.
            await Task.Delay(300);
            await _mapControl.FlashFeatureAsync(feature);
        }

        private async Task ZoomToAndFlashFeature(TedFeature feature)
        {
            await _mapControl.ZoomToFeatureAsync(feature);
            await Task.Delay(300);
            await _mapControl.FlashFeatureAsync(feature);
        }

        /// <summary>
        /// Static because it only sends messages: the TOC panel is asked to show itself and then to
        /// select the given item.
        /// </summary>
        private static void ShowTocAndSelectTocItem(TocItemViewModel tocItem)
        {
            Messenger.Default.Send(new ShowPanelMessage(typeof(TocViewModel)));
            Messenger.Default.Send(new SelectTocItemMessage(tocItem));
        }
    }
}
