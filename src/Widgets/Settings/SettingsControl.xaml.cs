/*
 * Code-behind for the settings user control; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.Settings
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        public SettingsControl()
        {
            InitializeComponent();
        }
    }
}
