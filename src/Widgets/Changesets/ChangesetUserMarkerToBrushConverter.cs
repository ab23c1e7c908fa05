/*
 * Converts a nullable ChangesetUserMarker into the brush used to colour a changeset's marker. Each
 * of the six markers maps to one brush that is built once per converter instance and reused for
 * every row, and a missing marker gives a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Core.ConditionalFormatting;
using Welnevel.Ted.Editor.Settings;

namespace Welnevel.Ted.Editor.Widgets.Changesets
{
    public class ChangesetUserMarkerToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Red, green and brown are built from explicit RGB values; blue, orange and black use
        /// named WPF colours.
        /// </summary>
        private readonly SolidColorBrush _redBrush;
        private readonly SolidColorBrush _greenBrush;
        private readonly SolidColorBrush _blueBrush;
        private readonly SolidColorBrush _orangeBrush;
        private readonly SolidColorBrush _brownBrush;
        private readonly SolidColorBrush _blackBrush;

        public ChangesetUserMarkerToBrushConverter()
        {
            _redBrush = new SolidColorBrush(Color.FromRgb(229, 20, 0));
            _greenBrush = new SolidColorBrush(Color.FromRgb(96, 169, 23));
            _blueBrush = new SolidColorBrush(Colors.RoyalBlue);
            _orangeBrush = new SolidColorBrush(Colors.DarkOrange);
            _brownBrush = new SolidColorBrush(Color.FromRgb(160, 82, 45));
            _blackBrush = new SolidColorBrush(Colors.Black);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast gives null both for a null value and for any value that is not a
            // ChangesetUserMarker, so both are drawn transparent.
            var marker = value as ChangesetUserMarker?;

            if (!marker.HasValue)
            {
                return Brushes.Transparent;
            }

            if (marker.HasValue)
            {
                switch (marker.Value)
                {
                    case ChangesetUserMarker.Marker1:
                        return _redBrush;
                    case ChangesetUserMarker.Marker2:
                        return _orangeBrush;
                    case ChangesetUserMarker.Marker3:
                        return _greenBrush;
                    case ChangesetUserMarker.Marker4:
                        return _blueBrush;
                    case ChangesetUserMarker.Marker5:
                        return _brownBrush;
                    case ChangesetUserMarker.Marker6:
                        return _blackBrush;
                }
            }

            // Reached only for an enum value outside Marker1 to Marker6, such as an integer cast
            // to the enum type.
            throw new NotSupportedException(string.Format("Unsupported ChangesetUserMarker to Color conversion! ChangesetUserMarker='{0}'", marker));
        }      

        /// <summary>
        /// Bindings that use this converter must be one-way, because converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
