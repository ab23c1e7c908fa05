/*
 * Front end over four draw tools, one instance per SketchType kept for the object's lifetime.
 * Activate picks a tool, takes the default symbol from the renderer, subscribes to the tool's
 * three events and activates it; Deactivate unsubscribes and deactivates it. Tool events are
 * raised again with the Sketch as sender, and the outside-area event is raised as
 * SketchingOutsideSketchArea. Only one tool can be active, and a second Activate throws.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.FeatureService;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    public class Sketch : ISketch
    {
        private readonly IDictionary<SketchType, DrawBase> _drawTools;
        private DrawBase _activeDraw;

        private bool IsActive
        {
            get { return _activeDraw != null; }
        }

        public Sketch(IMapControl mapControl, ISnapManager snapManager)
        {
            // Created once and reused on every activation; a SketchType missing from this
            // dictionary makes Activate throw KeyNotFoundException.
            _drawTools = new Dictionary<SketchType, DrawBase>
                             {
                                 { SketchType.Point,     new DrawPoint(mapControl, snapManager) },
                                 { SketchType.Line,      new DrawLineCanvas(mapControl, snapManager) },
                                 { SketchType.Rectangle, new DrawRectangle(mapControl, snapManager) },
                                 { SketchType.Polygon,   new DrawPolygon(mapControl, snapManager) }
                             };
        }

        public void Activate(SketchType sketchType, IRenderer renderer, Polygon sketchArea, bool useSnapping = true, bool fillZ = true)
        {
            if (IsActive)
            {
                throw new InvalidOperationException("You have already activated sketch tool!");
            }

            // A renderer that is not a ClassBreaksRenderer throws InvalidCastException; a null
            // renderer yields a null symbol, which the base symbol validation rejects.
            var symbol = renderer != null ? ((ClassBreaksRenderer)renderer).DefaultSymbol : null;

            _activeDraw = _drawTools[sketchType];
            // Subscribed before the tool is activated.
            _activeDraw.ActiveSegmentChanged += _draw_ActiveSegmentChanged;
            _activeDraw.DrawCompleted += _draw_DrawCompleted;
            _activeDraw.DrawingOutsideDrawArea += _draw_DrawingOutsideDrawArea;
            _activeDraw.Activate(symbol, sketchArea, useSnapping, fillZ);

            OnActivated();
        }

        /// <summary>
        /// Must only follow a successful Activate, since _activeDraw is used without a null check.
        /// </summary>
        public void Deactivate()
        {
            _activeDraw.ActiveSegmentChanged -= _draw_ActiveSegmentChanged;
            _activeDraw.DrawCompleted -= _draw_DrawCompleted;
            _activeDraw.DrawingOutsideDrawArea -= _draw_DrawingOutsideDrawArea;
            _activeDraw.Deactivate();
            // Setting it to null makes IsActive false, so Activate can be called again.
            _activeDraw = null;

            OnDeactivated();
        }

        public event EventHandler<SketchCompletedEventArgs> DrawCompleted;
        public event EventHandler<SketchActiveSegmentChangedEventArgs> ActiveSegmentChanged;
        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler SketchingOutsideSketchArea;

        private void _draw_DrawCompleted(object sender, SketchCompletedEventArgs e)
        {
            // Passes on the same args object, so subscribers see the tool's Result unchanged.
            OnDrawCompleted(e);
        }

        private void _draw_ActiveSegmentChanged(object sender, SketchActiveSegmentChangedEventArgs e)
        {
            OnActiveSegmentChanged(e);
        }

        private void _draw_DrawingOutsideDrawArea(object sender, EventArgs e)
        {
            if (SketchingOutsideSketchArea != null)
            {
                SketchingOutsideSketchArea(this, new EventArgs());
            }
        }

        private void OnDrawCompleted(SketchCompletedEventArgs e)
        {
            var handler = DrawCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnActiveSegmentChanged(SketchActiveSegmentChangedEventArgs e)
        {
            var handler = ActiveSegmentChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnActivated()
        {
            var handler = Activated;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void OnDeactivated()
        {
            var handler = Deactivated;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }

    public class SketchCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Never null, because the constructor rejects null.
        /// </summary>
        public readonly Geometry Result;

        public SketchCompletedEventArgs(Geometry geometry)
        {
            if (geometry == null) { throw new ArgumentNullException("geometry"); }

            Result = geometry;
        }
    }

    public class SketchActiveSegmentChangedEventArgs : EventArgs
    {
        public readonly MapPoint Start;
        /// <summary>
        /// May be null, as DrawPoint passes no end point.
        /// </summary>
        public readonly MapPoint End;

        public SketchActiveSegmentChangedEventArgs(MapPoint start, MapPoint end)
        {
            Start = start;
            End = end;
        }
    }
}
