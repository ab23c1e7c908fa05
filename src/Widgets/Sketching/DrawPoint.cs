/*
 * Point sketch tool: each click accepted by GetPreliminaryVertex, after the area check and Z
 * dialog, is shown as a marker graphic on the drawing layer. It is then reported through
 * ActiveSegmentChanged with a null end and through DrawCompleted, and the graphic is removed once
 * both events return.
 */
using System;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Symbols;
using System.Windows.Input;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    public class DrawPoint : DrawBase
    {
        public DrawPoint(IMapControl mapControl, ISnapManager snapManager)
            : base(mapControl, snapManager)
        {
        }

        protected override void ActivateCore(bool useSnapping)
        {
            DrawMap.Cursor = CustomCursors.Cross;
            DrawMap.MouseClick += Map_MouseClick;
        }

        protected override void DeactivateCore()
        {
            DrawMap.Cursor = Cursors.Arrow;
            DrawMap.MouseClick -= Map_MouseClick;
        }

        protected override void ValidateDrawSymbol(Symbol symbol)
        {
            base.ValidateDrawSymbol(symbol);
            // Accepts only a MarkerSymbol, after the base null check.
            if (!(symbol is MarkerSymbol))
            {
                throw new ArgumentOutOfRangeException("symbol", "You must pass LineSymbol to DrawLine!");
            }
        }

        private async void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
        {
            try
            {
                // A cancelled dialog or a point outside the area is caught below and nothing is
                // drawn or raised.
                var vertex = await GetPreliminaryVertex(e.MapPoint, true);
                Graphic pointGraphic = new ESRI.ArcGIS.Client.Graphic
                                           {
                                               Geometry = vertex,
                                               Symbol = DrawSymbol
                                           };
                DrawingLayer.Graphics.Add(pointGraphic);
                OnActiveSegmentChanged(vertex, null);
                OnDrawCompleted(vertex);
                // Removed right after the synchronous handlers run, so the graphic is visible only
                // while they execute.
                DrawingLayer.Graphics.Remove(pointGraphic);
            }
            catch (TaskCanceledException) { }
            catch (DrawingOutOfBoundsException) { }
        }
    }
}
