/*
 * Lets the user choose one snap vertex when several are available. If the "Is3D" setting is off,
 * ShowDialog returns the first snap pair's vertex without showing anything. Otherwise it lists
 * every vertex of every snap pair in a grid overlay placed near the cursor, then polls every 50 ms
 * until a choice is made or the token is cancelled. Moving the grid selection passes the row's
 * Index to the snap manager. OK, Return, a double-click or a digit key picks a row; N, Escape or
 * Cancel picks none. Each choice goes through SetResult, which fills the two fields the polling
 * loop reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Controls.Grid;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

namespace Welnevel.Ted.Editor.Widgets.Dialogs
{
    /// <summary>
    /// Interaction logic for PointPickerDialog.xaml
    /// </summary>
    public partial class PointPickerDialog
    {
        /// <summary>
        /// Read once from configuration by the static constructor. When false, ShowDialog returns
        /// the first snap vertex and never builds the dialog.
        /// </summary>
        private static readonly bool FillZCoordinate;
        static PointPickerDialog()
        {
            FillZCoordinate = ConfigurationHelper.GetBool("Is3D");
        }
        private readonly ISnapManager _snapManager;

        /// <summary>
        /// Set by SetResult together with _processed; it stays null when the user declines to pick.
        /// </summary>
        private MapPoint _result;
        /// <summary>
        /// ShowDialog polls this flag; once it is true the overlay is removed and _result is
        /// returned.
        /// </summary>
        private bool _processed;

        /// <summary>
        /// Private, so it is only built by ShowDialog, after the empty-input check.
        /// </summary>
        private PointPickerDialog(ISnapManager snapManager, IList<SnapPair> snapPairs)
        {
            InitializeComponent();

            _snapManager = snapManager;

            GridSnapPoints.SelectedItemChanged += GridSnapPoints_SelectedItemChanged;
            GridSnapPoints.MouseDoubleClick += GridSnapPoints_MouseDoubleClick;
            GridSnapPoints.PreviewKeyDown += GridSnapPoints_PreviewKeyDown;

            BtnOk.Click += BtnOk_Click;
            BtnCancel.Click += BtnCancel_Click;

            // The counter runs across all snap pairs, so every row gets a distinct Index. For
            // example, pairs with 3 and 2 vertices give rows 0 to 4. This Index is what the
            // selection handler passes to SelectSnapVertexByIndex.
            int counter = 0;
            List<PointGridModel> points = new List<PointGridModel>();
            foreach (SnapPair snapPair in snapPairs)
            {
                points.AddRange(snapPair.GetAllVertices().Select(x => new PointGridModel(counter++, x, snapPair.Feature)));
            }

            GridSnapPoints.ItemsSource = points;

            // Kept hidden until Show has computed its position, so it never appears at the default
            // place.
            RootBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the chosen vertex, or null when nothing is chosen or there are no snap pairs.
        /// Throws TaskCanceledException when the token is cancelled.
        /// </summary>
        public static async Task<MapPoint> ShowDialog(IMapControl mapControl, ISnapManager snapManager, System.Windows.Point cursorPosition,
          IEnumerable<SnapPair> snapPairs, CancellationToken cancellationToken)
        {
            // Materialised once so the sequence can be indexed and is not enumerated several
            // times.
            IList<SnapPair> snaps = snapPairs as IList<SnapPair> ?? snapPairs.ToList();
            if (!FillZCoordinate)
            {
                return snaps.Any() ? snaps[0].SnapVertex : null;
            }

            if (!snaps.Any())
            {
                return null;
            }

            PointPickerDialog dialog = new PointPickerDialog(snapManager, snaps);
            mapControl.AddMapOverlay(dialog);
            // Forces layout so the overlay's ActualWidth and ActualHeight are measured before
            // GetStartupPosition reads them.
            mapControl.Map.UpdateLayout();
            dialog.Show(mapControl, cursorPosition);

            // Polls instead of awaiting an event. Any of the handlers ends the loop by setting
            // _processed.
            while (!dialog._processed && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(50);
            }

            // The overlay is removed before the cancellation check, so it does not stay on the map
            // when the exception is thrown.
            mapControl.RemoveMapOverlay(dialog);

            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException("Picking of snap point was interrupted!");
            }

            return dialog._result;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            SetResult((PointGridModel)GridSnapPoints.SelectedItem);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            SetResult(null);
        }

        /// <summary>
        /// A pick happens only when the double-click lands on a row. An InvalidRowHandle, such as a
        /// click on empty grid space, is ignored.
        /// </summary>
        private void GridSnapPoints_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GalbevexGridControl grid = (GalbevexGridControl)sender;
            int rowHandle = grid.View.GetRowHandleByMouseEventArgs(e);
            if (rowHandle != DevExpress.Xpf.Grid.GridControl.InvalidRowHandle)
            {
                PointGridModel row = (PointGridModel)grid.GetRow(rowHandle);
                SetResult(row);
            }
        }

        /// <summary>
        /// Runs before the grid's own key handling. e.Handled starts true and is reset only for
        /// unrecognised keys, so N, Escape, Return and digit keys never reach the grid. Return with
        /// no selected row is swallowed without a pick.
        /// </summary>
        private void GridSnapPoints_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int? number = null;

            e.Handled = true;

            if (e.Key == Key.N || e.Key == Key.Escape)
            {
                SetResult(null);
            }
            else if (e.Key == Key.Return && GridSnapPoints.SelectedItem != null)
            {
                SetResult((PointGridModel)GridSnapPoints.SelectedItem);
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                number = e.Key - Key.NumPad0;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                number = e.Key - Key.D0;
            }
            else
            {
                e.Handled = false;
            }

            if (number.HasValue)
            {
                // Digit keys select by the 1-based Number shown in the grid. Pressing 3 on the top
                // row or the numpad asks for handle 2, the third row. If GetRow returns null,
                // nothing is picked.
                object item = GridSnapPoints.GetRow(number.Value - 1);
                if (item != null)
                {
                    SetResult((PointGridModel)item);
                }
            }
        }

        /// <summary>
        /// Enables OK only while a row is selected, and highlights the matching vertex on the map
        /// through the snap manager.
        /// </summary>
        private void GridSnapPoints_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            BtnOk.IsEnabled = GridSnapPoints.SelectedItem != null;

            if (GridSnapPoints.SelectedItem == null || _snapManager == null)
            {
                return;
            }

            PointGridModel selectedItem = (PointGridModel)GridSnapPoints.SelectedItem;
            _snapManager.SelectSnapVertexByIndex(selectedItem.Index);
        }

        private void Show(IMapControl mapControl, Point cursorPosition)
        {
            RootBorder.Margin = GetStartupPosition(mapControl, cursorPosition);
            RootBorder.Visibility = Visibility.Visible;

            GridSnapPoints.Focus();
        }

        /// <summary>
        /// Puts the popup 30 px right of and below the cursor. If it would pass the map's right or
        /// bottom edge less 10 px, it flips to the other side of the cursor, then clamps to at
        /// least 10 px. Example: map width 800, popup width 200, cursor X 700 gives 730 + 200 &gt;
        /// 790, so left becomes 700 - 200 - 30 = 470.
        /// </summary>
        private Thickness GetStartupPosition(IMapControl mapControl, Point cursorPosition)
        {
            const double SIZE = 30;

            double left = cursorPosition.X + SIZE;
            double top = cursorPosition.Y + SIZE;

            if (left + RootBorder.ActualWidth > mapControl.Map.ActualWidth - 10)
            {
                left = cursorPosition.X - RootBorder.ActualWidth - SIZE;
            }

            if (left < 10)
            {
                left = 10;
            }

            if (top + RootBorder.ActualHeight > mapControl.Map.ActualHeight - 10)
            {
                top = cursorPosition.Y - RootBorder.ActualHeight - SIZE;
            }

            if (top < 10)
            {
                top = 10;
            }

            // Only left and top change; the right and bottom margins keep their current values.
            return new Thickness(left, top, RootBorder.Margin.Right, RootBorder.Margin.Bottom);
        }

        /// <summary>
        /// A null item records no point. Either way the polling loop in ShowDialog ends.
        /// </summary>
        private void SetResult(PointGridModel selectedItem)
        {
            _result = selectedItem == null ? null : selectedItem.Point;
            _processed = true;
        }
    }

    /// <summary>
    /// Grid row for one vertex. Number is Index shifted to 1-based, which matches the digit keys.
    /// </summary>
    public class PointGridModel
    {
        public ESRI.ArcGIS.Client.Geometry.MapPoint Point { get; private set; }
        public readonly Managers.Projects.TedFeature Feature;
        public readonly int Index;

        public int Number
        {
            get { return Index + 1; }
        }

        public double? Z
        {
            get
            {
                // A NaN Z shows as an empty cell rather than NaN.
                return !double.IsNaN(Point.Z) ? (double?)Point.Z : null;
            }
        }

        public string FeatureTypeCode
        {
            get
            {
                // Shows "-" when there is no feature or the feature has no type code.
                return Feature == null || Feature.FeatureTypeCode == null ? "-" : Feature.FeatureTypeCode.ToString();
            }
        }

        public PointGridModel(int index, MapPoint point, Managers.Projects.TedFeature feature)
        {
            Point = point;
            Feature = feature;
            Index = index;
        }
    }
}
