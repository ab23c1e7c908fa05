/*
 * Shows the map coordinates under the mouse pointer, second in the left status bar area. Each
 * mouse move converts the pointer's screen position to map units with ScreenToMap and stores X and
 * Y rounded to two decimals. Leaving the map, or moving over it while it has no extent, sets both
 * to NaN, which hides the item and empties its text. Each coordinate setter notifies Content and
 * IsVisible as well, so bound views refresh together.
 */
using System;
using System.Windows.Input;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using WELNEVEL.Commons.FontIcons.UI.Icons;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;

namespace Welnevel.Ted.Editor.Widgets.StatusBar
{
    public class MapCoordsStatusBarItem : StatusBarItemViewModel
    {
        private readonly Map _map;

        public MapCoordsStatusBarItem(IMapControl mapControl) : base(StatusBarPosition.Left, 1)
        {
            // NaN stands for "no position", so the item starts hidden until the first mouse move
            // over a map with an extent.
            X = double.NaN;
            Y = double.NaN;

            _map = mapControl.Map;
            _map.MouseMove += _map_MouseMove;
            _map.MouseLeave += _map_MouseLeave;
        }

        private void _map_MouseMove(object sender, MouseEventArgs e)
        {
            // With no extent yet, the coordinates are reset rather than converted.
            if (_map.Extent != null)
            {
                var pos = e.GetPosition(_map);
                var mapPoint = _map.ScreenToMap(pos);
                X = Math.Round(mapPoint.X,2);
                Y = Math.Round(mapPoint.Y,2);
            }
            else
            {
                X = double.NaN;
                Y = double.NaN;
            }
        }

        private void _map_MouseLeave(object sender, MouseEventArgs e)
        {
            X = double.NaN;
            Y = double.NaN;
        }

        private double _x;
        private double X
        {
            get { return _x; }
            set {
                _x = value;
                RaisePropertiesChanged(() => X, () => Content, () => IsVisible);
            }
        }

        private double _y;
        private double Y
        {
            get { return _y; }
            set
            {
                _y = value; 
                RaisePropertiesChanged(() => Y, () => Content, () => IsVisible);
            }
        }

        public override bool IsVisible => !(double.IsNaN(X) || double.IsNaN(Y));

        public override string Content
        {
            get
            {
                if (double.IsNaN(X) || double.IsNaN(Y))
                {
                    return null;
                }

                // The axes are swapped and both are negated: map X=100.5 and Y=-200.25 are shown
                // as "X: 200.25 Y: -100.50", with separators following the current culture.
                return string.Format("X: {0:n2} Y: {1:n2}", -Y, -X);
            }
        }
    }
}
