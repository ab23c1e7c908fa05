/*
 * One-way WPF converter that maps a GeometryTypeEnum to its abbreviation string from the Messages
 * resources. Both text geometry types share one abbreviation, and any other value outside the
 * listed cases throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.TOC
{
    internal class GeometryTypeToStringAbbreviationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a GeometryTypeEnum throws InvalidCastException, and null throws
            // NullReferenceException when unboxed.
            var enumValue = (GeometryTypeEnum)value;
            switch (enumValue)
            {
                case GeometryTypeEnum.Point:
                    return Messages.GeometryTypeAbbreviation_Point;
                case GeometryTypeEnum.Line:
                    return Messages.GeometryTypeAbbreviation_Line;
                case GeometryTypeEnum.Polygon:
                    return Messages.GeometryTypeAbbreviation_Polygon;
                case GeometryTypeEnum.Primtext: // intentional fall-through
                case GeometryTypeEnum.Lintext:
                    return Messages.GeometryTypeAbbreviation_Text;
                case GeometryTypeEnum.Unknown:
                    return Messages.GeometryTypeAbbreviation_Unknown;
                // Any value not listed above throws, with the value's name in the message.
                default:
                    throw new NotSupportedException(string.Format("Unsupported conversion from GeometryTypeEnum '{0}' to string abbreviation!", enumValue));
            }
        }

        /// <summary>
        /// Binding only flows from source to target; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
