using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using MouseEventArgs = ESRI.ArcGIS.Client.Map.MouseEventArgs;
using DevExpress.Xpf.Editors.Helpers;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Dialogs;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base
{
	/// <summary>
	/// JEDNA známka, že ToolBase dělá až moc věcí. Obsahuje i editační funkčnost.
	/// </summary>
	public abstract class EditorToolBase : RibbonToolBase, IEditor
	{
		#region Constoctors

		protected readonly ISnapManager SnapManager;
		protected readonly IMapControl MapControl;

		/// <summary>
		/// Subclasses read snapping state and show dialogs over the map through these two
		/// dependencies, so both must be non-null.
		/// </summary>
		protected EditorToolBase(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, string caption, RibbonPosition group, int order, FontIcon icon)
			: base(projectManager, caption, group, order, icon)
		{
			SnapManager = snapManager;
			MapControl = mapControl;
		}

		#endregion
		#region Protected Methods

		/// <summary>
		/// Reports a new feature; the geometry is cloned inside the change, so later edits to the
		/// passed instance do not alter the history entry.
		/// </summary>
		protected void CompleteCreate(Geometry geometry, IDictionary<string, object> attributes, TedFeatureLayer featureLayer)
		{
			// musime prevest geometry na nove vytvorenou instanci - jinak budou desiklinky v sobe
			var editingChange = EditingChange.GetCreateEditingTuple(geometry, attributes, featureLayer);
			OnCompleted(editingChange);
		}

		protected void CompleteUpdate(TedFeature updatedFeature, Geometry newGeometry)
		{
			OnCompleted(EditingChange.GetUpdateEditingTuple(updatedFeature, newGeometry));
		}

		protected void CompleteDelete(TedFeature deletedFeature)
		{
			OnCompleted(EditingChange.GetDeleteEditingTuple(deletedFeature));
		}

		protected void ChangeAttributes(TedFeature feature, IDictionary<string, object> attributes)
		{
			ChangeAttributes(new[] {feature}, attributes);
		}

		/// <summary>
		/// All features go out in one Completed event, so the whole batch is one history step with
		/// one description.
		/// </summary>
		protected void ChangeAttributes(IEnumerable<TedFeature> features, IDictionary<string, object> attributes)
		{
			var changes = new List<EditingChange>();

			features.ForEach(feature => changes.Add(EditingChange.GetUpdateEditingTuple(feature, attributes)));

			OnCompleted(changes);
		}

		/// <summary>
		/// The X and Y come from the snapped vertex when a snap is selected, otherwise from the
		/// click rounded to two decimals, e.g. 12.3456 becomes 12.35.
		/// </summary>
		protected async Task<MapPoint> GetDestination(MouseEventArgs e, double? initialZ = null, bool suppressDialogs = false)
		{
			MapPoint destination;

			// pokud je aktivni snapovani, pouzijeme h.b. geometry z aktivniho vrcholu
			if (SnapManager.SelectedSnapPair != null)
			{
				var currentSnapPoint = SnapManager.SelectedSnapPair.SnapVertex;
				// A new point is built so that setting Z below never changes the snap vertex
				// itself.
				destination = new MapPoint(currentSnapPoint.X, currentSnapPoint.Y, currentSnapPoint.SpatialReference);
			}
			else
			{
				// !!! ZAOKROUHLENI SOURADNIC NA 2 MIST !!!
				destination = new MapPoint(Math.Round(e.MapPoint.X, 2), Math.Round(e.MapPoint.Y, 2), e.MapPoint.SpatialReference);
			}

			// u nancacheho zadneho Z-initial nechavame nulu z duvodu zobrazovani hodnot v dialoguse
			if (initialZ.HasValue && double.IsNaN(initialZ.Value))
				initialZ = 0;

			// zadavani Z souradnice
			destination.Z = suppressDialogs ? initialZ.GetValueOrDefault() : await GetZcoordinate(e.ScreenPoint, true, initialZ);

			// With suppressDialogs the Z is initialZ, or 0 when it is null or NaN, and no dialog
			// is shown.
			return destination;
		}

		/// <summary>
		/// Ask user to choose snap point, if more than one options exists.
		/// If snapping is dissabled or no snap point is selected, null reference is returned.
		/// </summary>
		/// <param name="screenPoint">Current mouse position on the screen</param>
		/// <param name="showDialogForOnePoint">If true then even in case of single point selection dialog will be present.</param>
		protected async Task<MapPoint> PickSnapVertex(Point screenPoint, bool showDialogForOnePoint)
		{
			// Nothing is selected...
			if (SnapManager.SelectedSnapPair == null)
				return null;

			// if only one switch to it
			if (!showDialogForOnePoint && SnapManager.SelectedSnapPair.VerticesCount == 1)
				return SnapManager.SelectedSnapPair.SnapVertex;

			// Ask user to select one point...
			return await PointPickerDialog.ShowDialog(MapControl, SnapManager, screenPoint, new[] {SnapManager.SelectedSnapPair}, ToolCancellationToken);
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// A single snap result with one vertex supplies the height directly, otherwise the user
		/// picks among all snap pairs, and if that yields nothing the height dialog is shown as a
		/// fallback.
		/// </summary>
		private async Task<double> GetZcoordinate(Point cursorPosition, bool showDialogForOnePoint, double? initialValue)
		{
			if (SnapManager.SelectedSnapPair != null)
			{
				if (!showDialogForOnePoint && SnapManager.SnapResultCount == 1 && SnapManager.SelectedSnapPair.VerticesCount == 1)
				{
					// !!! There is only 1 selected snap in distance! changing height to selection...
					return !double.IsNaN(SnapManager.SelectedSnapPair.SnapVertex.Z) ? SnapManager.SelectedSnapPair.SnapVertex.Z : 0;
				}
				else
				{
					// Selection of most height position...
					var snapPoint = await PointPickerDialog.ShowDialog(MapControl, SnapManager, cursorPosition, SnapManager.GetAllSnapPairs(), ToolCancellationToken);

					// A null result from the picker falls through to manual height entry, and a
					// NaN height on a picked vertex is reported as 0.
					if (snapPoint != null)
						return !double.IsNaN(snapPoint.Z) ? snapPoint.Z : 0;
				}
			}
			return await ZcoordinateDialog.ShowDialog(MapControl, cursorPosition, initialValue, ToolCancellationToken);
		}

		#endregion

		#region IEditor Implementation

		/// <summary>
		/// The tool caption becomes the history text for every change this editor reports.
		/// </summary>
		public string EditorActionDescription => Caption;

		protected void OnCompleted(EditingChange change)
		{
			OnCompleted(new[] {change});
		}

		protected void OnCompleted(IEnumerable<EditingChange> changes)
		{
			// The handler is copied first so a subscriber leaving between the null check and the
			// call cannot cause a null reference.
			var handler = Completed;

			if (handler != null)
				handler(this, new EditingCompletedEventArgs(EditorActionDescription, changes));
		}

		public event EventHandler<EditingCompletedEventArgs> Completed;

		#endregion
	}
}
