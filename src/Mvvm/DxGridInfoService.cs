/*
 * Exposes a DevExpress GridControl, set through a bindable dependency property, as a service that
 * returns the grid's rows after its current filtering and sorting are applied; while no grid is
 * attached the result is null.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Mvvm
{
  // https://www.devexpress.com/Support/Center/Question/Details/T841518
  [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
  public class DxGridInfoService : ServiceBase, IGridInfoService
  {
    public static readonly DependencyProperty GridProperty = DependencyProperty.Register(nameof(Grid),
      typeof(GridControl), typeof(DxGridInfoService), new PropertyMetadata(null));

    public GridControl Grid
    {
      get => (GridControl)GetValue(GridProperty);
      set => SetValue(GridProperty, value);
    }

    public IList GetFilteredAndSortedRows()
    {
      return Grid?.DataController.GetAllFilteredAndSortedRows();
    }
  }
}
