/*
 * Lets the user delete a single vertex from a polyline or polygon by clicking it while vertex
 * snapping is active. The feature and vertex snap events both call CanDeleteVertex with no dialogs
 * to pick the cursor. A click picks the snapped vertex and runs the same check again, this time
 * showing warnings, before removing the vertex from a clone of the geometry. The changed clone
 * then goes to CompleteUpdate.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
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
	/// Provides a draw tool that deletes vertices when clicked on them.
	/// </summary>
	public class DeleteVerticesTool : EditorToolBase
	{
		//Fields

		private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

		//Constructors

		public DeleteVerticesTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
			: base(
				projectManager: projectManager,
				snapManager: snapManager,
				mapControl: mapControl,
				caption: Messages.DeleteVertices,
				group: RibbonPosition.BasicTools,
				order: 20,
				icon: ApplicationIcons.DeleteVerticesToolIcon)
		{
			_messageBoxServiceFactory = messageBoxServiceFactory;
		}

		//Methods

		/// <summary>
		/// Called when the tool becomes active.
		/// </summary>
		protected override void ActivateCore()
		{
			MapControl.Map.Cursor = CustomCursors.CrossMinus;
			SnapManager.EnableSnapping(SnapMode.Vertices, SnapLayersMode.EditablesOnly, false);
			SnapManager.SnapFeatureChanged += SnapManager_SnapChanged;
			// Both events use one handler, so the cursor is updated whether the snapped feature or
			// only the snapped vertex changes.
			SnapManager.SnapVertexChanged += SnapManager_SnapChanged;	
			MapControl.Map.MouseClick += Map_MouseClick;
		}

		/// <summary>
		/// Called when the tool is deactivating.
		/// </summary>
		protected override void DeactivateCore()
		{			
			MapControl.Map.MouseClick -= Map_MouseClick;
			SnapManager.DisableSnapping();
			SnapManager.SnapFeatureChanged -= SnapManager_SnapChanged;
			SnapManager.SnapVertexChanged -= SnapManager_SnapChanged;
			MapControl.Map.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// If picking the vertex is cancelled, a TaskCanceledException is thrown, and the catch
		/// below ignores the click.
		/// </summary>
		private async void Map_MouseClick(object sender, MouseEventArgs e)
		{
			if (SnapManager.SelectedSnapPair == null)
				return;

			try
			{
				//PickSnapVertex may fail in case Snapping is realeased due to a fast mouse move or click
				MapPoint selectedVertex = await PickSnapVertex(e.ScreenPoint, false);
				// The feature is read after the await, taken from the current snap pair once the
				// vertex has been picked.
				TedFeature feature = SnapManager.SelectedSnapPair.Feature;

				if (CanDeleteVertex(feature, selectedVertex, true))
					DeleteVertex(feature, selectedVertex);
			}
			catch (TaskCanceledException)
			{
			}
		}

		private void SnapManager_SnapChanged(object sender, SnapFeatureChangedEventArgs e)
		{
			SetCursor(e.Feature, e.Vertex);
		}

		private bool CanDeleteVertex(TedFeature feature, MapPoint vertexToRemove, bool showDialog = false)
		{
			if (vertexToRemove == null)
				return false;

			if (feature.IsLocked)
			{
				if (showDialog)
					_messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);

				return false;
			}

			bool canDelete = false;
			// Any geometry that is neither a polyline nor a polygon leaves canDelete false.
			Polyline polyline = feature.Geometry as Polyline;
			if (polyline != null)
			{
				PointCollection pathWithVertexToRemove = polyline.Paths.FirstOrDefault(x => x.Contains(vertexToRemove));
				//Polyline minimum allowed VertexCount is 2
				canDelete = pathWithVertexToRemove != null && pathWithVertexToRemove.Count > 2;
			}
			Polygon polygon = feature.Geometry as Polygon;
			if (polygon != null)
			{
				// A ring repeats its first point at the end, so four points make a triangle. The
				// ring must hold more than four points, so that at least a triangle is left after
				// the removal.
				PointCollection ringWithVertexToRemove = polygon.Rings.FirstOrDefault(x => x.Contains(vertexToRemove));
				//Polygon minimum allowed VertexCount is 4
				canDelete = ringWithVertexToRemove != null && ringWithVertexToRemove.Count > 4;
			}
			// Only the vertex being removed must lie inside the edit area. The rest of the feature
			// is not checked.
			if (canDelete && CurrentProject.EditArea != null)
			{
				if (!EsriUtils.IsVertexInside(CurrentProject.EditArea, vertexToRemove))
				{
					if (showDialog)
					{
						var result = _messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation,
							MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
						if (result == MessageBoxResult.Yes)
							Messenger.Default.Send(new ShowEditAreaMessage());
					}
					return false;   //Vertex deletion is not allowed due to edit area outer
				}
			}

			return canDelete;
		}

		private void DeleteVertex(TedFeature feature, MapPoint vertexToRemove)
		{
			// DeleteVertex is only called after CanDeleteVertex returned true, which needs a
			// polyline or polygon. The clones leave the feature's geometry unchanged until
			// CompleteUpdate.
			Geometry changedGeometry = null;
			if (feature.Geometry is Polyline)
			{
				Polyline polyline = (Polyline)feature.Geometry.Clone();
				polyline.Paths.First(x => x.Contains(vertexToRemove)).Remove(vertexToRemove);
				changedGeometry = polyline;
			}
			else if (feature.Geometry is Polygon)
			{
				Polygon polygon = (Polygon)feature.Geometry.Clone();
				PointCollection pointCollection = polygon.Rings.First(x => x.Contains(vertexToRemove)); //find the ring containing the point
				var vertexIndex = pointCollection.IndexOf(vertexToRemove); //where is the index of vertex to be removed
				// The first and last entries are the same closing point. Example: removing A from
				// [A,B,C,D,A] gives [B,C,D,A], then [B,C,D], then [B,C,D,B], so the ring closes on
				// its new start.
				if (vertexIndex == 0 || vertexIndex == pointCollection.Count - 1)
				{//Update first and last point if a 0 vertex or last vertex is to be removed
					pointCollection.RemoveAt(0);
					pointCollection.RemoveAt(pointCollection.Count - 1);
					pointCollection.Add(pointCollection[0]);
				}
				else				
					pointCollection.Remove(vertexToRemove);

				changedGeometry = polygon;
			}

			CompleteUpdate(feature, changedGeometry);
		}

		private void SetCursor(TedFeature feature, MapPoint snapVertex)
		{
			// With no snapped feature, the normal cursor is shown. Otherwise CanDeleteVertex runs
			// without dialogs, so moving the pointer never opens a message box.
			MapControl.Map.Cursor = feature == null || CanDeleteVertex(feature, snapVertex) ? 
				CustomCursors.CrossMinus : 
				CustomCursors.CrossBan;
		}
	}
}
