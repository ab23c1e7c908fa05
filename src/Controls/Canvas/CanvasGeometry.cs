using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using MapPoint = ESRI.ArcGIS.Client.Geometry.MapPoint;

namespace Welnevel.Ted.Editor.Controls.Canvas
{
    /// <summary>
    /// A rubber-band shape held in map coordinates; GalbevexDrawCanvas puts its shape at screen
    /// positions whenever CoordinatesChanged is raised or the map's extent changes.
    /// </summary>
    public abstract class CanvasGeometry
    {
        public event EventHandler CoordinatesChanged;

        public abstract Shape ToShape();

        protected void OnCoordinatesChanged()
        {
            var handler = CoordinatesChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected static Shape Stroked(Shape shape)
        {
            shape.Stroke = Brushes.Black;
            shape.StrokeThickness = 1;
            shape.IsHitTestVisible = false;
            return shape;
        }
    }

    /// <summary>
    /// A map position that can be moved.
    /// </summary>
    public class CanvasPoint : CanvasGeometry
    {
        private MapPoint _point;

        public CanvasPoint(MapPoint point)
        {
            _point = point;
        }

        public void MoveTo(MapPoint point)
        {
            _point = point;
            OnCoordinatesChanged();
        }

        /// <summary>
        /// A copy, so that the caller cannot move the point behind the canvas's back.
        /// </summary>
        public MapPoint AsMapPoint()
        {
            return (MapPoint)_point.Clone();
        }

        /// <summary>
        /// A point is not drawn on its own.
        /// </summary>
        public override Shape ToShape()
        {
            return new Ellipse { Visibility = Visibility.Collapsed };
        }
    }

    /// <summary>
    /// A shape given by two map points; moving either point raises CoordinatesChanged of the
    /// shape itself.
    /// </summary>
    public abstract class CanvasTwoPointGeometry : CanvasGeometry
    {
        protected CanvasTwoPointGeometry(MapPoint start, MapPoint end)
        {
            Start = new CanvasPoint(start);
            End = new CanvasPoint(end);
            Start.CoordinatesChanged += (s, e) => OnCoordinatesChanged();
            End.CoordinatesChanged += (s, e) => OnCoordinatesChanged();
        }

        public CanvasPoint Start { get; private set; }

        public CanvasPoint End { get; private set; }
    }

    public class CanvasLine : CanvasTwoPointGeometry
    {
        public CanvasLine(MapPoint start, MapPoint end) : base(start, end)
        {
        }

        public override Shape ToShape()
        {
            return Stroked(new Line());
        }
    }

    public class CanvasRectangle : CanvasTwoPointGeometry
    {
        public CanvasRectangle(MapPoint start, MapPoint end) : base(start, end)
        {
        }

        /// <summary>
        /// A polygon of four corners, which the canvas sets.
        /// </summary>
        public override Shape ToShape()
        {
            return Stroked(new Polygon { Points = new PointCollection { new Point(), new Point(), new Point(), new Point() } });
        }
    }
}
