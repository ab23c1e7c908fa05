/*
 * Single-run editor tool base that can be activated only when the current project's target layer
 * is loaded and matches the configured layer kind.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base
{
	/// <summary>
	/// Represents base class for ribbon editor tools, that can not be checked, can be activated only 
	/// manually (via active ribbon command), but can be actived from another tool.
	/// </summary>
	public abstract class SingleRunEditorToolWithTargetLayer : SingleRunEditorToolBase
	{
		#region Private fields

		private readonly EditorTargetLayerType _targetLayerType;

		#endregion
		#region Constoctors

		protected SingleRunEditorToolWithTargetLayer(IProjectManager projectManager, EditorTargetLayerType targetLayerType, 
			string caption, RibbonPosition group, int order, FontIcon icon)
				: base(projectManager, caption, group, order, icon)
		{
			_targetLayerType = targetLayerType;
		}

		#endregion
		#region Public methods

		public override bool CanBeActivated()
		{
			// Same rule as EditorToolWithTargetLayer.CanBeActivated. All accepts any loaded target
			// layer; Textual needs TargetTocLayer.IsForTextLayer to be true, and NonTextual needs
			// it to be false.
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
					// Unhandled enum values throw, so a new layer type cannot activate the tool
					// unchecked.
					throw new NotSupportedException("Je třeba doplnit podporu pro novou hodnotu enumu EditorTargetLayerType!");
			}
		}

		#endregion
	}
}
