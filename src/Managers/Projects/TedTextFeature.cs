/*
 * A feature wrapper for text graphics that keeps BoundingRectangle, a polygon in map coordinates
 * around the text's on-screen footprint. The rectangle is rebuilt when the geometry, the symbol or
 * a property of the symbol changes, and once when a not-yet-loaded layer finishes loading. Each
 * rebuild measures the text with WPF, places the box in screen space around the point projected
 * through the map control, optionally rotates it, and projects the corners back to map space. The
 * result therefore depends on the map view at the moment of calculation.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using PointCollection = ESRI.ArcGIS.Client.Geometry.PointCollection;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public class TedTextFeature : TedFeature
    {
        private readonly IMapControl _mapControl;
        private bool _disposed;

        /// <summary>
        /// The same Polygon instance is kept for the object's lifetime; recalculation only replaces
        /// its rings, so holders of the reference see updates.
        /// </summary>
        public Polygon BoundingRectangle { get; private set; }

        /// <summary>
        /// The rectangle starts with no rings and takes the spatial reference of the feature's
        /// geometry. When the layer is already loaded, nothing is computed here and the rectangle
        /// stays empty until the geometry or symbol changes.
        /// </summary>
        public TedTextFeature(Graphic feature, TedTextLayer textLayer, Project project, IMapControl mapControl)
            : base(feature, textLayer, project)
        {
            feature.PropertyChanged += feature_PropertyChanged;
            _mapControl = mapControl;
            BoundingRectangle = new Polygon { SpatialReference = feature.Geometry.SpatialReference };
            GeometryChanged += TedTextFeature_GeometryChanged;

            if (!Layer.IsLoaded)
            {
                Layer.Loaded += Layer_Loaded;
            }
        }

        /// <summary>
        /// Unsubscribes itself first, so the deferred calculation runs only once.
        /// </summary>
        private void Layer_Loaded(object sender, System.EventArgs e)
        {
            Layer.Loaded -= Layer_Loaded;
            RecalculateTextFeatureExtent();
        }

        private void TedTextFeature_GeometryChanged(object sender, System.EventArgs e)
        {
            RecalculateTextFeatureExtent();
        }

        /// <summary>
        /// Base TedFeature handles the Geometry and Selected changes from the graphic; this handler
        /// covers Symbol changes. It recalculates the rectangle and subscribes to the new symbol,
        /// so later edits such as text or font size also trigger a rebuild.
        /// </summary>
        private void feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Symbol")
            {
                RecalculateTextFeatureExtent();
                ((Graphic)sender).Symbol.PropertyChanged += Symbol_PropertyChanged;
            }
        }

        private void Symbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RecalculateTextFeatureExtent();
        }

        /// <summary>
        /// Assumes the symbol is a TextSymbol and the geometry a MapPoint; the casts throw
        /// InvalidCastException otherwise. The rings are cleared and replaced rather than the
        /// polygon being reassigned.
        /// </summary>
        private void RecalculateTextFeatureExtent()
        {
            var textSymbol = (TextSymbol)Symbol;
            BoundingRectangle.Rings.Clear();
            BoundingRectangle.Rings.Add(GetTextSymbolBoundingPolygonRing(textSymbol, (MapPoint)Geometry));
        }

        /// <summary>
        /// Builds the box in screen pixels from the projected anchor point. Example: an anchor at
        /// (100,50), an offset of (10,5) and a text size of 80x12 give minX 90, minY 45, maxX
        /// 100+(80-10)=170 and maxY 50+(12-5)=57. Screen Y grows downward, so the min-Y corners are
        /// the top ones.
        /// </summary>
        private PointCollection GetTextSymbolBoundingPolygonRing(TextSymbol textSymbol, MapPoint definitionMapPoint)
        {
            var textSize = GetTextSize(textSymbol.FontFamily, textSymbol.Text, textSymbol.FontSize, textSymbol.Foreground);

            var offsetX = textSymbol.OffsetX;
            var offsetY = textSymbol.OffsetY;

            var definitionScreenPoint = _mapControl.Map.MapToScreen(definitionMapPoint);
            var textMinX = definitionScreenPoint.X - offsetX;
            var textMinY = definitionScreenPoint.Y - offsetY;
            var textMaxX = definitionScreenPoint.X + (textSize.Width - offsetX);
            var textMaxY = definitionScreenPoint.Y + (textSize.Height - offsetY);

            var topLeftBaseCorner = new Point(textMinX, textMinY);
            var bottomLeftBaseCorner = new Point(textMinX, textMaxY);
            var bottomRightBaseCorner = new Point(textMaxX, textMaxY);
            var topRightBaseCorner = new Point(textMaxX, textMinY);

            // Rotation about the anchor point, not the box centre, is skipped when the angle is
            // within 1 degree of 0 or 360. For example, 0.5 or 359.5 leave the box upright, while
            // 45 rotates all four corners.
            if (Math.Abs(textSymbol.Angle) > 1 && Math.Abs(textSymbol.Angle - 360) > 1)
            {
                topLeftBaseCorner = GeometryUtils.RotatePoint(topLeftBaseCorner, definitionScreenPoint, textSymbol.Angle);
                bottomLeftBaseCorner = GeometryUtils.RotatePoint(bottomLeftBaseCorner, definitionScreenPoint, textSymbol.Angle);
                bottomRightBaseCorner = GeometryUtils.RotatePoint(bottomRightBaseCorner, definitionScreenPoint, textSymbol.Angle);
                topRightBaseCorner = GeometryUtils.RotatePoint(topRightBaseCorner, definitionScreenPoint, textSymbol.Angle);
            }

            // Three projected corners are checked with EsriUtils.IsClockwise, and the result
            // selects the order of the five-point ring. If clockwise, the ring runs top-left,
            // bottom-left, bottom-right, top-right; otherwise it runs top-left, top-right,
            // bottom-right, bottom-left. Either ring is closed by repeating the first point.
            var cornerPoints = new PointCollection(new[]
            {
                _mapControl.Map.ScreenToMap(topLeftBaseCorner), 
                _mapControl.Map.ScreenToMap(bottomLeftBaseCorner), 
                _mapControl.Map.ScreenToMap(topRightBaseCorner), 
            });

            if (EsriUtils.IsClockwise(cornerPoints))
            {
                return new PointCollection(new[]
                {
                    _mapControl.Map.ScreenToMap(topLeftBaseCorner), 
                    _mapControl.Map.ScreenToMap(bottomLeftBaseCorner), 
                    _mapControl.Map.ScreenToMap(bottomRightBaseCorner),
                    _mapControl.Map.ScreenToMap(topRightBaseCorner), 
                    _mapControl.Map.ScreenToMap(topLeftBaseCorner), 
                });
            }
            else
            {
                return new PointCollection(new[]
                {
                    _mapControl.Map.ScreenToMap(topLeftBaseCorner), 
                    _mapControl.Map.ScreenToMap(topRightBaseCorner), 
                    _mapControl.Map.ScreenToMap(bottomRightBaseCorner),
                    _mapControl.Map.ScreenToMap(bottomLeftBaseCorner), 
                    _mapControl.Map.ScreenToMap(topLeftBaseCorner), 
                });
            }
        }

        /// <summary>
        /// Measures with the current UI culture and a normal style, weight and stretch, whatever
        /// the symbol's own styling. The font size is passed as the FormattedText em size.
        /// </summary>
        private Size GetTextSize(FontFamily fontFamily, string text, double fontSizeInPixels, Brush brush)
        {
            var formattedText = new FormattedText(
                text,
                Thread.CurrentThread.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal),
                fontSizeInPixels,
                brush);

            // Width is used as measured, while height is scaled to 65 percent; for example, a
            // measured height of 20 becomes 13.
            return new Size(formattedText.Width, formattedText.Height * 0.65);
        }

        /// <summary>
        /// Detaches from the graphic, the current symbol and the geometry event before the base
        /// detaches its own handlers and clears the attributes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                var graphic = GetUnderlyingEsriGraphic();
                graphic.PropertyChanged -= feature_PropertyChanged;
                graphic.Symbol.PropertyChanged -= Symbol_PropertyChanged;
                GeometryChanged -= TedTextFeature_GeometryChanged;
            }

            base.Dispose(disposing);
            _disposed = true;
        }
    }
}
