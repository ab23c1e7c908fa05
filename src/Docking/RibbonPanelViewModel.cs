/*
 * Adds ribbon placement to a dockable panel: an icon, a ribbon position and an order value.
 * Subclasses may supply extra ribbon commands, which the protected factory methods build with the
 * panel's own ribbon position, an order, caption and icon given by the caller, and a large or
 * small icon flag.
 */
using System.Collections.Generic;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Ribbon;


namespace Welnevel.Ted.Editor.Docking
{
	public abstract class RibbonPanelViewModel : BasePanelViewModel
	{
		public FontIcon Icon
		{
			get;
			private set;
		}

		public RibbonPosition RibbonPosition
		{
			get;
			private set;
		}

		public int Order
		{
			get;
			private set;
		}

		protected RibbonPanelViewModel(string caption, FontIcon icon, RibbonPosition position, int order, PanelPosition defaultPosition = PanelPosition.Float)
			: base(caption, defaultPosition)
		{
			Icon = icon;
			RibbonPosition = position;
			Order = order;
		}

		/// <summary>
		/// Subclasses override this to refuse activation; the tool panel subclass checks it before
		/// activating.
		/// </summary>
		public virtual bool CanBeActivated()
		{
			return true;
		}

		/// <summary>
		/// Yields nothing by default; overrides return extra commands for the panel.
		/// </summary>
		public virtual IEnumerable<RibbonCommandViewModel> GetAdditionalRibbonCommands()
		{
			yield break;
		}

		protected RibbonCommandViewModel CreateRibbonCommand(int order, string title, System.Action action, FontIcon icon = null)
		{
			return CreateRibbonCommand(order, title, action, null, icon);
		}

		protected RibbonCommandViewModel CreateRibbonCommand(int order, string title, System.Action action, System.Func<bool> canExecute, FontIcon icon = null)
		{
			return CreateRibbonCommand(order, title, action, canExecute, icon, true);
		}

		protected RibbonCommandViewModel CreateSmallRibbonCommand(int order, string title, System.Action action, FontIcon icon = null)
		{
			return CreateRibbonCommand(order, title, action, null, icon, false);
		}

		protected RibbonCommandViewModel CreateSmallRibbonCommand(int order, string title, System.Action action, System.Func<bool> canExecute, FontIcon icon = null)
		{
			return CreateRibbonCommand(order, title, action, canExecute, icon, false);
		}

		/// <summary>
		/// All four protected overloads end here: the Create ones pass hasLargeIcon as true and the
		/// Small ones as false, and the ribbon position always comes from this panel.
		/// </summary>
		private RibbonCommandViewModel CreateRibbonCommand(int order, string title, System.Action action, System.Func<bool> canExecute, FontIcon icon, bool hasLargeIcon)
		{
			return new RibbonCommandViewModel(RibbonPosition, order, action, canExecute, hasLargeIcon)
			{
				Caption = title,
				FontIcon = icon
			};
		}
	}
}
