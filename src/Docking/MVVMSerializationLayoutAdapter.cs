/*
 * Maps each docked panel's view model to the name of the layout host it should live in, based on
 * the panel's default position. Floating panels get their own FloatGroup, named after the panel,
 * which is created on first use and reused afterwards. A new group is placed near the centre of
 * the DockLayoutManager and shifted diagonally while it would sit on top of an existing group. The
 * static IsInitializingLayout flag, shared by every adapter instance, switches floating panels to
 * the first existing float group while it is set. PanelStateDescriptor is a plain holder for a
 * panel's name, visibility and active state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;

namespace Welnevel.Ted.Editor.Docking
{
	public class MVVMSerializationLayoutAdapter : ILayoutAdapter
    {
        /// <summary>
        /// Static, so one flag is shared by every adapter. While it is true, every floating panel
        /// resolves to FloatGroups[0], which must already exist.
        /// </summary>
        public static bool IsInitializingLayout;
        public DataTemplateSelector FloatPanelContentTemplateSelector { get; set; }

        public string Resolve(DockLayoutManager owner, object item)
        {
			// Items that are not BasePanelViewModel instances make this cast throw
			// InvalidCastException.
			BasePanelViewModel panelViewModel = (BasePanelViewModel) item;
			PanelPosition defaultPosition = panelViewModel.DefaultPosition;
            switch (defaultPosition)
            {
                case PanelPosition.Central:
                    return "DocumentHost";
                case PanelPosition.Left:
                    return "LeftPanelHost";
                case PanelPosition.Bottom:
                    return "BottomPanelHost";
                case PanelPosition.Float:
                    string floatHostName;
                    if (IsInitializingLayout)
	                    return owner.FloatGroups[0].Name;
                    else
                    {
	                    // The new group needs a template selector, taken from this property or
	                    // else borrowed from the first existing float group. Without either
	                    // source, no group can be built.
	                    if (FloatPanelContentTemplateSelector == null  && owner.FloatGroups.Any() == false)
	                    {
		                    throw new InvalidOperationException("You cannot initialize a new floating group without having specified ContentTemplateSelector!");
	                    }
                        floatHostName = "FloatPanelHost_" + panelViewModel.Name;
                        // Groups are looked up by name, so a panel that is resolved again goes
                        // back to the group created for it earlier rather than getting a second
                        // one.
                        if (owner.FloatGroups.FirstOrDefault(x => x.Name == floatHostName) == null)
                        {
                            FloatGroup floatGroup = new FloatGroup
							{
								Name = floatHostName,
								DestroyOnClosingChildren = false,
								ItemContentTemplateSelector = FloatPanelContentTemplateSelector ?? owner.FloatGroups[0].ItemContentTemplateSelector,
								FloatSize = panelViewModel.GetDefaultFloatingSize()
							};
							// The location is computed before the group is added, so the overlap
							// search only sees the groups that already exist.
							floatGroup.FloatLocation = this.GetFloatLocation(owner, floatGroup.FloatSize);

	                        owner.FloatGroups.Add(floatGroup);
                        }
                    }
                    return floatHostName;
                default:
                    throw new System.NotSupportedException("Unsupported default panel position!");
            }
        }

		/// <summary>
		/// Metoda dopočítá pozici, do níž vložit nový panel, aby se jednotlivé floating panely přehledně rozkládaly.<br/>
		/// Při překrytí s jiným panelem posune pozici o další krok
		/// </summary>
		/// <param name="dockManager">Rodičovský docking, podle velikosti ohraničení aplikace</param>
		/// <param name="panelSize">Velikost panelu</param>
		/// <returns>Pozice floating panelu</returns>
		private Point GetFloatLocation(DockLayoutManager dockManager, Size panelSize)
		{
			// Starts centred in the manager. For example, a 1000×800 manager and a 400×300 panel
			// give (300, 250).
			double x = (dockManager.ActualWidth - panelSize.Width) / 2;
			double y = (dockManager.ActualHeight - panelSize.Height) / 2;

			FloatGroup overlappingFloatingPanel;
			// Steps 50 px down and to the right while some group lies within 50 px of the
			// candidate on both axes. For example, a group at (300, 250) moves the candidate to
			// (350, 300). The loop also stops once x reaches width + 50 or y reaches height + 50,
			// even if an overlap remains.
			while ((overlappingFloatingPanel = dockManager.FloatGroups.FirstOrDefault((floatGroup) => 
				   Math.Abs(floatGroup.FloatLocation.X - x) < 50
				&& Math.Abs(floatGroup.FloatLocation.Y - y) < 50)) != null
					&& (dockManager.ActualWidth + 50 > x && dockManager.ActualHeight + 50 > y))
			{
				x += 50;
				y += 50;
			}

			return new Point(x, y);
		}
    }

	/// <summary>
	/// Plain name, visibility and active-state record, with a parameterless constructor alongside
	/// the full one.
	/// </summary>
	public class PanelStateDescriptor
	{
		public string Name
		{
			get; set;
		}

		public bool IsVisible
		{
			get; set;
		}

		public bool IsActive
		{
			get; set;
		}

		public PanelStateDescriptor()
		{
		}

		public PanelStateDescriptor(string name, bool isVisible, bool isActive)
		{
			this.Name = name;
			this.IsVisible = isVisible;
			this.IsActive = isActive;
		}
	}
}
