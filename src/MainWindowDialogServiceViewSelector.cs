/*
 * Picks the main window's dialog view template from the kind of item being shown.
 */
using System.Windows;
using System.Windows.Controls;
using Welnevel.Ted.Editor.Widgets.Settings;

namespace Welnevel.Ted.Editor
{
    internal class MainWindowDialogServiceViewSelector : DataTemplateSelector
    {
        public DataTemplate SettingsTemplate { get; set; }
        public DataTemplate AboutTemplate { get; set; }
        

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item selects the About template.
            if (item == null)
            {
                return AboutTemplate;
            }
            else if (item is SettingsViewModel)
            {
                return SettingsTemplate;
            }

            // Any other item gets no template from this selector.
            return null;
        }
    }
}
