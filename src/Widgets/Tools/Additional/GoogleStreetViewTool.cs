/*
 * Lets the user click a map point and opens Google Street View at that spot through the shell.
 * Activation switches the map cursor to a cross and subscribes to map clicks, and deactivation
 * undoes both. Each click projects the point to WGS84 through the geometry service and writes the
 * coordinates into the URL template before launching it. Any failure in projecting or launching is
 * logged and shown to the user as a warning.
 */
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Geometry;
using static ESRI.ArcGIS.Client.Map;
using NLog;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using DevExpress.Mvvm;
using System;
using MouseEventArgs = ESRI.ArcGIS.Client.Map.MouseEventArgs;

namespace Welnevel.Ted.Editor.Widgets.Tools.Additional
{
	/// <summary>
	/// Represents tool, which enable call to Google Street View web site via URL GET call.
	/// </summary>
	public class GoogleStreetViewTool : RibbonToolBase
	{
		#region Private fields

		private readonly IMapControl _mapControl;
		private readonly IGeometryService _geometryService;
		private readonly Func<IMessageBoxService> _messageBoxServiceFactory;
		private readonly IFormatProvider _coordinateFormatter;

		/// <summary>
		/// The projected Y fills the first placeholder and X the second.
		/// </summary>
		private const string GoogleStreetViewURL = "http://maps.google.com/maps?q=&layer=c&cbll={0},{1}&cbp=11,0,0,0,0";

		#endregion
		#region Constructors

		public GoogleStreetViewTool(IProjectManager projectManager, IMapControl mapControl, IGeometryService geometryService,Func<IMessageBoxService> messageBoxServiceFactory)
			: base(projectManager, Messages.GoogleStreetView, RibbonPosition.MapControling, 99, ApplicationIcons.GoogleStreetViewIcon)
		{
			_mapControl = mapControl;
			_geometryService = geometryService;
			_messageBoxServiceFactory = messageBoxServiceFactory;
			// A fixed en-US culture keeps a dot as the decimal separator. Otherwise a value such
			// as 50.08 could be written as 50,08, which would break the comma-separated coordinate
			// pair in the URL.
			_coordinateFormatter = new CultureInfo("en-US");
		}

		#endregion
		#region Override methods

		protected override void ActivateCore()
		{
			_mapControl.Map.Cursor = CustomCursors.Cross;
			_mapControl.Map.MouseClick += Map_MouseClick;
		}

		protected override void DeactivateCore()
		{
			_mapControl.Map.MouseClick -= Map_MouseClick;
			_mapControl.Map.Cursor = Cursors.Arrow;
		}

		#endregion
		#region Event handlers

		/// <summary>
		/// This handler is async void, so errors must not escape it; CallGoogleStreetView catches
		/// them itself.
		/// </summary>
		private async void Map_MouseClick(object sender, MouseEventArgs e)
		{
			await CallGoogleStreetView(e.MapPoint);
		}

		private async Task CallGoogleStreetView(MapPoint point)
		{
			try
			{
				var destination = await _geometryService.ProjectPointFromSJTSKToWGS84Async(point);

				// UseShellExecute makes the operating system open the URL with its registered
				// handler instead of treating it as an executable path.
				Process.Start(new ProcessStartInfo(string.Format(GoogleStreetViewURL, destination.Y.ToString(_coordinateFormatter), destination.X.ToString(_coordinateFormatter))) { UseShellExecute = true });
			}
			catch(System.Exception ex)
			{
				NLog.LogManager.GetCurrentClassLogger().ErrorException(Messages.M128, ex);
				_messageBoxServiceFactory().Show(Messages.M128, Messages.AttentionExclamation, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		#endregion
	}
}
