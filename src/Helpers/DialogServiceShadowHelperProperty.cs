/*
 * Defines a bool attached property for DXWindow whose change callback maps true to
 * BorderEffect.Default and false to BorderEffect.None, so setting it from XAML or code toggles the
 * window's border effect.
 */
namespace Welnevel.Ted.Editor.Helpers
{
    using DevExpress.Xpf.Core;
    using System.Windows;

    public class DialogServiceShadowHelperProperty
    {
        public static readonly DependencyProperty ShowShadowProperty =
            DependencyProperty.RegisterAttached(
                "ShowShadow", typeof(bool), typeof(DialogServiceShadowHelperProperty), new FrameworkPropertyMetadata(ShowShadowPropertyChanged));

        public static void SetShowShadow(DXWindow window, bool value)
        {
            window.SetValue(ShowShadowProperty, value);
        }

        public static bool GetShowShadow(DXWindow element)
        {
            return (bool)element.GetValue(ShowShadowProperty);
        }

        private static void ShowShadowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Objects other than DXWindow keep the stored value but show no visual change.
            var w = d as DXWindow;
            if (w != null)
            {
                w.BorderEffect = (bool)e.NewValue ? BorderEffect.Default : BorderEffect.None;
            }
        }
    }
}
