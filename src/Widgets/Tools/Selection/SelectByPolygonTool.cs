using System;
using System.Linq;
using System.Windows.Input;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Sketching;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Services.API;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection
{
    /// <summary>
    /// Class <see cref="SelectByPolygonTool"/> implements tool for selecting features by drawing a polygon on a map
    /// </summary>
    public class SelectByPolygonTool : RibbonToolBase
    {
        private readonly ISketch _sketch;
        private readonly IGeometryService _geometryService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectByPolygonTool"/> class.
        /// </summary>
        /// <param name="projectManager">project manager</param>
        /// <param name="sketch">sketch tool</param>
        /// <param name="geometryService">Service for <see cref="IGeometryService"/></param>
        public SelectByPolygonTool(IProjectManager projectManager, ISketch sketch, IGeometryService geometryService)
            : base(projectManager, Messages.SelectByPolygon, RibbonPosition.Selection, 30, ApplicationIcons.SelectionByPolygonToolIcon)
        {
            _sketch = sketch;
            _geometryService = geometryService;
        }

        /// <summary>
        /// Called when tool is activating
        /// </summary>
        protected override void ActivateCore()
        {
            _sketch.DrawCompleted += _sketch_DrawCompleted;
            // Sketch events are subscribed before activation so the first completed polygon is not
            // missed.
            _sketch.Activate(SketchType.Polygon, null, null, false, false);
        }

        /// <summary>
        /// Called when tool is deactivating
        /// </summary>
        protected override void DeactivateCore()
        {
            // Deactivating the sketch before unsubscribing means a final DrawCompleted raised
            // during teardown is still handled.
            _sketch.Deactivate();
            _sketch.DrawCompleted -= _sketch_DrawCompleted;
        }

        private async void _sketch_DrawCompleted(object sender, SketchCompletedEventArgs e)
        {
            var polygon = (Polygon)e.Result;

            // Without Shift the new polygon replaces the selection; with Shift it adds to it,
            // never removes.
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
            {
                foreach (var selectableLayer in CurrentProject.SelectableLayers)
                {
                    selectableLayer.ClearSelection();
                }
            }

            try
            {
                // Hidden, empty or failed layers are skipped, so their existing selection survives
                // a non-Shift run only if it was not cleared above.
                foreach (var selectableLayer in CurrentProject.SelectableLayers.Where(layer => layer.IsVisible))
                {
                    if (!selectableLayer.IsEmpty && !selectableLayer.InitializationFailed)
                    {
                        // Each await returns to the UI thread; if the tool is deactivated
                        // meanwhile, the cancellation ends here and Deactivate is skipped.
                        var ids = await _geometryService.GetIntersectingFeaturesIds(selectableLayer, polygon, false);
                        selectableLayer.SelectFeaturesByObjectId(ids);
                    }
                }

                // The tool switches itself off after one completed selection.
                Deactivate();
            }
            catch (TaskCanceledException)
            {
                // this is fine, operation cancelled
            }
        }
    }
}
