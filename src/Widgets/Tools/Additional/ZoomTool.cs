/*
 * Provides the map navigation ribbon commands: zoom in and out, zoom to the changeset extent, show
 * or hide the edit-area outline, and Back and Forward through earlier map extents. While a project
 * is open, each extent change pushes the previous extent onto an undo stack, and Back and Forward
 * move extents between the undo and redo stacks. A shared lock flag keeps extent changes out of
 * the history while no project is open and while Back or Forward is zooming. Closing a project
 * hides the outline and clears the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using static ESRI.ArcGIS.Client.Map;
using ESRI.ArcGIS.Client.Symbols;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Base;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Widgets.Tools.Additional
{
	public class ZoomTool : RibbonWidgetBase
	{
		#region Private fields

		private readonly IProjectManager _projectManager;
		private readonly IMapControl _mapControl;
		
		/// <summary>
		/// This command is created once, unlike the commands in GetRibbonCommands, so ShowEditArea
		/// and HideEditArea can keep its IsActive state in sync.
		/// </summary>
		private readonly RibbonCommandViewModel _toggleEditAreaCommand;

		private readonly SimpleFillSymbol _editAreaSymbol;
		private Graphic _editAreaGraphic;

		private readonly ObservableStack<Envelope> _undoMapExtentStack;
		private readonly ObservableStack<Envelope> _redoMapExtentStack;
		/// <summary>
		/// True while no project is open and during Back and Forward zooms. While it is set, extent
		/// changes are not recorded and Back and Forward do nothing.
		/// </summary>
		private bool _extentHistoryLock;
		/// <summary>
		/// Stays false until the first extent change after a project opens. That change is consumed
		/// without being recorded, so it never becomes a Back step.
		/// </summary>
		private bool _projectExtentInitialized;

		#endregion
		#region Constructors

		public ZoomTool(IMapControl mapControl, IProjectManager projectManager)
		{
			_mapControl = mapControl;
			_mapControl.Map.ExtentChanged += Map_ExtentChanged;

			_projectManager = projectManager;
			_projectManager.ProjectOpened += _projectManager_ProjectOpened;
			_projectManager.ProjectClosing += _projectManager_ProjectClosing;
			
			_toggleEditAreaCommand = CreateRibbonCommand(RibbonPosition.MapControling, 70, Messages.EditArea, ToggleEditArea, CanShowEditArea, ApplicationIcons.ShowEditAreaIcon);

			_editAreaSymbol = new SimpleFillSymbol
			{
				BorderBrush = new SolidColorBrush(Colors.Magenta),
				BorderThickness = 2,
				Fill = new SolidColorBrush(Colors.Magenta) { Opacity = 0.05 }
			};

			Messenger.Default.Register<ShowEditAreaMessage>(this, m =>
			{
				ShowEditArea();
			});

			_undoMapExtentStack = new ObservableStack<Envelope>();
			_redoMapExtentStack = new ObservableStack<Envelope>();
			_extentHistoryLock = true;
		}
		#endregion
		#region Event handlers

		private void _projectManager_ProjectOpened(object sender, ProjectOpenedEventArgs e)
		{
			_extentHistoryLock = false;
		}

		private void _projectManager_ProjectClosing(object sender, EventArgs e)
		{
			HideEditArea();

			_extentHistoryLock = true;
			_projectExtentInitialized = false;
			_undoMapExtentStack.Clear();
			_redoMapExtentStack.Clear();
		}

		private void Map_ExtentChanged(object sender, ExtentEventArgs e)
		{
			// A null OldExtent leaves no previous extent to return to, so nothing is pushed.
			if (_extentHistoryLock || e.OldExtent == null)
				return;

			if (!_projectExtentInitialized)
			{
				_projectExtentInitialized = true;
				return;
			}

			var prevEmpty = !_undoMapExtentStack.Any();
			_undoMapExtentStack.Push(e.OldExtent);

			// Only the change from an empty to a non-empty undo stack can flip the Back command's
			// CanExecute result, so a re-query is requested only then.
			if (prevEmpty)
				CommandManager.InvalidateRequerySuggested();
		}

		#endregion
		#region Private methods

		private void ToggleEditArea()
		{
			if (_editAreaGraphic == null)
				ShowEditArea();
			else
				HideEditArea();
		}

		private void ShowEditArea()
		{
			if (_editAreaGraphic != null)
				return;

			_editAreaGraphic = new Graphic
			{
				Geometry = _projectManager.CurrentProject.EditArea,
				Symbol = _editAreaSymbol
			};

			_mapControl.DrawingLayer.Graphics.Add(_editAreaGraphic);
			_toggleEditAreaCommand.IsActive = true;
		}

		private void HideEditArea()
		{
			_mapControl.DrawingLayer.Graphics.Remove(_editAreaGraphic);
			_editAreaGraphic = null;
			_toggleEditAreaCommand.IsActive = false;
		}

		private bool CanZoom()
		{
			return _projectManager.IsProjectOpened;
		}

		private bool CanShowEditArea()
		{
			return CanZoom() && _projectManager.CurrentProject.EditArea != null;
		}

		private void ZoomToChangeset()
		{
			Envelope targetEnvelope = _projectManager.CurrentProject.EditArea != null
				? _projectManager.CurrentProject.EditArea.Extent
				: _projectManager.CurrentProject.Extent;
			_mapControl.ZoomToAsync(targetEnvelope, true);
		}

		private async void UndoMapExtentChange()
		{
			if (!_undoMapExtentStack.Any() || _extentHistoryLock)
				return;

			// The lock is set before zooming so that the ExtentChanged raised by this zoom is not
			// pushed back onto the undo stack.
			_extentHistoryLock = true;
			
			// The current extent goes to redo so Forward can return here. Example: undo holds [A,
			// B] and the map shows C; afterwards undo holds [A], redo holds [C], and the map shows
			// B.
			_redoMapExtentStack.Push(_mapControl.Map.Extent);
			await _mapControl.ZoomToAsync(_undoMapExtentStack.Pop(), false);

			// Keeps the lock for another 100 ms after the zoom finishes, so extent change events
			// arriving in that window are ignored as well.
			await Task.Delay(TimeSpan.FromMilliseconds(100));
			_extentHistoryLock = false;
		}

		private async void RedoMapExtentChange()
		{
			if (!_redoMapExtentStack.Any() || _extentHistoryLock)
				return;

			_extentHistoryLock = true;

			// Mirrors UndoMapExtentChange: the current extent moves onto the undo stack and the
			// map zooms to the most recent redo entry.
			_undoMapExtentStack.Push(_mapControl.Map.Extent);
			await _mapControl.ZoomToAsync(_redoMapExtentStack.Pop(), false);

			await Task.Delay(TimeSpan.FromMilliseconds(100));
			_extentHistoryLock = false;
		}

		#endregion
		#region Overriden public methods
		
		public override IEnumerable<RibbonCommandViewModel> GetRibbonCommands()
		{
			// Each enumeration yields new Back, Forward, zoom and changeset commands. Back and
			// Forward are enabled only while their stacks are non-empty.
			yield return CreateRibbonCommand(RibbonPosition.MapControling, 40, Messages.Back, UndoMapExtentChange, () => _undoMapExtentStack.Any(), ApplicationIcons.UndoExtentChangeIcon);
			yield return CreateRibbonCommand(RibbonPosition.MapControling, 41, Messages.Forward, RedoMapExtentChange, () => _redoMapExtentStack.Any(), ApplicationIcons.RedoExtentChangeIcon);

			// A zoom factor of 2 magnifies the map, and 0.5 zooms out by the same ratio.
			yield return CreateRibbonCommand(RibbonPosition.MapControling, 50, Messages.ZoomIn, () => { _mapControl.Map.Zoom(2); }, CanZoom, ApplicationIcons.ZoomInIcon);
			yield return CreateRibbonCommand(RibbonPosition.MapControling, 51, Messages.ZoomOut, () => { _mapControl.Map.Zoom(0.5); }, CanZoom, ApplicationIcons.ZoomOutIcon);
			
			yield return CreateRibbonCommand(RibbonPosition.MapControling, 60, Messages.ZoomToChangesetExtent, ZoomToChangeset, CanZoom, ApplicationIcons.ZoomToChangesetExtentIcon);
			yield return _toggleEditAreaCommand;
		}

		#endregion
	}
}
