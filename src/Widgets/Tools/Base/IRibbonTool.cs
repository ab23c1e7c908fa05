using Welnevel.Ted.Editor.Ribbon;

namespace Welnevel.Ted.Editor.Widgets.Tools.Base
{
    /// <summary>
    /// Interface of a tool that can also be represented by a ribbon command.
    /// </summary>
    public interface IRibbonTool : ITool
    {
        /// <summary>
        /// Gets the command which represents this tool in the ribbon.
        /// </summary>
        RibbonCommandViewModel GetRibbonCommand();

        /// <summary>
        /// Gets whether activating this tool is allowed (e.g. because the tool is referring to a rule that has been deactivated).
        /// </summary>
        bool IsAllowed();
    }
}
