using System.Linq;
using System.Windows;

namespace Welnevel.Ted.Editor.Widgets.Tools.Labels.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для NewLabelDialog.xaml
    /// </summary>
    public partial class NewLabelDialog
    {
        private NewLabelModel Label { get; set; }

        public NewLabelDialog(NewLabelModel label)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // A null model is replaced by an empty one, so the bindings always have a data
            // context.
            if (label == null) label = new NewLabelModel(Enumerable.Empty<string>());
            Label = label;
            DataContext = Label;
            // The text box gets focus so typing can start straight away; Enter and Esc map to OK
            // and Cancel in the XAML.
            CbxText.Focus();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
