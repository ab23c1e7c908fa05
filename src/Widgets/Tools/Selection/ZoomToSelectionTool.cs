using System.Linq;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection
{
    /// <summary>
    /// Class <see cref="ZoomToSelectionTool"/> implements single run tool for zoom map to selected features
    /// </summary>
    public class ZoomToSelectionTool : SingleRunRibbonToolBase
    {
        private readonly IMapControl _mapControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomToSelectionTool"/> class.
        /// </summary>
        /// <param name="projectManager">project manager</param>
        /// <param name="mapControl">map control</param>
        public ZoomToSelectionTool(IProjectManager projectManager, IMapControl mapControl)
            : base(projectManager, Messages.ZoomToSelection, RibbonPosition.Selection, 90, ApplicationIcons.ZoomToSelectionIcon)
        {
            _mapControl = mapControl;
        }

        /// <summary>
        /// Performs a specific action of this tool.
        /// </summary>
        protected override void PerformToolOperation()
        {
            // ToList gives GetExtent the geometries of all selected features across selectable
            // layers at once.
            var selectionExtent = CurrentProject.SelectableLayers.SelectMany(x => x.SelectedFeatures)
                .Select(x => x.Geometry)
                .ToList()
                .GetExtent();
            // Not awaited, so this run returns before the zoom finishes.
            _mapControl.ZoomToAsync(selectionExtent, true);
        }

        public override bool CanBeActivated()
        {
            if (!base.CanBeActivated())
            {
                return false;
            }

            // Without any selection there is no extent to zoom to, so the tool stays disabled.
            return CurrentProject.SelectableLayers.Sum(x => x.SelectionCount) > 0;
        }
    }
}
