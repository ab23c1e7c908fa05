/*
 * Shows the current map scale as "1:N", first in the left status bar area. The scale is read from
 * the map on every extent change and when a project opens. It is set to NaN when a project is
 * closing, which hides the item and clears its text.
 */
using System.Windows.Threading;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;

namespace Welnevel.Ted.Editor.Widgets.StatusBar
{
    public class MapScaleStatusBarItem : StatusBarItemViewModel
    {
        private readonly Map _map;

        public MapScaleStatusBarItem(IMapControl mapControl, IProjectManager projectManager) : base(StatusBarPosition.Left, 0)
        {
            
            // These lambdas read _map only when the events fire, and by then it has been assigned
            // below.
            projectManager.ProjectOpened += (s, e) =>
            {
                Scale = _map.Scale;
            };

            projectManager.ProjectClosing += (s, e) =>
            {
                Scale = double.NaN;
            };

            _map = mapControl.Map;
            _map.ExtentChanged += _map_ExtentChanged;
            Scale = double.NaN;
        }

        private void _map_ExtentChanged(object sender, ExtentEventArgs e)
        {
            Scale = _map.Scale;
        }

        private double _scale;
        private double Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
                RaisePropertiesChanged(() => Scale,() => Content, () => IsVisible);
            }
        }

        public override bool IsVisible => !double.IsNaN(Scale);

        public override string Content
        {
            get
            {
                if (double.IsNaN(Scale))
                {
                    return null;
                }

                // The n0 format rounds to a whole number with group separators, e.g. 2500.4 gives
                // "1:2,500" in an English culture.
                return string.Format("1:{0:n0}", Scale);
            }
        }
    }
}
