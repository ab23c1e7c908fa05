/*
 * Attached properties that expose a grid column's rendered width as a settable Width value.
 * Turning IsEnabled on hooks a listener on the column's ActualWidth, which copies each new actual
 * width into the attached Width. Any change to the attached Width is then pushed into the column's
 * own Width.
 */
namespace Welnevel.Ted.Editor.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    using DevExpress.Xpf.Grid;

    public class ColumnWidthHelperProperty
    {
        public static void SetIsEnabled(TreeListColumn element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsEnabled(TreeListColumn element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        private static void IsEnabledPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var column = (TreeListColumn)source;
            // The current actual width is captured at once on every change of IsEnabled, whether
            // listening starts or stops.
            column.SetCurrentValue(WidthProperty, column.ActualWidth);

            // Any earlier handler is removed first; one is added back only when IsEnabled is true.
            var descriptor = DependencyPropertyDescriptor
                .FromProperty(BaseColumn.ActualWidthProperty, typeof(TreeListColumn));
            descriptor.RemoveValueChanged(column, ActualWidthChanged);
            if ((bool)e.NewValue)
            {
                descriptor.AddValueChanged(column, ActualWidthChanged);
            }
        }

        private static void ActualWidthChanged(object sender, EventArgs args)
        {
            var column = (TreeListColumn)sender;
            // SetCurrentValue changes the value without replacing a binding set on the attached
            // Width, so a bound source keeps receiving updates.
            column.SetCurrentValue(WidthProperty, column.ActualWidth);
        }

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(ColumnWidthHelperProperty),
                new FrameworkPropertyMetadata(IsEnabledPropertyChanged));

        public static void SetWidth(TreeListColumn element, double value)
        {
            element.SetValue(WidthProperty, value);
        }

        public static double GetWidth(TreeListColumn element)
        {
            return (double)element.GetValue(WidthProperty);
        }

        private static void WidthPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var column = (TreeListColumn)source;
            // Runs only when the attached value changes; its default is 0, so a column that never
            // gets a Width is left alone.
            column.Width = (double)e.NewValue;
        }

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached(
                "Width",
                typeof(double),
                typeof(ColumnWidthHelperProperty),
                new FrameworkPropertyMetadata(WidthPropertyChanged));
    }
}
