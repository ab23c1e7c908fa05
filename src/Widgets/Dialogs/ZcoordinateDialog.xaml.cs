/*
 * Asks the user for a Z value in an overlay centred on the cursor; if the "Is3D" setting is off it
 * returns 0 at once. ShowDialog adds the overlay, lays it out, shows it with an optional initial
 * value, then polls every 50 ms until SetResult stores a value or the token is cancelled. It then
 * removes the overlay and returns the value or throws TaskCanceledException. There is no cancel
 * button, and Escape in the editor is marked handled without storing a value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Widgets.Dialogs
{
    /// <summary>
    /// Interaction logic for ZcoordinateDialog.xaml
    /// </summary>
    public partial class ZcoordinateDialog
    {
        private static readonly bool FillZCoordinate;
        static ZcoordinateDialog()
        {
            FillZCoordinate = ConfigurationHelper.GetBool("Is3D");
        }
        /// <summary>
        /// null means the dialog is still waiting; any stored value ends the polling loop.
        /// </summary>
        private double? _result;

        private ZcoordinateDialog()
        {
            InitializeComponent();

            RootBorder.Visibility = Visibility.Hidden;
            BtnOk.Click += BtnOk_Click;

            // Starts as decimal 0; Show replaces it when an initial value is supplied.
            BtnEditCoordinate.EditValue = 0M;
            BtnEditCoordinate.PreviewKeyDown += BtnEditCoordinate_PreviewKeyDown;
        }
        public static async Task<double> ShowDialog(IMapControl mapControl, System.Windows.Point cursorPosition, double? initialValue, CancellationToken cancellationToken)
        {
            if (!FillZCoordinate)
            {
                return 0;
            }

            ZcoordinateDialog dialog = new ZcoordinateDialog();
            mapControl.AddMapOverlay(dialog);
            mapControl.Map.UpdateLayout();
            dialog.Show(mapControl, cursorPosition, initialValue);

            // The loop leaves only through SetResult or cancellation, so the user must confirm
            // some value.
            while (dialog._result == null && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(50);
            }

            mapControl.RemoveMapOverlay(dialog);

            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException("Retrieving of Z-coordinate was interrupted!");
            }

            return dialog._result.Value;
        }

        /// <summary>
        /// Return commits only when the editor holds a value. Return and Escape are marked handled
        /// in every case.
        /// </summary>
        private void BtnEditCoordinate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && BtnEditCoordinate.EditValue != null)
            {
                SetResult(BtnEditCoordinate.EditValue);
            }

            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                e.Handled = true;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            SetResult(BtnEditCoordinate.EditValue);
        }

        /// <summary>
        /// Focusing the editor and selecting its text lets the first keystroke replace the shown
        /// value.
        /// </summary>
        private void Show(IMapControl mapControl, System.Windows.Point cursorPosition, double? initialValue)
        {
            RootBorder.Margin = GetStartupPosition(mapControl, cursorPosition);
            RootBorder.Visibility = Visibility.Visible;

            if (initialValue != null)
            {
                BtnEditCoordinate.EditValue = initialValue;
            }

            BtnEditCoordinate.Focus();
            BtnEditCoordinate.SelectAll();
        }

        /// <summary>
        /// Centres the popup on the cursor, then pushes it inward to keep 10 px from each map edge.
        /// Example: map height 600, popup height 100, cursor Y 580 gives top 530; 630 &gt; 590, so
        /// top becomes 490.
        /// </summary>
        private Thickness GetStartupPosition(IMapControl mapControl, System.Windows.Point cursorPosition)
        {
            double left = cursorPosition.X - RootBorder.ActualWidth / 2;
            double top = cursorPosition.Y - RootBorder.ActualHeight / 2;

            if (left + RootBorder.ActualWidth > mapControl.Map.ActualWidth - 10)
            {
                left = mapControl.Map.ActualWidth - RootBorder.ActualWidth - 10;
            }

            if (left < 10)
            {
                left = 10;
            }

            if (top + RootBorder.ActualHeight > mapControl.Map.ActualHeight - 10)
            {
                top = mapControl.Map.ActualHeight - RootBorder.ActualHeight - 10;
            }

            if (top < 10)
            {
                top = 10;
            }

            return new Thickness(left, top, RootBorder.Margin.Right, RootBorder.Margin.Bottom);
        }

        private void SetResult(object z)
        {
            double dz = Convert.ToDouble(z);
            _result = double.IsNaN(dz) ? 0 : Math.Round(dz, 2);
        }
    }
}
