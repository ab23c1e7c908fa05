// Stand-in for DevExpress (WPF services), written from this program's calls.
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Core
{
    public class DXMessageBoxService : ServiceBase, IMessageBoxService
    {
        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var owner = AssociatedWindow;
            return owner != null
                ? MessageBox.Show(owner, messageBoxText, caption, button, icon)
                : MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }

    public static class DXSplashScreen
    {
        /// <summary>True while a splash screen is shown.</summary>
        public static bool IsActive { get; internal set; }
    }

    /// <summary>Shows ViewTemplate in a borderless, topmost window in the middle of the screen.</summary>
    public class DXSplashScreenService : ServiceBase, ISplashScreenService
    {
        private Window _window;

        public DataTemplate ViewTemplate { get; set; }

        public void ShowSplashScreen()
        {
            if (_window != null)
            {
                return;
            }
            _window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true,
                Content = ViewTemplate?.LoadContent(),
            };
            _window.Show();
            DXSplashScreen.IsActive = true;
        }

        public void HideSplashScreen()
        {
            _window?.Close();
            _window = null;
            DXSplashScreen.IsActive = false;
        }
    }
}
