/*
 * One-way converter that shows the geometry-type abbreviation only for layers that initialized and
 * are not service layers. It returns Collapsed for null, for values that are not a
 * TocLayerViewModel, for failed initialization and for service layers, and Visible otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.TOC
{
    internal class TocLayerToGeometryTypeAbbreviationVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values of any other type become null here and so are collapsed, with no exception.
            var tocLayer = value as TocLayerViewModel;
            if (tocLayer == null ||
                tocLayer.InitializationFailed ||
                tocLayer.IsForServiceLayer)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; converting back throws.
            throw new NotImplementedException();
        }
    }
}
