/*
 * Keeps the map's shared drawing layer showing the current snap: the snapped feature's outline,
 * optional start and end markers, and the snap vertex. EnableHighlighting subscribes to the snap
 * manager's feature and vertex change events once and draws at once. Every later event redraws
 * from the manager's SelectedSnapPair. Each drawing first removes all graphics this instance
 * added, so only one snap is shown at a time. DisableHighlighting detaches the handlers and
 * removes those graphics.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Widgets.Snapping
{
    /// <summary>
    /// Draws the snapped feature and its snap vertex on the map's drawing layer, in the user's
    /// snapping colours, while highlighting is enabled. With orientation shown, the start and the
    /// end of each path or ring are marked too.
    /// </summary>
    public class SnapHighlighter
    {
        private readonly IMapControl _mapControl;
        private readonly ISnapManager _snapManager;
        /// <summary>
        /// Only the graphics this highlighter put on the shared drawing layer, so Clear removes
        /// these and leaves the layer's other graphics alone.
        /// </summary>
        private readonly List<Graphic> _graphics = new List<Graphic>();

        private bool _isEnabled;
        private bool _showOrientation;
        private bool _editablesOnly;

        public SnapHighlighter(IMapControl mapControl, ISnapManager snapManager)
        {
            _mapControl = mapControl;
            _snapManager = snapManager;
        }

        /// <param name="showOrientation">Marks where the paths of the snapped feature start and end.</param>
        /// <param name="editablesOnly">A feature locked by another changeset, which cannot be edited,
        /// is not highlighted; only its snap vertex is.</param>
        public void EnableHighlighting(bool showOrientation, bool editablesOnly)
        {
            _showOrientation = showOrientation;
            _editablesOnly = editablesOnly;

            // The handlers are attached only once; a second call only updates the two options and
            // redraws.
            if (!_isEnabled)
            {
                _snapManager.SnapFeatureChanged += snapManager_SnapChanged;
                _snapManager.SnapVertexChanged += snapManager_SnapChanged;
                _isEnabled = true;
            }

            // Drawing at once shows the current snap in the new options without waiting for the
            // next change event.
            Draw(_snapManager.SelectedSnapPair);
        }

        public void DisableHighlighting()
        {
            if (_isEnabled)
            {
                _snapManager.SnapFeatureChanged -= snapManager_SnapChanged;
                _snapManager.SnapVertexChanged -= snapManager_SnapChanged;
                _isEnabled = false;
            }

            // Clear runs even when highlighting was not enabled; with an empty list it removes
            // nothing.
            Clear();
        }

        private void snapManager_SnapChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            // The event arguments are not used; the pair is always read again from the manager.
            Draw(_snapManager.SelectedSnapPair);
        }

        private void Draw(SnapPair snapPair)
        {
            // Every draw starts from an empty set, so the previous feature and vertex disappear.
            Clear();

            if (snapPair == null)
            {
                return;
            }

            var feature = snapPair.Feature;
            // The feature part is skipped when there is no feature (an extra snap point), when it
            // has no geometry, or when it is locked and editablesOnly is set. The snap vertex
            // below is drawn in all of these cases.
            if (feature != null && feature.Geometry != null && !(_editablesOnly && feature.IsLocked))
            {
                var textFeature = feature as TedTextFeature;
                // A text feature is outlined by its bounding rectangle, so its symbol is chosen
                // for that rectangle's geometry rather than for the feature.
                var geometry = textFeature != null ? textFeature.BoundingRectangle : feature.Geometry;
                Add(geometry, textFeature != null
                    ? MapUtils.GetSymbolForGeometry(geometry, UserPreferences.UserSymbolSettings.SnapColor)
                    : MapUtils.GetSymbolForFeature(feature, UserPreferences.UserSymbolSettings.SnapColor));

                // The test uses the drawn geometry, so for a text feature it is the bounding
                // rectangle's type that decides.
                if (_showOrientation && (geometry is Polyline || geometry is Polygon))
                {
                    // Paths with a single vertex get no markers. For a path of 4 vertices, a cross
                    // marks vertex 0 and a diamond marks vertex 3.
                    foreach (var path in geometry.GetVertices(false).Where(x => x.Count > 1))
                    {
                        Add(path[0], Marker(UserPreferences.UserSymbolSettings.SnapColor, SimpleMarkerSymbol.SimpleMarkerStyle.Cross));
                        Add(path[path.Count - 1], Marker(UserPreferences.UserSymbolSettings.SnapColor, SimpleMarkerSymbol.SimpleMarkerStyle.Diamond));
                    }
                }
            }

            if (snapPair.SnapVertex != null)
            {
                // The snap vertex is added last, so it lies above the feature and its orientation
                // markers.
                Add(snapPair.SnapVertex, Marker(UserPreferences.UserSymbolSettings.SnapVertexColor, SimpleMarkerSymbol.SimpleMarkerStyle.Circle));
            }
        }

        private static Symbol Marker(Color color, SimpleMarkerSymbol.SimpleMarkerStyle style)
        {
            // All markers share the user's snap vertex size; only the colour and style differ.
            return new SimpleMarkerSymbol
            {
                Color = new SolidColorBrush(color),
                Style = style,
                Size = UserPreferences.UserSymbolSettings.SnapVertexSize
            };
        }

        private void Add(Geometry geometry, Symbol symbol)
        {
            var graphic = new Graphic { Geometry = geometry, Symbol = symbol };
            _graphics.Add(graphic);
            // The graphic is recorded before it is added to the layer, so Clear can find it again.
            _mapControl.DrawingLayer.Graphics.Add(graphic);
        }

        private void Clear()
        {
            foreach (var graphic in _graphics)
            {
                _mapControl.DrawingLayer.Graphics.Remove(graphic);
            }

            // The list is emptied only after every recorded graphic has been taken off the layer.
            _graphics.Clear();
        }
    }
}
