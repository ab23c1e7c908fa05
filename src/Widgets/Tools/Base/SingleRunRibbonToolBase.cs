/*
 * Gives a SingleRunToolBase tool a ribbon command built from its caption, group, order and icon,
 * with the command bound to the tool's Activate and CanBeActivated. Unlike RibbonToolBase, nothing
 * here subscribes to activation changes or sets the command's IsActive.
 */
using DevExpress.Xpf.Ribbon.Customization;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;

namespace Welnevel.Ted.Editor.Widgets.Tools.Base
{
    public abstract class SingleRunRibbonToolBase : SingleRunToolBase, IRibbonTool
    {
        private readonly RibbonCommandViewModel _ribbonCommand;

        protected SingleRunRibbonToolBase(IProjectManager projectManager, string caption, RibbonPosition group, int order, FontIcon icon)
            : base(projectManager, caption)
        {
            _ribbonCommand = new RibbonCommandViewModel(group, order, Activate, CanBeActivated, true)
            {
                Caption = caption,
                FontIcon = icon
            };
        }

        public RibbonCommandViewModel GetRibbonCommand()
        {
            return _ribbonCommand;
        }

        public virtual bool IsAllowed()
        {
            return true;
        }
    }
}
