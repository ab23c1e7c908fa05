/*
 * Splits a polyline feature in two at a point the user clicks on the map. Activation turns on
 * snapping to editable non-point features and subscribes to snap changes and map clicks, and
 * deactivation undoes both. Each snap change sets the cursor to show whether the snapped feature
 * can be split. A click checks the snapped feature and the edit area, then picks the split vertex,
 * asking the user for a Z value when the layer has Z. The split then reports two edits through
 * OnCompleted: the original feature keeps the first part, and a new feature in the same layer gets
 * the second part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Dialogs;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.Tools.Extended
{
	public class SplitTool : EditorToolBase
	{
		#region Fields

		/// <summary>
		/// Invoked anew each time a message box is needed, for the locked-feature warning and the
		/// edit-area prompt.
		/// </summary>
		private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

		#endregion

		#region Constructors

		public SplitTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
			: base(projectManager, snapManager, mapControl, Messages.SplitTool, RibbonPosition.ExtendedTools, 40, ApplicationIcons.SplitToolIcon)
		{
			_messageBoxServiceFactory = messageBoxServiceFactory;
		}

		#endregion

		#region Methods

		#region EditorToolBase

		/// <summary>Handles the activation process.</summary>
		protected override void ActivateCore()
		{
			SnapManager.EnableSnapping(SnapMode.FeaturesExceptPoints, SnapLayersMode.EditablesOnly, false);
			// Both subscriptions made here must be removed in DeactivateCore, or handlers would
			// keep firing after the tool is switched off.
			SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
			MapControl.Map.MouseClick += Map_MouseClick;

			MapControl.Map.Cursor = CustomCursors.Cross;
		}

		/// <summary>Handles the deactivation process.</summary>
		protected override void DeactivateCore()
		{
			MapControl.Map.MouseClick -= Map_MouseClick;
			MapControl.Map.Cursor = Cursors.Arrow;
			SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
			SnapManager.DisableSnapping();
		}

		#endregion

		#region Event handlers

		/// <summary>Handles the SnapFeatureChanged event of SnapManager control.</summary>
		private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
		{
			// A null feature (nothing snapped) keeps the plain cross cursor, and only an
			// unsplittable feature gets the ban cursor.
			MapControl.Map.Cursor = GetCursorForFeature(e.Feature);
		}

		/// <summary>Occurs when the mouse button is pressed and released over the map.</summary>
		private async void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
		{
			// Passing true makes a locked feature show its warning before the click is ignored.
			if (SnapManager.SelectedSnapPair == null || !CanSplitFeature(SnapManager.SelectedSnapPair.Feature, true))
				return;


			if (CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, SnapManager.SelectedSnapPair.SnapVertex))
			{
				// Any answer aborts the split; Yes additionally asks for the edit area to be
				// shown.
				if (_messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
					Messenger.Default.Send(new ShowEditAreaMessage());
				return;
			}

			try
			{
				var feature = SnapManager.SelectedSnapPair.Feature;
				// The Z dialog can be cancelled through ToolCancellationToken, which throws
				// TaskCanceledException and skips the split.
				var splitVertex = await GetSplitVertex(feature, SnapManager.SelectedSnapPair.SnapVertex, e.ScreenPoint);
				SplitFeature(feature, splitVertex);
			}
			catch (TaskCanceledException)
			{
				/* The task is cancelled while querying the vertex Z-coordinate */
			}
		}

		#endregion

		#region Private methods

		/// <summary>Gets the split vertex based on the specified feature and split vertex.</summary>
		private async Task<MapPoint> GetSplitVertex(TedFeature feature, MapPoint snapVertex, Point cursorPosition)
		{
			// A snap onto an existing vertex splits there with no new point and no Z prompt.
			if (EsriUtils.ContainsVertex(feature.Geometry, snapVertex))
				return snapVertex;

			var pathSegment = EsriUtils.GetPathSegment(feature.Geometry, snapVertex);
			var splitVertex = new MapPoint(snapVertex.X, snapVertex.Y)
			{
				Z = feature.Layer.LayerInfo.HasZ ? await ZcoordinateDialog.ShowDialog(MapControl, cursorPosition, pathSegment.Item1.Z, ToolCancellationToken) : 0,
				SpatialReference = snapVertex.SpatialReference
			};

			return splitVertex;
		}

		/// <summary>Splits the polyline at the split vertex.</summary>
		private void SplitFeature(TedFeature feature, MapPoint splitVertex)
		{
			var subPolylines = SplitPolyline((Polyline)feature.Geometry, splitVertex);
			// A split at either end of the line leaves one side empty, so no edit is made.
			if (subPolylines.Item1 == null || subPolylines.Item2 == null)
				return;

			// The new feature gets its own dictionary holding the same attribute values as the
			// original.
			var attributes = feature.Attributes.ToDictionary(kvp => kvp.Key, keyValuePair => keyValuePair.Value);
			var editingChanges = new List<EditingChange>
			{
				EditingChange.GetUpdateEditingTuple(feature, subPolylines.Item1),
				EditingChange.GetCreateEditingTuple(subPolylines.Item2, attributes, feature.Layer, true)
			};
			OnCompleted(editingChanges);
		}

		/// <summary>Splits the source polyline into two sub-polylines.</summary>
		private Tuple<Polyline, Polyline> SplitPolyline(Polyline polyline, MapPoint splitVertex)
		{
			var isSplitVertexHasVertex = EsriUtils.ContainsVertex(polyline, splitVertex);
			// The path is cut after this vertex, which is either the matched existing vertex or
			// the start of the snapped segment that the new point follows.
			var lastPathVertex = isSplitVertexHasVertex ? splitVertex : EsriUtils.GetPathSegment(polyline, splitVertex).Item1;
			// The inserted vertex keeps only two decimals of X and Y, so it may lie slightly off
			// the snapped segment; it keeps the split vertex's Z and spatial reference.
			var additionalVertex = isSplitVertexHasVertex ? null : new MapPoint(Math.Round(splitVertex.X, 2), Math.Round(splitVertex.Y, 2), splitVertex.Z, splitVertex.SpatialReference);

			var polyline1 = new Polyline();
			var polyline2 = new Polyline();

			var hasSplitted = false;
			// Paths before the one containing the split vertex stay in the first polyline, and
			// paths after it go to the second.
			foreach (var path in polyline.Paths)
			{
				var splittedPath = SplitPath(path, lastPathVertex, additionalVertex);
				if (splittedPath != null)
				{
					// If this path contains lastVertex, then we have a split path
					if (splittedPath.Item1 != null)
						polyline1.Paths.Add(splittedPath.Item1);
					if (splittedPath.Item2 != null)
						polyline2.Paths.Add(splittedPath.Item2);
					hasSplitted = true;
				}
				else if (hasSplitted)
				{
					polyline2.Paths.Add(new PointCollection(path));
				}
				else
				{
					polyline1.Paths.Add(new PointCollection(path));
				}
			}

			var polyline1IsValid = polyline1.Paths.Any();
			var polyline2IsValid = polyline2.Paths.Any();
			// An empty side is returned as null, which makes SplitFeature skip the edit.
			return new Tuple<Polyline, Polyline>(polyline1IsValid ? polyline1 : null, polyline2IsValid ? polyline2 : null);
		}

		/// <summary>Splits the specified polyline path.</summary>
		private Tuple<PointCollection, PointCollection> SplitPath(PointCollection path, MapPoint lastVertex, MapPoint additionalVertex = null)
		{
			var splitIndex = path.IndexOf(lastVertex);
			if (splitIndex < 0)
				return null;

			// For path A,B,C with the split at A and no new point, the whole path goes to the
			// second part.
			if (splitIndex == 0 && additionalVertex == null)
				return new Tuple<PointCollection, PointCollection>(null, new PointCollection(path));

			// A split at the last vertex keeps the whole path in the first part, even when a new
			// point was given.
			if (splitIndex == path.Count - 1)
				return new Tuple<PointCollection, PointCollection>(new PointCollection(path), null);

			var polyline1Vertices = new PointCollection();
			var polyline2Vertices = new PointCollection();

			// For A,B,C,D split at B, the parts are A,B and B,C,D; with new point P they are A,B,P
			// and P,C,D, so the two parts share their joining vertex.
			for (var pointIndex = 0; pointIndex < path.Count; pointIndex++)
			{
				if (pointIndex <= splitIndex) polyline1Vertices.Add(path[pointIndex]);
				if (pointIndex > splitIndex) polyline2Vertices.Add(path[pointIndex]);
				if (pointIndex == splitIndex)
				{
					if (additionalVertex != null)
					{
						polyline1Vertices.Add(additionalVertex);
						polyline2Vertices.Add(additionalVertex);
					}
					else
					{
						polyline2Vertices.Add(path[pointIndex]);
					}
				}
			}

			return new Tuple<PointCollection, PointCollection>(polyline1Vertices, polyline2Vertices);
		}

		/// <summary>Gets the cursor for specified feature.</summary>
		private Cursor GetCursorForFeature(TedFeature feature)
		{
			return feature == null || CanSplitFeature(feature) ? CustomCursors.Cross : CustomCursors.CrossBan;
		}

		/// <summary>Gets a value indicating whether the feature can be split.</summary>
		private bool CanSplitFeature(TedFeature feature, bool showDialog = false)
		{
			// Only features on polyline layers can be split, and a locked feature is refused.
			if (feature == null || feature.Layer.GeometryType != GeometryTypeEnum.Polyline)
				return false;

			if (feature.IsLocked)
			{
				if (showDialog)
					_messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);

				return false;
			}

			return true;
		}

		#endregion

		#endregion
	}
}
