/*
 * Code-behind for the validation error list view; the constructor only loads the layout from the
 * matching XAML through InitializeComponent.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    /// <summary>
    /// Interaction logic for ValidationErrorListControl.xaml
    /// </summary>
    public partial class ValidationErrorListControl : UserControl
    {
        public ValidationErrorListControl()
        {
            InitializeComponent();
        }
    }
}
