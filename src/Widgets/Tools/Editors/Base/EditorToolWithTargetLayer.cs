/*
 * Base for editor tools that work on the project's target layer and must follow changes to it.
 * Activation requires a loaded target layer of the configured kind. While a project is open, the
 * tool listens for target layer changes and reactivates or deactivates itself accordingly.
 */
using System;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base
{
	public abstract class EditorToolWithTargetLayer : EditorToolBase
	{
		#region Private fields

		private readonly EditorTargetLayerType _targetLayerType;

		#endregion
		#region Constoctors

		protected EditorToolWithTargetLayer(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl,
			EditorTargetLayerType targetLayerType, string caption, RibbonPosition group, int order, FontIcon icon)
				: base(projectManager, snapManager, mapControl, caption, group, order, icon)
		{
			_targetLayerType = targetLayerType;

			// The handler is subscribed again for each opened project and removed when that
			// project closes, so a closed project no longer calls it.
			projectManager.ProjectOpened += (s, e) =>
			{
				projectManager.CurrentProject.TargetLayerChanged += CurrentProject_TargetLayerChanged;
			};

			projectManager.ProjectClosing += (s, e) =>
			{
				if (projectManager.CurrentProject != null)
					projectManager.CurrentProject.TargetLayerChanged -= CurrentProject_TargetLayerChanged;
			};
		}

		#endregion
		#region Public methods

		public override bool CanBeActivated()
		{
			// The target layer check runs first; TargetTocLayer is read only for the Textual and
			// NonTextual cases.
			var result = base.CanBeActivated() && CurrentProject.TargetLayer != null && CurrentProject.TargetLayer.IsLoaded;
			switch (_targetLayerType)
			{
				case EditorTargetLayerType.All:
					{
						return result;
					}
				case EditorTargetLayerType.Textual:
					{
						return result && CurrentProject.TargetTocLayer.IsForTextLayer;
					}
				case EditorTargetLayerType.NonTextual:
					{
						return result && !CurrentProject.TargetTocLayer.IsForTextLayer;
					}
				default:
					// An enum value without a case throws rather than quietly allowing activation.
					throw new NotSupportedException("Je třeba doplnit podporu pro novou hodnotu enumu EditorTargetLayerType!");
			}
		}

		#endregion
		#region Event handlers

		private void CurrentProject_TargetLayerChanged(object sender, EventArgs eventArgs)
		{
			// Only an active tool reacts; a tool that can no longer run on the new layer is
			// deactivated.
			if (IsToolActive)
			{
				// Activate tool again = even when situation dissalows tool to be activated
				// the tool will be deactivated.
				if (CanBeActivated())
					Reactivate();
				else
					Deactivate();
			}
		}

		#endregion
	}
}
