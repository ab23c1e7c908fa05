/*
 * Maps a bound bool to a chart animation mode and back: true animates the chart when its data
 * changes, and false turns animation off.
 */
using System;
using DevExpress.Xpf.Charts;
using System.Windows.Data;

namespace Welnevel.Ted.Editor.Converters
{
	public class BoolToChartAnimationModeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (bool)value ? ChartAnimationMode.OnDataChanged : ChartAnimationMode.None;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any mode other than None converts back to true.
			return (ChartAnimationMode)value != ChartAnimationMode.None;
		}
	}
}
