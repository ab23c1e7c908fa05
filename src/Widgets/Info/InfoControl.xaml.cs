/*
 * Code-behind for the info tool's WPF view. The constructor only calls InitializeComponent, which
 * loads the XAML half of this partial class and wires its named elements, so those elements exist
 * once construction returns.
 */
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Ribbon.Customization;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Widgets.AttributeTable;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.TOC;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using MouseEventArgs = ESRI.ArcGIS.Client.Map.MouseEventArgs;

namespace Welnevel.Ted.Editor.Widgets.Info
{
    public partial class InfoControl
    {
        public InfoControl()
        {
            InitializeComponent();
        }
    }
}
