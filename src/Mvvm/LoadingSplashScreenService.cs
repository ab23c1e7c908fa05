/*
 * A DevExpress splash screen service with a bindable switch, false by default. When the switch is
 * set, the service shows its splash screen as soon as it is attached, unless a DXSplashScreen is
 * already active.
 */
using DevExpress.Mvvm;
using System.Windows;
using DevExpress.Xpf.Core;

namespace Welnevel.Ted.Editor.Mvvm
{
    public class LoadingSplashScreenService : DXSplashScreenService
    {
        public static readonly DependencyProperty CreateSplashScreenOnLoadingProperty =
            DependencyProperty.Register("CreateSplashScreenOnLoading", typeof(bool), typeof(LoadingSplashScreenService), new PropertyMetadata(false));

        public bool CreateSplashScreenOnLoading
        {
            get { return (bool)GetValue(CreateSplashScreenOnLoadingProperty); }
            set { SetValue(CreateSplashScreenOnLoadingProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (CreateSplashScreenOnLoading && !DXSplashScreen.IsActive)
            {
                this.ShowSplashScreen();
            }
        }
    }
}
