/*
 * Shows an About view whose static Version text is built once from the executing assembly's
 * version.
 */
using System.Reflection;
using System.Windows.Controls;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Widgets.About
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>
    public partial class AboutControl : UserControl
    {
        static AboutControl()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Version = string.Format("{0}.{1}.{2} ({4} {3})",
                version.Major, version.Minor, version.Build, version.Revision,Messages.Revision.ToLower());
        }

        public AboutControl()
        {
            InitializeComponent();
        }

        public static string Version { get; private set; }
    }
}
