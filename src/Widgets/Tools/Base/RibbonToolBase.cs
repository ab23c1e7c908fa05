/*
 * Wraps a tool in a ribbon command. The command's click and enabled check are bound to the tool's
 * Activate and CanBeActivated. ActivationChangedEventArgs carries the new state so the command's
 * IsActive follows the tool. IsAllowed returns true unless a subclass overrides it.
 */
using System;
using DevExpress.Xpf.Ribbon.Customization;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;

namespace Welnevel.Ted.Editor.Widgets.Tools.Base
{
    public class ActivationChangedEventArgs : EventArgs
    {
        public readonly bool IsActive;

        public ActivationChangedEventArgs(bool isActive)
        {
            IsActive = isActive;
        }
    }

    public abstract class RibbonToolBase : ToolBase, IRibbonTool
    {
        private readonly RibbonCommandViewModel _ribbonCommand;

        protected RibbonToolBase(IProjectManager projectManager, string caption, RibbonPosition group, int order, FontIcon icon)
            : base(projectManager, caption)
        {
            _ribbonCommand = new RibbonCommandViewModel(group, order, Activate, CanBeActivated, true)
            {
                Caption = caption,
                FontIcon = icon
            };

            // ToolBase raises this after ActivateCore on activation and after DeactivateCore on
            // deactivation, so the button's pressed state tracks IsToolActive.
            ActivatitonChanged += (s, e) => { _ribbonCommand.IsActive = e.IsActive; };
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
