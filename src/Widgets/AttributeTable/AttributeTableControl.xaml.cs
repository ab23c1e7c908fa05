/*
 * Code-behind of a WPF user control whose constructor only loads the content defined in its XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.AttributeTable
{
    /// <summary>
    /// Interaction logic for AttributeTableControl.xaml
    /// </summary>
    public partial class AttributeTableControl : UserControl
    {
        public AttributeTableControl()
        {
            InitializeComponent();
        }
    }
}
