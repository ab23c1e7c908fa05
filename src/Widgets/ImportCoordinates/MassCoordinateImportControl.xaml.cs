using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.ImportCoordinates
{
    /// <summary>
    /// Control pro import souřadnic z textu.
    /// </summary>
    public partial class MassCoordinateImportControl : UserControl
    {
        public MassCoordinateImportControl()
        {
            InitializeComponent();
        }
    }
}
