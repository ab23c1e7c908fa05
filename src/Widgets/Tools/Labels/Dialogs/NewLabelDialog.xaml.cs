using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.Tools.Labels.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для NewLabelDialog.xaml
    /// </summary>
    public partial class NewLabelDialog
    {
        private NewLabelModel Label { get; set; }

        private int _shownErrors;

        public NewLabelDialog(NewLabelModel label)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // A null model is replaced by an empty one, so the bindings always have a data
            // context.
            if (label == null) label = new NewLabelModel(Enumerable.Empty<string>());
            Label = label;
            // Attached before the bindings see the model, so that the errors they show at once
            // are counted too.
            Validation.AddErrorHandler(ValidationContainer, ValidationContainer_OnError);
            DataContext = Label;
            // The text box gets focus so typing can start straight away; Enter and Esc map to OK
            // and Cancel in the XAML.
            CbxText.Focus();
        }

        /// <summary>
        /// OK, and with it Enter, stays disabled while one of the dialog's values shows its error.
        /// </summary>
        private void ValidationContainer_OnError(object sender, ValidationErrorEventArgs e)
        {
            _shownErrors += e.Action == ValidationErrorEventAction.Added ? 1 : -1;
            OkButton.IsEnabled = _shownErrors == 0;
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
