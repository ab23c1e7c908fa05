/*
 * Selects features that intersect a rectangle drawn with the sketch tool. Activation subscribes to
 * DrawCompleted and starts a rectangle sketch. When drawing ends, the envelope is checked against
 * each visible selectable layer through the geometry service, and the object ids it returns are
 * selected. Holding Shift adds to the current selection instead of replacing it, and the tool
 * deactivates itself once every layer has been queried.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Sketching;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using Envelope = ESRI.ArcGIS.Client.Geometry.Envelope;
using System.Threading.Tasks;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Services.API;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection
{
    /// <summary>
    /// Class <see cref="SelectByRectangleTool"/> implements tool for selecting features by drawing a envelope on a map
    /// </summary>
    public class SelectByRectangleTool : RibbonToolBase
    {
        private readonly ISketch _sketch;
        private readonly IGeometryService _geometryService;

        /// <summary>
        /// Constructor for rectangle selection tool.
        /// </summary>
        /// <param name="projectManager">project manager</param>
        /// <param name="sketch">sketch tool</param>
        /// <param name="geometryService">Service for <see cref="IGeometryService"/></param>
        public SelectByRectangleTool(IProjectManager projectManager, ISketch sketch, IGeometryService geometryService)
            : base(projectManager, Messages.SelectByRectangle, RibbonPosition.Selection, 20, ApplicationIcons.SelectionByRectangleToolIcon)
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
            _sketch.Activate(SketchType.Rectangle, null, null, false, false);
        }

        /// <summary>
        /// Called when tool is deactivating
        /// </summary>
        protected override void DeactivateCore()
        {
            _sketch.Deactivate();
            _sketch.DrawCompleted -= _sketch_DrawCompleted;
        }

        private async void _sketch_DrawCompleted(object sender, SketchCompletedEventArgs e)
        {
            var envelope = (Envelope)e.Result;

            // Without Shift, all selectable layers are cleared, hidden ones too, though only
            // visible layers are queried below.
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
            {
                foreach (var selectableLayer in CurrentProject.SelectableLayers)
                {
                    selectableLayer.ClearSelection();
                }
            }

            try
            {
                // Layers are queried one after another; if a later query is cancelled, ids from
                // layers already done stay selected.
                foreach (var selectableLayer in CurrentProject.SelectableLayers.Where(layer => layer.IsVisible))
                {
                    // Empty layers and layers whose initialization failed are skipped, so no query
                    // is sent for them.
                    if (!selectableLayer.IsEmpty && !selectableLayer.InitializationFailed)
                    {
                        var ids = await _geometryService.GetIntersectingFeaturesIds(selectableLayer, envelope, false);
                        selectableLayer.SelectFeaturesByObjectId(ids);
                    }
                }

                // Reached only when no query was cancelled; on TaskCanceledException the catch
                // swallows it and the tool stays active.
                Deactivate();
            }
            catch (TaskCanceledException)
            {
                // this is fine, operation cancelled
            }
        }
    }
}
