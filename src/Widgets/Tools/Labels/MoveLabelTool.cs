/*
 * Lets the user pick a text label on the map and move it with the mouse or the numpad, then saves
 * the new position. The first click on a snapped, unlocked label starts a move: snapping switches
 * from texts to vertices, a yellow point and magenta envelope mark where the label was, and gray
 * copies follow the pointer or the keys. A second click, or Enter after key moves, saves through
 * CompleteUpdate and resets; right-click or Escape cancels. Starting and saving are both refused
 * when the point lies outside the project's edit area.
 */
using System;
using System.Linq;
using System.Windows.Input;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Labels
{
    internal class MoveLabelTool : EditorToolBase
    {
        private enum Direction { Left, Up, Right, Down }

        /// <summary>
        /// Null means no move is in progress; the click, move and key handlers and ResetTool all
        /// branch on it first.
        /// </summary>
        private TedFeature _selectedLabel;
        /// <summary>
        /// Where the gray point marker currently sits; deltas for the envelope are measured from
        /// it, and Enter saves it as the destination.
        /// </summary>
        private MapPoint _lastDefinitionPointPosition;
        private Graphic _originalPositionDefinitionPointMarker;
        private Graphic _originalPositionEnvelopeMarker;
        private Graphic _currentPositionDefinitionPointMarker;
        private Graphic _currentPositionEnvelopeMarker;
        /// <summary>
        /// Set by a numpad step; while true, mouse moves no longer drag the markers and the next
        /// click only clears the flag.
        /// </summary>
        private bool _isMovingViaKeyboard;
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        /// <summary>
        /// One numpad press shifts the markers by this much; with Ctrl held it is ten steps, 0.1.
        /// </summary>
        private const double MovingStepSizeInMeters = 0.01;

        public MoveLabelTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl,
            Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, snapManager, mapControl, Messages.MoveLabelTool, RibbonPosition.LabelTools, 30,
                ApplicationIcons.MoveLabelToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            // Idle snapping targets only text on editable layers, so the first click can only pick
            // a label; StartLabelMoving changes this and ResetTool restores it.
            SnapManager.EnableSnapping(SnapMode.Texts, SnapLayersMode.EditablesOnly, false);
            SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.MouseMove += Map_MouseMove;
            MapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            MapControl.Map.KeyDown += Map_KeyDown;
            MapControl.Map.Cursor = CustomCursors.Cross;
        }

        protected override void DeactivateCore()
        {
            // Reset runs first, so markers are removed and the move state is cleared before
            // snapping is turned off and the handlers are detached.
            ResetTool();
            SnapManager.DisableSnapping();
            SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
            MapControl.Map.Cursor = Cursors.Arrow;
            MapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            MapControl.Map.KeyDown -= Map_KeyDown;
            MapControl.Map.MouseMove -= Map_MouseMove;
            MapControl.Map.MouseClick -= Map_MouseClick;
        }

        /// <summary>
        /// One handler serves three states: no label yet (pick one), mouse-driven move (save at the
        /// click), and keyboard-driven move (leave keyboard mode).
        /// </summary>
        private async void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
        {
            if (_selectedLabel == null)
            {
                if (SnapManager.SelectedSnapPair == null) return;
                if (SnapManager.SelectedSnapPair.Feature.IsLocked)
                {
                    _messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);
                    return;
                }
                // The cast relies on the Texts snap mode active whenever no label is selected.
                StartLabelMoving((TedTextFeature)SnapManager.SelectedSnapPair.Feature);
            }
            else if (!_isMovingViaKeyboard)
            {
                // The position is resolved by the base class before the move is saved, and the
                // handler waits for it.
                MapPoint destination = await GetDestination(e, null, true);
                EndLabelMoving(destination);
            }
            else
            {
                // After numpad steps a click does not save; it hands control back to the mouse,
                // and a later click saves.
                _isMovingViaKeyboard = false;
            }
        }

        private void Map_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_selectedLabel == null || _isMovingViaKeyboard) return;
            // A snapped vertex wins over the raw pointer position, so the label can land exactly
            // on existing geometry.
            MapPoint destination = SnapManager.SelectedSnapPair != null
                ? SnapManager.SelectedSnapPair.SnapVertex
                : MapControl.Map.ScreenToMap(e.GetPosition(MapControl.Map));
            RecalculateCurrentPositionMarkers(destination);
        }

        private void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetTool();
        }

        private void Map_KeyDown(object sender, KeyEventArgs e)
        {
            if (_selectedLabel == null) return;
            if (e.Key == Key.Escape)
            {
                ResetTool();
                return;
            }
            // Enter saves only after numpad steps; in mouse mode the click saves instead.
            if (e.Key == Key.Return && _isMovingViaKeyboard)
            {
                //ok, we will save text as it is now visually preset
                EndLabelMoving(_lastDefinitionPointPosition);
                return;
            }
            Direction? direction = GetMovingDirection(e.Key);
            if (direction != null)
            {
                // For example, Ctrl+NumPad3 moves 10 × 0.01 = 0.1 to the right.
                int stepsCount = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? 10 : 1; //ctrl mod
                MoveToDirection(direction.Value, stepsCount*MovingStepSizeInMeters);
                _isMovingViaKeyboard = true;
            }
        }

        private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            MapControl.Map.Cursor = e.Feature == null || !e.Feature.IsLocked
                ? CustomCursors.Cross
                : CustomCursors.CrossBan;
        }

        private void StartLabelMoving(TedTextFeature textFeature)
        {
            // A refused start leaves every field unset, so the tool stays idle.
            if (!CheckAndNotifyIfOutsideEditArea((MapPoint) textFeature.Geometry)) return;
            _selectedLabel = textFeature;
            _lastDefinitionPointPosition = (MapPoint) textFeature.Geometry;
            // During the move snapping targets vertices of snappable layers, which feeds the
            // snapped destination in Map_MouseMove.
            SnapManager.ChangeMode(SnapMode.Vertices, SnapLayersMode.SnappablesOnly, false);
            CreateOriginalPositionMarker(textFeature.BoundingRectangle, _lastDefinitionPointPosition);
            CreateCurrentPositionMarkers(textFeature.BoundingRectangle, _lastDefinitionPointPosition);
        }

        private void EndLabelMoving(MapPoint destination)
        {
            // When the destination is outside the edit area nothing is saved and the move stays
            // active with its markers, so another spot can be chosen.
            if (!CheckAndNotifyIfOutsideEditArea(destination)) return;
            CompleteUpdate(_selectedLabel, destination);
            ResetTool();
        }

        private void CreateCurrentPositionMarkers(ESRI.ArcGIS.Client.Geometry.Polygon labelEnvelope, MapPoint labelDefinitionPoint)
        {
            _currentPositionDefinitionPointMarker = new Graphic { Geometry = new MapPoint(labelDefinitionPoint.X, labelDefinitionPoint.Y), Symbol = new SimpleMarkerSymbol { Color = System.Windows.Media.Brushes.Gray, Angle = 45, Style = SimpleMarkerSymbol.SimpleMarkerStyle.Diamond } };
            // Cloned because RecalculateCurrentPositionMarkers shifts this envelope's vertices in
            // place; the label's own rectangle must stay put.
            _currentPositionEnvelopeMarker = new Graphic { Geometry  = Geometry.Clone(labelEnvelope), Symbol = new SimpleFillSymbol { BorderBrush = System.Windows.Media.Brushes.Gray, BorderThickness = 1 } };           
            MapControl.DrawingLayer.Graphics.Add(_currentPositionEnvelopeMarker);
            MapControl.DrawingLayer.Graphics.Add(_currentPositionDefinitionPointMarker);
        }

        private void CreateOriginalPositionMarker(ESRI.ArcGIS.Client.Geometry.Polygon labelEnvelope, MapPoint labelDefinitionPoint)
        {
            _originalPositionDefinitionPointMarker = new Graphic { Geometry = new MapPoint(labelDefinitionPoint.X, labelDefinitionPoint.Y), Symbol = new SimpleMarkerSymbol { Color = System.Windows.Media.Brushes.Yellow, Angle = 45, Style = SimpleMarkerSymbol.SimpleMarkerStyle.Diamond } };
            // Shares the label's own rectangle, which is never shifted, so this outline keeps
            // showing the starting place.
            _originalPositionEnvelopeMarker = new Graphic { Geometry = labelEnvelope, Symbol = new SimpleFillSymbol { BorderBrush = System.Windows.Media.Brushes.Magenta, BorderThickness = 2 } };
            MapControl.DrawingLayer.Graphics.Add(_originalPositionEnvelopeMarker);
            MapControl.DrawingLayer.Graphics.Add(_originalPositionDefinitionPointMarker);
        }

        private void MoveToDirection(Direction direction, double stepInMeters)
        {
            // Only one of the two deltas is non-zero: Left gives (−step, 0), Down gives (0,
            // −step).
            double deltaX = direction == Direction.Right
                ? stepInMeters
                : direction == Direction.Left ? -stepInMeters : 0;
            double deltaY = direction == Direction.Up
                ? stepInMeters
                : direction == Direction.Down ? -stepInMeters : 0;
            MapPoint destination = new MapPoint(_lastDefinitionPointPosition.X + deltaX,
                _lastDefinitionPointPosition.Y + deltaY);
            RecalculateCurrentPositionMarkers(destination);
        }

        private Direction? GetMovingDirection(Key key)
        {
            // The numpad keys form an inverted T: 5 up, 1 left, 2 down, 3 right.
            if (key == Key.NumPad1) return Direction.Left;
            if (key == Key.NumPad2) return Direction.Down;
            if (key == Key.NumPad3) return Direction.Right;
            if (key == Key.NumPad5) return Direction.Up;
            return null;
        }

        private void RecalculateCurrentPositionMarkers(MapPoint destination)
        {
            // For example, last position (100, 200) and destination (100.5, 199) give a shift of
            // (0.5, −1) applied to every envelope vertex.
            double deltaX = destination.X - _lastDefinitionPointPosition.X;
            double deltaY = destination.Y - _lastDefinitionPointPosition.Y;
            _currentPositionDefinitionPointMarker.Geometry = destination;
            // SelectMany flattens the vertex groups into one sequence; the vertices are changed in
            // place rather than the geometry being replaced.
            foreach (MapPoint envelopeVertex in EsriUtils.GetVertices(_currentPositionEnvelopeMarker.Geometry, false).SelectMany(x => x))
            {
                envelopeVertex.X += deltaX;
                envelopeVertex.Y += deltaY;
            }
            // Storing the destination makes the next delta relative to where the markers now are.
            _lastDefinitionPointPosition = destination;
        }

        private void ResetTool()
        {
            // The guard makes right-click, Escape and deactivation do nothing when no move is in
            // progress.
            if (_selectedLabel == null) return;
            MapControl.DrawingLayer.Graphics.Remove(_currentPositionDefinitionPointMarker);
            MapControl.DrawingLayer.Graphics.Remove(_currentPositionEnvelopeMarker);
            MapControl.DrawingLayer.Graphics.Remove(_originalPositionDefinitionPointMarker);
            MapControl.DrawingLayer.Graphics.Remove(_originalPositionEnvelopeMarker);
            SnapManager.ChangeMode(SnapMode.Texts, SnapLayersMode.EditablesOnly, false);
            _selectedLabel = null;
            _lastDefinitionPointPosition = null;
            _originalPositionDefinitionPointMarker = null;
            _originalPositionEnvelopeMarker = null;
            _currentPositionDefinitionPointMarker = null;
            _currentPositionEnvelopeMarker = null;
            _isMovingViaKeyboard = false;
        }

        private bool CheckAndNotifyIfOutsideEditArea(MapPoint definitionPoint)
        {
            // With no edit area set, every point is accepted.
            if (CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, definitionPoint))
            {
                // Yes also asks for the edit area to be shown; every answer refuses the point.
                if (_messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
                    Messenger.Default.Send(new MessengerMessages.ShowEditAreaMessage());
                return false;
            }
            return true;
        }
    }
}
