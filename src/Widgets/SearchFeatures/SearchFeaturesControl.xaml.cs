/*
 * Code-behind for a user control that only loads its XAML-declared content when constructed.
 */
using System.Windows.Controls;
using System.Windows;
using DevExpress.Xpf.Grid;
using Welnevel.Ted.Editor.Managers;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures
{
    /// <summary>
    /// Interaction logic for SearchFeaturesControl.xaml
    /// </summary>
    public partial class SearchFeaturesControl : UserControl
    {
        public SearchFeaturesControl()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
