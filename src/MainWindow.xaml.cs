/*
 * Ribbon-styled main window whose code-behind only loads its XAML.
 */
using DevExpress.Xpf.Ribbon;

namespace Welnevel.Ted.Editor
{
    public partial class MainWindow : DXRibbonWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
