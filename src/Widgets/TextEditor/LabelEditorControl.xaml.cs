/*
 * Code-behind whose constructor only loads the control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.TextEditor
{
    /// <summary>
    /// Interaction logic for LabelEditorControl.xaml
    /// </summary>
    public partial class LabelEditorControl : UserControl
    {
        public LabelEditorControl()
        {
            InitializeComponent();
        }
    }
}
