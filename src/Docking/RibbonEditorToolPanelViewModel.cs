/*
 * Turns an editor panel into a tool that can be switched on and off, with its active state tied to
 * the panel: activating the panel activates the tool, and closing the panel deactivates it.
 * Activate and Deactivate ignore repeated calls, run the subclass's core step, then update
 * IsToolActive and raise ActivatitonChanged. PreviewActivation fires just before the core
 * activation step.
 */
using System;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using WELNEVEL.Commons.FontIcons;

namespace Welnevel.Ted.Editor.Docking
{
	public abstract class RibbonEditorToolPanelViewModel : RibbonEditorPanelViewModel, ITool
	{
		protected abstract void ActivateCore();
		protected abstract void DeactivateCore();

		protected RibbonEditorToolPanelViewModel(
			string caption,
			FontIcon icon,
			RibbonPosition position,
			int order,
			string editorActionDescription,
			PanelPosition defaultPosition = PanelPosition.Float)
			: base(caption, icon, position, order, editorActionDescription, defaultPosition)
		{
		}

		#region ITool interface implementation + methods for calling raising events

		public bool IsToolActive
		{
			get;
			private set;
		}

		public void Activate()
		{
			// Returns early when the tool is already active or CanBeActivated refuses, so
			// PreviewActivation and ActivateCore run once per activation.
			if (IsToolActive || !CanBeActivated())
			{
				return;
			}
			FireEvent(PreviewActivation);
			ActivateCore();
			// The flag is set only after ActivateCore returns, so if it throws, the tool stays
			// inactive and no change event is raised.
			IsToolActive = true;
			FireActivationChanged(true);
		}

		public void Deactivate()
		{
			if (!IsToolActive)
			{
				return;
			}
			DeactivateCore();
			IsToolActive = false;
			FireActivationChanged(false);
		}

		public void Reactivate()
		{
		}

		public event EventHandler PreviewActivation;
		public event EventHandler<ActivationChangedEventArgs> ActivatitonChanged;

		#endregion

		protected override void OnActivated()
		{
			if (CanBeActivated())
			{
				Activate();
			}
		}

		protected override void OnClosed()
		{
			// Closing the panel releases the tool; Deactivate does nothing if the tool was not
			// active.
			Deactivate();
		}

		private void FireEvent(EventHandler eventHandler)
		{
			if (eventHandler != null)
			{
				eventHandler(this, new EventArgs());
			}
		}

		private void FireActivationChanged(bool isActive)
		{
			if (ActivatitonChanged != null)
			{
				ActivatitonChanged(this, new ActivationChangedEventArgs(isActive));
			}
		}
	}
}
