/*
 * A bindable ribbon page that holds a name, caption, order and an observable list of groups, which
 * the constructor creates empty.
 */
using System.Collections.ObjectModel;
using DevExpress.Mvvm;

namespace Welnevel.Ted.Editor.Ribbon
{
  public class RibbonPageViewModel : BindableBase
  {
    private string _name;
    private string _caption;
    private int _order;
    private ObservableCollection<RibbonPageGroupViewModel> _groups;

    public string Name
    {
      get => _name;
      set => SetProperty(ref _name, value, () => Name);
    }

    public string Caption
    {
      get => _caption;
      set => SetProperty(ref _caption, value, () => Caption);
    }

    public int Order
    {
      get => _order;
      set => SetProperty(ref _order, value, () => Order);
    }

    public ObservableCollection<RibbonPageGroupViewModel> Groups
    {
      get => _groups;
      set => SetProperty(ref _groups, value, () => Groups);
    }

    public RibbonPageViewModel(string name, string caption, int order)
    {
      Name = name;
      Caption = caption;
      Order = order;
      Groups = new ObservableCollection<RibbonPageGroupViewModel>();
    }

    public void Clear()
    {
      // Each group's commands are cleared before the groups list itself, so a group still
      // referenced elsewhere is left empty as well.
      foreach (var @group in Groups)
      {
        @group.Clear();
      }

      Groups.Clear();
    }
  }
}
