/*
 * Converts a bool to the library's three-state DefaultBoolean and back, so plain bool flags can
 * bind to properties of that type.
 */
using DevExpress.Utils;
using System;
using System.Windows.Data;

namespace Welnevel.Ted.Editor.Converters
{
	public class BoolToDefaultBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (bool)value ? DefaultBoolean.True : DefaultBoolean.False;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only True converts back to true; False and Default both give false.
			return (DefaultBoolean)value == DefaultBoolean.True;
		}
	}
}
