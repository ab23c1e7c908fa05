using System.Collections.Generic;
using Welnevel.Ted.Editor.Ribbon;

namespace Welnevel.Ted.Editor.Widgets.Base
{
    /// <summary>
    /// Widgets which can display their commands in the ribbon should implement this interface in addition to the <see cref="WidgetBase"/> class.
    /// </summary>
    public interface IRibbonWidget
    {
        /// <summary>
        /// Returns a list of ribbon commands to display in the ribbon. The <see cref="WidgetBase"/> should show these commands while
        /// it's activated (<see cref="WidgetBase.OnActivated"/>) and remove them while it's deactivated (<see cref="WidgetBase.OnDeactivated"/>).
        /// </summary>
        IEnumerable<RibbonCommandViewModel> GetRibbonCommands();
    }
}
