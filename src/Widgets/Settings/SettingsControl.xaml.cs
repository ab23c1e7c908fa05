using System.Windows;
using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.Settings
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// The XAML holds only an empty Grid, so this control renders nothing.
        /// </summary>
        public SettingsControl()
        {
            InitializeComponent();
        }
    }
}
