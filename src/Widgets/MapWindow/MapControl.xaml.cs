/*
 * Hosts the ESRI map with a drawing canvas on top of it, and passes the canvas's mouse events on
 * to the map unless the canvas has captured the mouse. The async pan, zoom and scale methods start
 * a map animation and then wait for its configured duration, so callers resume after the
 * animation. Overlays are counted as they are added and removed, and key events are routed to the
 * main window. A scale tooltip appears when the rounded scale changes. DrawingLayer is taken once,
 * from the first DataContext, which must be a MapViewModel.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Services.Impl;
using Welnevel.Ted.Editor.Helpers;

namespace Welnevel.Ted.Editor.Widgets.MapWindow
{
    public partial class MapControl : IMapControl
    {
        /// <summary>
        /// Passed to Envelope.Expand so a zoomed feature keeps a margin around it. For example, a
        /// 100 by 50 extent becomes about 110 by 55.
        /// </summary>
        private const double ZoomExpandFactor = 1.1;
        /// <summary>
        /// Stays null until the first extent change sets a baseline. After that it holds the last
        /// rounded scale, so a pan (same scale) can be told apart from a zoom.
        /// </summary>
        private int? _lastScale;
        /// <summary>
        /// Counts overlays that were added and not yet removed. HasMapOverlay is true while it is
        /// above zero.
        /// </summary>
        private int _overlayCounter;
        /// <summary>
        /// Belongs to the flash that is running now. Each FlashFeatureAsync call cancels it and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource _featureFlashCancellationTokenSource;
        private readonly FeatureHighlighter _featureHighlighter;
        
        public Map Map
        {
            get { return MainMap; }
        }
        
        public GraphicsLayer DrawingLayer { get; private set; }
        
        public Controls.Canvas.GalbevexDrawCanvas DrawSurface
        {
            get { return DrawCanvas; }
        }
        
        public bool HasMapOverlay
        {
            get { return _overlayCounter > 0; }
        }

        public MapControl()
        {
            InitializeComponent();
            
            // Keeps the map from zooming in further than 1:10.
            Map.MinimumResolution = EsriUtils.GetResolutionFromScale(10.0); // 1:10
            Map.ExtentChanged += Map_ExtentChanged;

            // The canvas lies over the map and receives the mouse first, so these handlers raise
            // the same events on the map to keep map navigation working through the canvas.
            DrawCanvas.MouseDown += DrawCanvas_MouseDown;
            DrawCanvas.MouseUp += DrawCanvas_MouseUp;
            DrawCanvas.MouseMove += DrawCanvas_MouseMove;
            DrawCanvas.MouseWheel += DrawCanvas_MouseWheel;
            DrawCanvas.MouseLeave += DrawCanvas_MouseLeave;
            DrawCanvas.MouseEnter += DrawCanvas_MouseEnter;
            
            _featureHighlighter = new FeatureHighlighter(this);
            
            // Get DrawingLayer
            DataContextChanged += MapControl_DataContextChanged;
        }

        /// <summary>
        /// Hides UIElement.KeyDown and subscribes to the main window instead, so handlers get key
        /// presses whichever element has focus. Application.Current.MainWindow must exist when a
        /// handler subscribes or unsubscribes.
        /// </summary>
        public new event KeyEventHandler KeyDown
        {
            add { Application.Current.MainWindow.KeyDown += value; }
            remove { Application.Current.MainWindow.KeyDown -= value; }
        }

        public new event KeyEventHandler KeyUp
        {
            add { Application.Current.MainWindow.KeyUp += value; }
            remove { Application.Current.MainWindow.KeyUp -= value; }
        }

        /// <summary>
        /// Puts the overlay in cell 0,0 of LayoutRoot, the same cell as the map, so it draws over
        /// the map.
        /// </summary>
        public void AddMapOverlay(ContentControl control)
        {
            Grid.SetRow(control, 0);
            Grid.SetColumn(control, 0);

            LayoutRoot.Children.Add(control);
            _overlayCounter++;
        }

        /// <summary>
        /// Controls that are not in LayoutRoot are ignored, so the counter only drops for overlays
        /// that were actually added.
        /// </summary>
        public void RemoveMapOverlay(ContentControl control)
        {
            if (!LayoutRoot.Children.Contains(control))
            {
                return;
            }

            LayoutRoot.Children.Remove(control);
            _overlayCounter--;
        }

        /// <summary>
        /// A point has a zero-size extent, so it is panned to rather than zoomed to. For other
        /// geometries the method waits ZoomDuration, so it completes after the zoom animation.
        /// </summary>
        public async Task ZoomToFeatureAsync(TedFeature feature)
        {
            // If feature is a point, simply pan to it
            if (feature.Geometry is MapPoint)
            {
                await PanToFeatureAsync(feature);
            }
            else
            {
                Map.ZoomTo(feature.Geometry.Extent.Expand(ZoomExpandFactor));
                await Task.Delay(Map.ZoomDuration);
            }
        }

        /// <summary>
        /// Pans to the extent and waits for the pan to finish. If the map extent then does not
        /// fully contain the feature's extent (their intersection is null or differs from it), it
        /// zooms out to the expanded extent. It does not wait for that zoom.
        /// </summary>
        public async Task PanToFeatureAsync(TedFeature feature)
        {
            Map.PanTo(feature.Geometry.Extent);
            await Task.Delay(Map.PanDuration);

            Envelope intersect = Map.Extent.Intersection(feature.Geometry.Extent); 
            if (intersect == null || !intersect.Equals(feature.Geometry.Extent))
            {
                Map.ZoomTo(feature.Geometry.Extent.Expand(ZoomExpandFactor));
            }
        }

        /// <summary>
        /// Cancels any earlier flash first, so only the most recent flash keeps running.
        /// </summary>
        public async Task FlashFeatureAsync(TedFeature feature)
        {
            if (_featureFlashCancellationTokenSource != null)
            {
                _featureFlashCancellationTokenSource.Cancel();
            }

            _featureFlashCancellationTokenSource = new CancellationTokenSource();

            await _featureHighlighter.FlashFeature(feature, _featureFlashCancellationTokenSource.Token);
        }

        /// <summary>
        /// Zooms through a resolution computed from the scale. Within a tolerance of 1 nothing
        /// happens; for example, Map.Scale 2000.4 with a requested 2000 returns at once.
        /// </summary>
        public async Task ZoomToScaleAsync(int scale)
        {
            const double tolerance = 1.0;

            if (Math.Abs(Map.Scale - scale) < tolerance)
            {
                return;
            }
            double res = EsriUtils.GetResolutionFromScale(scale);
            Map.ZoomToResolution(res);
            await Task.Delay(Map.ZoomDuration);                
        }

        /// <summary>
        /// Passes a default token that is never cancelled.
        /// </summary>
        public async Task ZoomToAsync(Envelope envelope, bool expand = false)
        {
            await ZoomToAsync(envelope, new CancellationToken(), expand);
        }

        /// <summary>
        /// When both width and height are below 0.01, the envelope is treated as a point and the
        /// map pans to it. Otherwise the map zooms, optionally to the envelope expanded by
        /// ZoomExpandFactor. Both cases wait through Utils.SafeDelay with the token.
        /// </summary>
        public async Task ZoomToAsync(Envelope envelope, CancellationToken cancellationToken, bool expand = false)
        {
            const double tolerance = 0.01;
            
            if (Math.Abs(envelope.XMin - envelope.XMax) < tolerance && Math.Abs(envelope.YMax - envelope.YMin) < tolerance)
            {
                // Zero extent, like point
                Map.PanTo(envelope);
                await Utils.SafeDelay(Map.PanDuration, cancellationToken);
            }
            else
            {
                Map.ZoomTo(expand ? envelope.Expand(ZoomExpandFactor) : envelope);
                await Utils.SafeDelay(Map.ZoomDuration, cancellationToken);
            }
        }
        
        
        /// <summary>
        /// Unsubscribes itself, so only the first DataContext supplies DrawingLayer. The cast
        /// throws if that DataContext is not a MapViewModel.
        /// </summary>
        private void MapControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Remove
            DataContextChanged -= MapControl_DataContextChanged;

            var drawingLayerHost = (MapViewModel)e.NewValue;
            DrawingLayer = drawingLayerHost.DrawingLayer;
        }
        
        /// <summary>
        /// Compares the rounded scale with the last one. For example, 2000.3 and then 2000.4 both
        /// round to 2000, so a pan shows no tooltip. The first change only records a baseline.
        /// </summary>
        private async void Map_ExtentChanged(object sender, ExtentEventArgs e)
        {
            int curScale = (int)Math.Round(Map.Scale);
            if (_lastScale == curScale)
            {
                return; // Don't zoom on pan
            }
            if (_lastScale == null)
            {
                _lastScale = curScale;
                return;
            }

            _lastScale = curScale;
            
            await ShowTooltipWithScale(curScale);
        }


        /// <summary>
        /// Each forwarding handler does nothing while the canvas has captured the mouse. Otherwise
        /// it copies the event arguments with the map's routed event and the canvas as source, and
        /// raises them on MainMap.
        /// </summary>
        private void DrawCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DrawCanvas.IsMouseCaptured)
            {
                return;
            }
            MouseButtonEventArgs eToSend = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice)
            {
                RoutedEvent = Map.MouseUpEvent,
                Source = sender
            };

            MainMap.RaiseEvent(eToSend);
        }

        private void DrawCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (DrawCanvas.IsMouseCaptured)
            {
                return;
            }
            MouseWheelEventArgs eToSend = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = Map.MouseWheelEvent,
                Source = sender
            };

            MainMap.RaiseEvent(eToSend);
        }

        private void DrawCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (DrawCanvas.IsMouseCaptured)
            {
                return;
            }
            MouseEventArgs eToSend = new MouseEventArgs(e.MouseDevice, e.Timestamp, e.StylusDevice)
            {
                RoutedEvent = Map.MouseMoveEvent,
                Source = sender
            };

            MainMap.RaiseEvent(eToSend);
        }

        private void DrawCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DrawCanvas.IsMouseCaptured)
            {
                return;
            }
            // A left double-click is not passed on to the map.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                return; // ignore double click
            }
            MouseButtonEventArgs eToSend = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice)
            {
                RoutedEvent = Map.MouseDownEvent,
                Source = sender
            };

            MainMap.RaiseEvent(eToSend);
        }

        private void DrawCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            if (DrawCanvas.IsMouseCaptured)
            {
                return;
            }
            MouseEventArgs eToSend = new MouseEventArgs(e.MouseDevice, e.Timestamp, e.StylusDevice)
            {
                RoutedEvent = Map.MouseEnterEvent,
                Source = sender
            };

            MainMap.RaiseEvent(eToSend);
        }

        private void DrawCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (DrawCanvas.IsMouseCaptured)
            {
                return;
            }
            MouseEventArgs eToSend = new MouseEventArgs(e.MouseDevice, e.Timestamp, e.StylusDevice)
            {
                RoutedEvent = Map.MouseLeaveEvent,
                Source = sender
            };

            MainMap.RaiseEvent(eToSend);
        }

        /// <summary>
        /// The scale combo box is fully opaque while under the mouse and drops to 0.35 when the
        /// mouse leaves.
        /// </summary>
        private void CbxScales_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ((ComboBoxEdit) sender).Opacity = 1;
        }

        private void CbxScales_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ((ComboBoxEdit)sender).Opacity = 0.35;
        }
        
        /// <summary>
        /// Shows the scale as, for example, "1:2,000" (the group separator follows the current
        /// culture) for 750 ms. An InvalidOperationException is swallowed, and the finally block
        /// always clears the map tooltip and closes it.
        /// </summary>
        private async Task ShowTooltipWithScale(int scale)
        {
            ToolTip toolTip = null;
            try
            {
                toolTip = new ToolTip
                {
                    Content = string.Format("1:{0:n0}", scale)
                };
                Map.ToolTip = toolTip;
                toolTip.IsOpen = true;
                await Task.Delay(750);
            }
            catch (InvalidOperationException)
            {
                
            }
            finally
            {
                Map.ToolTip = null;

                if (toolTip != null)
                {
                    toolTip.IsOpen = false;
                }
            }
        }
    }
}
