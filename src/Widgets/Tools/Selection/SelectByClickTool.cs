/*
 * Lets the user select features by clicking the map, using the snap manager to find the feature
 * under the cursor. Activation turns on snapping to selectable layers, sets the selection cursor
 * and subscribes to map clicks; deactivation undoes these in reverse order. A plain click replaces
 * the selection with the clicked feature, or clears it if that feature was already selected. A
 * Shift click flips only the clicked feature.
 */
using ESRI.ArcGIS.Client;
using System.Windows;
using System.Windows.Input;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection
{
    /// <summary>
    /// Class <see cref="SelectByClickTool"/> implements on click tool for selecting single feature on a map
    /// </summary>
    public class SelectByClickTool : RibbonToolBase
    {
        private readonly ISnapManager _snapManager;
        private readonly IMapControl _mapControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectByClickTool"/> class.
        /// </summary>
        /// <param name="projectManager">project manager</param>
        /// <param name="snapManager">snap manager</param>
        /// <param name="mapControl">map control</param>
        public SelectByClickTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl)
            : base(projectManager, Messages.SelectByClick, RibbonPosition.Selection, order: 1, icon: ApplicationIcons.SelectionToolIcon)
        {
            _snapManager = snapManager;
            _mapControl = mapControl;
        }

        /// <summary>
        /// Called when tool is activating
        /// </summary>
        protected override void ActivateCore()
        {
            _snapManager.EnableSnapping(SnapMode.FeaturesInclTexts, SnapLayersMode.SelectablesOnly, false);
            _mapControl.Map.Cursor = CustomCursors.Selection;
            _mapControl.Map.MouseClick += Map_MouseClick;
        }

        /// <summary>
        /// Called when tool is deactivating
        /// </summary>
        protected override void DeactivateCore()
        {
            // Unsubscribing first stops clicks from reaching the handler while the cursor and
            // snapping are reset.
            _mapControl.Map.MouseClick -= Map_MouseClick;
            _mapControl.Map.Cursor = Cursors.Arrow;
            _snapManager.DisableSnapping();
        }

        private void Map_MouseClick(object sender, Map.MouseEventArgs e)
        {
            // No snap pair means no feature is under the cursor, so the selection is left as it
            // is.
            if (_snapManager.SelectedSnapPair == null)
            {
                return;
            }

            TedFeature feature = _snapManager.SelectedSnapPair.Feature;

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // invert this feature selection
                ToggleSelection(feature);
            }
            else
            {
                // Read before clearing, because clearing resets IsSelected. E.g. clicking an
                // already selected feature gives false, so everything is cleared and nothing is
                // reselected.
                var featureSelected = !feature.IsSelected;

                // clear all
                foreach (var fl in CurrentProject.SelectableLayers)
                {
                    fl.ClearSelection();
                }

                if (featureSelected)
                {
                    // select only this
                    feature.Layer.SelectFeaturesByObjectId(new object[] { feature.ObjectId });
                }
            }
        }

        /// <summary>
        /// Works through the feature's own layer by object id, so only this one feature changes.
        /// </summary>
        private static void ToggleSelection(TedFeature feature)
        {
            var layer = feature.Layer;
            if (feature.IsSelected)
            {
                layer.UnselectFeaturesByObjectId(new object[] { feature.ObjectId });
            }
            else
            {
                layer.SelectFeaturesByObjectId(new object[] { feature.ObjectId });
            }
        }
    }
}
