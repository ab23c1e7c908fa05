/*
 * Code-behind for the TOC user control; it holds no logic beyond loading the markup.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using NLog;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.TOC
{
    /// <summary>
    /// Interaction logic for TocControl.xaml
    /// </summary>
    public partial class TocControl : UserControl
    {
        public TocControl()
        {
            // Builds the elements declared in the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
