/*
 * Lets the user delete features on the map, either one snapped feature by clicking it or every
 * selected feature in the project's editable layers by pressing Delete. While the tool is active,
 * snapping keeps track of the feature under the pointer, and the cursor changes to a ban cross
 * when that feature is locked or reaches outside the edit area. A click runs the same two checks,
 * locked and outside the edit area, before CompleteDelete is called. The Delete key sorts the
 * selection into deletable, locked and outside features, asks for confirmation when needed, and
 * passes the delete changes to OnCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using MouseEventArgs = ESRI.ArcGIS.Client.Map.MouseEventArgs;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors
{
	/// <summary>
	/// Provides a draw tool that deletes features when clicked on them.
	/// </summary>
	public class DeleteFeaturesTool : EditorToolBase
	{
		//Fields

		private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

		//Constructors

		public DeleteFeaturesTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
			: base(
				projectManager: projectManager,
				snapManager: snapManager,
				mapControl: mapControl,
				caption: Messages.DeleteFeatures,
				group: RibbonPosition.BasicTools,
				order: 5,
				icon: ApplicationIcons.DeleteFeatureToolIcon)
		{
			_messageBoxServiceFactory = messageBoxServiceFactory;
			// This handler is attached once in the constructor and not removed in DeactivateCore,
			// so it runs whether or not this tool is active.
			MapControl.KeyDown += MapControl_KeyDown;
		}

		//Methods

		/// <summary>
		/// Called when the tool becomes active.
		/// </summary>
		protected override void ActivateCore()
		{
			SnapManager.EnableSnapping(SnapMode.Features, SnapLayersMode.EditablesOnly, false);
			SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
			MapControl.Map.MouseClick += Map_MouseClick;
			// This is the default cursor; SetCursor switches it to CrossBan over features that
			// cannot be deleted.
			MapControl.Map.Cursor = CustomCursors.CrossMinus;
		}

		/// <summary>
		/// Called when the tool is deactivating.
		/// </summary>
		protected override void DeactivateCore()
		{
			SnapManager.DisableSnapping();
			SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
			MapControl.Map.Cursor = Cursors.Arrow;
			MapControl.Map.MouseClick -= Map_MouseClick;
		}

		private void Map_MouseClick(object sender, MouseEventArgs e)
		{
			// A click that is not on a snapped feature does nothing.
			if (SnapManager.SelectedSnapPair == null)
				return;

			DeleteFeature(SnapManager.SelectedSnapPair.Feature);
		}

		private void MapControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Delete || CurrentProject == null)
				return;

			DeleteFeatures();
		}

		private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
		{
			SetCursor(e.Feature);
		}

		private void DeleteFeature(TedFeature feature)
		{
			if (feature.IsLocked)
			{
				_messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);
				return;
			}

			// A feature counts as outside if even one of its vertices lies outside the edit area.
			// The dialog can offer to show the area, but the feature is not deleted either way.
			if (DoesFeatureOverflowEditArea(feature))
			{
				var result = _messageBoxServiceFactory().Show(Messages.M103, Messages.AttentionExclamation,
					MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
				if (result == MessageBoxResult.Yes)
					Messenger.Default.Send(new ShowEditAreaMessage());
				return;
			}

			CompleteDelete(feature);
		}		

		private void DeleteFeatures()
		{			
			List<EditingChange> editingChanges = new List<EditingChange>();
			int lockedFeaturesCount = 0;
			int outsideFeaturesCount = 0;
			// These count only layers that give at least one deletable feature. The title ends up
			// as the last such layer's name, and it is used only when exactly one layer counts.
			// Example: layer A has two deletable features and layer B has one locked feature, so
			// the result is one layer, titled A, with two changes and one locked feature.
			int layersCount = 0;
			string layerTitle = null;

			foreach (TedFeatureLayer layer in CurrentProject.EditableLayers)
			{
				bool editingChangeAdded = false;
				foreach (TedFeature feature in layer.SelectedFeatures)
				{
					if (feature.IsLocked)
						lockedFeaturesCount++;
					else if (DoesFeatureOverflowEditArea(feature))
						outsideFeaturesCount++;
					else
					{
						editingChanges.Add(EditingChange.GetDeleteEditingTuple(feature));						
						editingChangeAdded = true;
					}
				}
				if (editingChangeAdded)
				{
					layersCount++;
					layerTitle = layer.DisplayName;
				}
			}

			if (ConfirmFeatureDelete(layersCount, layerTitle, editingChanges.Count, lockedFeaturesCount, outsideFeaturesCount))
				OnCompleted(editingChanges);
		}

		private bool ConfirmFeatureDelete(int layersCount, string layerTitle, int deletedFeaturesCount, int lockedFeaturesCount, int outsideFeaturesCount)
		{						
			// If nothing was skipped, there are two quiet cases. With zero deletable features the
			// method returns false with no message, and with exactly one it returns true without
			// asking.
			if (lockedFeaturesCount == 0 && outsideFeaturesCount == 0)
			{ // All Selected features are deletable and there are no lockedFeatures
				if (deletedFeaturesCount == 0) // no feature is deletable
					return false;
				if (deletedFeaturesCount == 1) // Deletable features' count is 1, no confirm dialog
					return true;
			}

			// If nothing can be deleted but some features were skipped, the user gets a warning
			// that explains why, and nothing is deleted.
			if (deletedFeaturesCount == 0)
			{// No deletable feature for the menu item
				string infoMessage = Messages.M115 + Environment.NewLine;
				if (lockedFeaturesCount > 0)
				{
					infoMessage += Environment.NewLine + GetLockedFeturesInfoMessage(lockedFeaturesCount);
				}
				if (outsideFeaturesCount > 0)
				{
					infoMessage += Environment.NewLine + GetOutsideFeturesInfoMessage(outsideFeaturesCount);
				}
				_messageBoxServiceFactory().ShowWarning(infoMessage);
				return false;
			}

			string confirmationMessage = GetConfirmationMessage(layersCount, deletedFeaturesCount, layerTitle);

			// A blank line separates the question from the notes about skipped features. Only a
			// Yes answer lets the deletion go ahead.
			if(lockedFeaturesCount > 0 || outsideFeaturesCount > 0)
				confirmationMessage += Environment.NewLine;

			if (lockedFeaturesCount > 0)
			{
				confirmationMessage += Environment.NewLine + GetLockedFeturesInfoMessage(lockedFeaturesCount);
			}
			if (outsideFeaturesCount > 0)
			{
				confirmationMessage += Environment.NewLine + GetOutsideFeturesInfoMessage(outsideFeaturesCount);
			}
			return _messageBoxServiceFactory().ShowQuestion(Messages.AttentionExclamation, confirmationMessage) == MessageBoxResult.Yes;
		}

		private string GetConfirmationMessage(int layersCount, int featuresCount, string layerTitle)
		{
			// The message format is chosen by count: 1, 2 to 4, or 5 and more. When more than one
			// layer counts, each one gave at least one feature, so featuresCount is at least 2 and
			// there is no singular case.
			if (layersCount == 1)
			{
				if (featuresCount == 1)
					return string.Format(Messages.M062, layerTitle);
				else if (featuresCount < 5)
					return string.Format(Messages.M063, featuresCount, layerTitle);
				else
					return string.Format(Messages.M064, featuresCount, layerTitle);
			}
			else
			{
				if (featuresCount < 5)
					return string.Format(Messages.M065, featuresCount, layersCount);
				else
					return string.Format(Messages.M066, featuresCount, layersCount);
			}
		}

		private string GetLockedFeturesInfoMessage(int lockedFeaturesCount)
		{
			// This uses the same 1, 2 to 4, and 5 or more format choice as GetConfirmationMessage.
			if (lockedFeaturesCount == 1)
				return Messages.M085;
			else if (lockedFeaturesCount < 5)
				return string.Format(Messages.M086, lockedFeaturesCount);
			else
				return string.Format(Messages.M087, lockedFeaturesCount);
		}

		private string GetOutsideFeturesInfoMessage(int outsideFeaturesCount)
		{
			if (outsideFeaturesCount == 1)
				return Messages.M112;
			else if (outsideFeaturesCount < 5)
				return string.Format(Messages.M113, outsideFeaturesCount);
			else
				return string.Format(Messages.M114, outsideFeaturesCount);
		}

		private void SetCursor(TedFeature feature)
		{
			// With no snapped feature (null), the normal CrossMinus cursor is kept.
			MapControl.Map.Cursor = feature != null && (feature.IsLocked || DoesFeatureOverflowEditArea(feature))? CustomCursors.CrossBan : CustomCursors.CrossMinus;
		}

		private bool DoesFeatureOverflowEditArea(TedFeature feature)
		{
			// Without an edit area, no feature is treated as outside it.
			if (CurrentProject.EditArea == null)
				return false;

			IEnumerable<MapPoint> vertices = EsriUtils.GetVertices(feature.Geometry, true).SelectMany(x => x);
			return vertices.Any(vertex => !EsriUtils.IsVertexInside(CurrentProject.EditArea, vertex));
		}
	}
}
