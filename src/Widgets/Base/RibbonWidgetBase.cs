/*
 * Abstract base for ribbon widgets that leaves it to subclasses to list their ribbon commands and
 * gives them helpers to build those commands. The two CreateRibbonCommand overloads produce
 * large-icon commands and the two CreateSmallRibbonCommand overloads produce small ones. Every
 * overload funnels into one private factory that also fills in the caption and optional icon. The
 * overloads without a canExecute argument pass null for it.
 */
using System;
using System.Collections.Generic;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Ribbon;

namespace Welnevel.Ted.Editor.Widgets.Base
{
    public abstract class RibbonWidgetBase : IRibbonWidget
    {
        public abstract IEnumerable<RibbonCommandViewModel> GetRibbonCommands();

        protected RibbonCommandViewModel CreateRibbonCommand(RibbonPosition ribbonPosition, int order, string title, Action action, FontIcon icon = null)
        {
            return CreateRibbonCommand(ribbonPosition, order, title, action, null, icon, true);
        }

        protected RibbonCommandViewModel CreateRibbonCommand(RibbonPosition ribbonPosition, int order, string title, Action action, Func<bool> canExecute, FontIcon icon = null)
        {
            return CreateRibbonCommand(ribbonPosition, order, title, action, canExecute, icon, true);
        }

        protected RibbonCommandViewModel CreateSmallRibbonCommand(RibbonPosition ribbonPosition, int order, string title, Action action, FontIcon icon = null)
        {
            return CreateRibbonCommand(ribbonPosition, order, title, action, null, icon, false);
        }

        protected RibbonCommandViewModel CreateSmallRibbonCommand(RibbonPosition ribbonPosition, int order, string title, Action action, Func<bool> canExecute, FontIcon icon = null)
        {
            return CreateRibbonCommand(ribbonPosition, order, title, action, canExecute, icon, false);
        }

        /// <summary>
        /// Single construction point, so the large or small choice, caption and icon are applied
        /// the same way for all four public shapes.
        /// </summary>
        private RibbonCommandViewModel CreateRibbonCommand(RibbonPosition ribbonPosition, int order, string title, Action action, Func<bool> canExecute, FontIcon icon, bool hasLargeIcon)
        {
            return new RibbonCommandViewModel(ribbonPosition, order, action, canExecute, hasLargeIcon)
            {
                Caption = title,
                FontIcon = icon
            };
        }
    }
}
