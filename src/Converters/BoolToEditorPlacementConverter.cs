/*
 * Maps a bound bool to an editor placement: true shows the editor in a popup and false gives no
 * editor placement.
 */
using System;
using DevExpress.Xpf.Editors;
using System.Windows.Data;

namespace Welnevel.Ted.Editor.Converters
{
	public class BoolToEditorPlacementConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (bool)value ? EditorPlacement.Popup : EditorPlacement.None;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any placement other than None, not only Popup, converts back to true.
			return (EditorPlacement)value != EditorPlacement.None;
		}
	}
}
