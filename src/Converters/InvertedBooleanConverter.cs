/*
 * Negates a bool in both directions, so one converter serves two-way bindings such as binding an
 * enabled flag to a busy flag.
 */
using System;
using System.Windows.Data;

namespace Welnevel.Ted.Editor.Converters
{
	public class InvertedBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or non-bool value gives false here instead of throwing.
			bool? valueIsBool = value as bool?;
			if (valueIsBool.HasValue)
			{
				return !valueIsBool.Value;
			}
			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool? valueIsBool = value as bool?;
			if (valueIsBool.HasValue)
			{
				return !valueIsBool.Value;
			}
			return false;
		}
	}
}
