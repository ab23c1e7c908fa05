/*
 * Keeps at most one tool active: when a tool is about to activate, any other active tool is
 * deactivated first. The active tool is also ended when the project closes or saving fails. The
 * ribbon gets two End Tool commands plus one command from each ribbon tool that is allowed.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Editors.Helpers;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Base;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools
{
    public class ToolManager : RibbonWidgetBase
    {
        private readonly ITool[] _tools;

        private bool HasActiveTool
        {
            // SingleOrDefault throws if more than one tool is active, so this relies on the
            // one-active-tool rule that tool_PreviewActivation keeps.
            get { return _tools.SingleOrDefault(x => x.IsToolActive) != null; }
        }

        public ToolManager(ITool[] tools, IProjectManager projectManager)
        {
            _tools = tools;
            _tools.ForEach(tool => tool.PreviewActivation += tool_PreviewActivation);

            projectManager.ProjectClosing += _projectManager_ProjectClosing;
            projectManager.SavingFailed += (s,e) => DeactivateActiveTool();
        }

        private void _projectManager_ProjectClosing(object sender, System.EventArgs e)
        {
            DeactivateActiveTool();
        }

        private void tool_PreviewActivation(object sender, System.EventArgs e)
        {
            var tool = (ITool)sender;
            var active = _tools.SingleOrDefault(x => x.IsToolActive);
            // The tool being activated is left alone, so activating the current tool again does
            // not deactivate it.
            if (active != null && active != tool) active.Deactivate();
        }

        private void DeactivateActiveTool()
        {
            var active = _tools.SingleOrDefault(x => x.IsToolActive);
            if (active != null) active.Deactivate();
        }

        public override IEnumerable<RibbonCommandViewModel> GetRibbonCommands()
        {
            var commands = new List<RibbonCommandViewModel>
            {
                CreateRibbonCommand(RibbonPosition.ManageTools, 2, Messages.EndTool, DeactivateActiveTool, () => HasActiveTool, ApplicationIcons.StopEditsIcon),
                CreateRibbonCommand(RibbonPosition.SelectionEditationManagement, 2, Messages.EndTool, DeactivateActiveTool, () => HasActiveTool, ApplicationIcons.StopEditsIcon),
            };
            // IsAllowed is checked when the list is built, so each call may yield a different set
            // of tool commands.
            commands.AddRange(_tools.OfType<IRibbonTool>().Where(tool => tool.IsAllowed()).Select(tool => tool.GetRibbonCommand()));

            return commands;
        }
    }
}
