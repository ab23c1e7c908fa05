using System.Linq;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection
{
    /// <summary>
    /// Class <see cref="ClearSelectionTool"/> implements single run tool for deselect all features
    /// </summary>
    public class ClearSelectionTool : SingleRunRibbonToolBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClearSelectionTool"/> class.
        /// </summary>
        /// <param name="projectManager">project manager</param>
        public ClearSelectionTool(IProjectManager projectManager)
            : base(projectManager, Messages.ClearSelection, RibbonPosition.Selection, 100, ApplicationIcons.ClearSelectionIcon)
        {
        }

        /// <summary>
        /// Performs a specific action of this tool.
        /// </summary>
        protected override void PerformToolOperation()
        {
            foreach (var featureLayer in CurrentProject.Layers.OfType<TedFeatureLayer>())
            {
                featureLayer.ClearSelection();
            }
        }

        public override bool CanBeActivated()
        {
            if (!base.CanBeActivated())
            {
                return false;
            }

            // Enabled only when at least one selectable layer has a selection, but clearing walks
            // every TedFeatureLayer, selectable or not.
            return CurrentProject.SelectableLayers.Sum(x => x.SelectionCount) > 0;
        }
    }
}
