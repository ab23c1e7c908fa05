/*
 * Builds the map's layers from project lifecycle events. On open it zooms to the project extent,
 * adds the project's non-service layers one at a time and then the drawing layer. Map-service
 * layers are held back and inserted at their project positions once the other layers have
 * initialized, and their credentials are answered through IdentityManager's challenge. Closing or
 * a failed open cancels any load in progress and clears layers, graphics and credentials. MapScale
 * follows the map extent, and setting it from the UI zooms the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Layer = ESRI.ArcGIS.Client.Layer;

namespace Welnevel.Ted.Editor.Widgets.MapWindow
{
    public class MapViewModel : BasePanelViewModel
    {
        private LayerCollection _layers;
        private bool _isMapVisible;
        private ObservableCollection<ScaleDescriptor> _scales;
        private ScaleDescriptor _mapScale;
        private readonly IMapControl _mapControl;
        /// <summary>
        /// Stored credentials keyed by service URL, keeping the first one found for each URL.
        /// SetCredentials reads them when a service challenges.
        /// </summary>
        private readonly IDictionary<string, NetworkCredential> _serviceLayerCredentials = new Dictionary<string, NetworkCredential>();
        /// <summary>
        /// Pairs of a project layer index and its map-service layer. They wait here until the other
        /// layers have initialized.
        /// </summary>
        private readonly IList<Tuple<int, Layer>> _serviceLayers;
        private readonly IProjectManager _projectManager;
        /// <summary>
        /// Replaced on each ProjectOpening and cancelled on closing or on a failed open, which
        /// stops LoadLayers early.
        /// </summary>
        private CancellationTokenSource _projectOpeningCancellationTokenSource;
        /// <summary>
        /// True while Map_ExtentChanged is updating MapScale, so the setter does not zoom the map
        /// again in response.
        /// </summary>
        private bool _scaleLock;

        public LayerCollection Layers
        {
            get { return _layers; }
            set
            {
                _layers = value;
                RaisePropertyChanged(() => Layers);
            }
        }

        public GraphicsLayer DrawingLayer { get; private set; }

        public bool IsMapVisible
        {
            get { return _isMapVisible; }
            private set
            {
                _isMapVisible = value;
                RaisePropertyChanged(() => IsMapVisible);
            }
        }

        public ObservableCollection<ScaleDescriptor> Scales
        {
            get { return _scales; }
            set
            {
                _scales = value;
                RaisePropertyChanged(() => Scales);
            }
        }

        /// <summary>
        /// An equal value (same Scale) is ignored. A null value, or a change made under _scaleLock,
        /// only raises the notification. The zoom task is started but not awaited.
        /// </summary>
        public ScaleDescriptor MapScale
        {
            get { return _mapScale; }
            set
            {
                if (Equals(_mapScale, value))
                {
                    return;
                }

                _mapScale = value;
                RaisePropertyChanged(() => MapScale);

                if (!_scaleLock && value != null)
                {
                    _mapControl.ZoomToScaleAsync(value.Scale);
                }
            }
        }
        
        /// <summary>
        /// Creates a token source up front, so a close or failure before any ProjectOpening has
        /// something to cancel.
        /// </summary>
        public MapViewModel(IMapControl mapControl, IProjectManager projectManager) : base(Messages.Map, PanelPosition.Central)
        {
            Layers = new LayerCollection();
            DrawingLayer = new GraphicsLayer { ID = "DrawingLayer" };
            Scales = new ObservableCollection<ScaleDescriptor>(ScaleDescriptor.GetDefaultScales());

            _mapControl = mapControl;
            _mapControl.Map.ExtentChanged += Map_ExtentChanged;

            _projectManager = projectManager;
            _projectManager.ProjectOpening += _projectManager_ProjectOpening;
            _projectManager.ProjectOpened += _projectManager_ProjectOpened;
            _projectManager.ProjectClosing += _projectManager_ProjectClosing;
            _projectManager.ProjectClosed += _projectManager_ProjectClosed;
            _projectManager.ProjectOpeningFailed += _projectManager_ProjectOpeningFailed;

            _serviceLayers = new List<Tuple<int, Layer>>();
            _projectOpeningCancellationTokenSource = new CancellationTokenSource();
        }

        private void _projectManager_ProjectOpening(object sender, EventArgs e)
        {
            IsBusy = true;
            _projectOpeningCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Uses the token from the latest ProjectOpening, so closing the project stops this load.
        /// </summary>
        private async void _projectManager_ProjectOpened(object sender, ProjectOpenedEventArgs e)
        {
            IsMapVisible = true;
            await LoadLayers(e.ProjectExtent, _projectOpeningCancellationTokenSource.Token);
        }
        
        /// <summary>
        /// IsBusy stays true until ProjectClosed clears it. The LayersInitialized handler is
        /// removed so a late event cannot add service layers after the clear.
        /// </summary>
        private void _projectManager_ProjectClosing(object sender, EventArgs e)
        {
            IsBusy = true;

            _projectOpeningCancellationTokenSource.Cancel();
            Layers.LayersInitialized -= Layers_LayersInitialized;
            IsMapVisible = false;
            _serviceLayerCredentials.Clear();
            IdentityManager.Current.ChallengeMethod = null;
            Layers.Clear();
            DrawingLayer.Graphics.Clear();
        }

        private void _projectManager_ProjectClosed(object sender, EventArgs e)
        {
            IsBusy = false;
            // A null MapScale goes through the setter without zooming.
            MapScale = null;
        }

        private void _projectManager_ProjectOpeningFailed(object sender, ProjectOpeningFailureEventArgs e)
        {
            _projectOpeningCancellationTokenSource.Cancel();
            IsMapVisible = false;
            _serviceLayerCredentials.Clear();
            IdentityManager.Current.ChallengeMethod = null;
            Layers.Clear();
            DrawingLayer.Graphics.Clear();
            IsBusy = false;
        }

        /// <summary>
        /// Unsubscribes first, so service layers are added once per load.
        /// </summary>
        private void Layers_LayersInitialized(object sender, EventArgs args)
        {
            Layers.LayersInitialized -= Layers_LayersInitialized;
            IsBusy = false;
            AddServiceLayersToMap();
        }

        /// <summary>
        /// A NaN scale is skipped. Otherwise, for example, 2345.6 rounds to 2346, which is inserted
        /// at the top when it is not already listed and becomes MapScale. Then every entry that is
        /// neither a default nor the current scale is removed, so the list holds the defaults plus
        /// at most one custom scale.
        /// </summary>
        private void Map_ExtentChanged(object sender, ExtentEventArgs e)
        {
            if (double.IsNaN(_mapControl.Map.Scale))
            {
                return;
            }

            _scaleLock = true;
            var roundedScale = (int)Math.Round(_mapControl.Map.Scale);
            var scale = new ScaleDescriptor(roundedScale);
            if (!Scales.Contains(scale))
            {
                Scales.Insert(0, scale);
            }

            MapScale = scale;

            var defaultScales = ScaleDescriptor.GetDefaultScales();
            foreach (var item in Scales.Where(x => !defaultScales.Contains(x) && !Equals(x, scale)).ToList())
            {
                Scales.Remove(item);
            }

            _scaleLock = false;
        }

        private async Task LoadLayers(Envelope projectExtent, CancellationToken cancellationToken)
        {
            // Zooms to the project extent scaled by 0.999999 before any layer is added, and to the
            // exact extent at the end.
            await _mapControl.ZoomToAsync(projectExtent.Expand(0.999999));
            if (cancellationToken.IsCancellationRequested)
            {
                return; // Project closed
            }
                
            // Each service layer's index is its position in the project's layer list. Insertion
            // later uses that index.
            _serviceLayers.Clear();
            foreach (TedLayer layer in _projectManager.CurrentProject.Layers)
            {
                Layer esriLayer = layer.GetUnderlyingEsriLayer();
                if (layer is TedMapServiceLayer)
                {
                    // Must add after FeatureLayers and graphics layer
                    _serviceLayers.Add(new Tuple<int, Layer>(_projectManager.CurrentProject.Layers.IndexOf(layer), esriLayer));
                }
                else
                {
                    Layers.Add(esriLayer);

                    // Not sure why, but this delay is needed
                    try
                    {
                        // A cancelled delay returns without adding the drawing layer or any
                        // service layer.
                        await Task.Delay(50, cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                        return; // Project closed
                    }
                }
            }

            Layers.Add(DrawingLayer);
                
            // Layers will not fire the LayersInitialized event if any of them are already initialized
            // Once any of them fails and others do not, it will fire after all but the failure are initialized
            if (Layers.All(x => x.InitializationFailure != null) || Layers.All(x => x.IsInitialized))
            {
                IsBusy = false;
                AddServiceLayersToMap();
            }
            else
            {
                Layers.LayersInitialized += Layers_LayersInitialized;
            }
            await _mapControl.ZoomToAsync(projectExtent);
        }
        
        /// <summary>
        /// Collects the credentials of dynamic, tiled and feature layers by URL, keeping the first
        /// for each URL; a credential that is not a NetworkCredential makes the cast throw. The
        /// challenge handler is installed only when at least one credential was found. Layers are
        /// inserted in project order. For example, the project [S0, F1, S2] gives [F1, Drawing],
        /// then [S0, F1, Drawing], then [S0, F1, S2, Drawing].
        /// </summary>
        private void AddServiceLayersToMap()
        {
            foreach (Layer layer in _serviceLayers.Select(x => x.Item2))
            {
                if (layer is ArcGISDynamicMapServiceLayer)
                {
                    var dynamicLayer = (ArcGISDynamicMapServiceLayer) layer;
                    if (dynamicLayer.Credentials != null && !_serviceLayerCredentials.ContainsKey(dynamicLayer.Url))
                    {
                        _serviceLayerCredentials.Add(dynamicLayer.Url, (NetworkCredential)dynamicLayer.Credentials);
                    }
                }
                else if (layer is ArcGISTiledMapServiceLayer)
                {
                    var tiledLayer = (ArcGISTiledMapServiceLayer) layer;
                    if (tiledLayer.Credentials != null && !_serviceLayerCredentials.ContainsKey(tiledLayer.Url))
                    {
                        _serviceLayerCredentials.Add(tiledLayer.Url, (NetworkCredential)tiledLayer.Credentials);
                    }
                }
                else if (layer is FeatureLayer)
                {
                    var featureLayer = (FeatureLayer) layer;
                    if (featureLayer.Credentials != null && !_serviceLayerCredentials.ContainsKey(featureLayer.Url))
                    {
                        _serviceLayerCredentials.Add(featureLayer.Url, (NetworkCredential)featureLayer.Credentials);
                    }
                }
            }

            if (_serviceLayerCredentials.Any())
            {
                IdentityManager.Current.ChallengeMethod = SetCredentials;
            }

            foreach (Tuple<int, Layer> layerData in _serviceLayers)
            {
                Layers.Insert(layerData.Item1, layerData.Item2);
            }
        }

        /// <summary>
        /// For a URL with no stored credential it returns without calling the callback. Otherwise
        /// it asks IdentityManager to generate a credential from the stored user name and password,
        /// and the result is delivered to the callback.
        /// </summary>
        private void SetCredentials(string url, Action<IdentityManager.Credential, Exception> callback, IdentityManager.GenerateTokenOptions options)
        {
            if (!_serviceLayerCredentials.ContainsKey(url))
            {
                return;
            }

            NetworkCredential credential = _serviceLayerCredentials[url];
            IdentityManager.Current.GenerateCredentialAsync(url, credential.UserName, credential.Password, callback, options);
        }
    }
}
