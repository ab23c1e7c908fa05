/*
 * A bindable ribbon page group that holds a name, caption, order, glyph and an observable list of
 * commands, which starts empty. Setting Glyph freezes the new image through
 * OnGlyphPropertyChanged. The group is also an ICommand that can always execute: CanExecute first
 * raises CanExecuteChanged when _raiseCanExecuteChanged is set, and Execute shows a message box
 * naming the group.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;

namespace Welnevel.Ted.Editor.Ribbon
{
  public class RibbonPageGroupViewModel : BindableBase, ICommand
  {
    private string _name;
    private string _caption;
    private int _order;
    private ImageSource _glyph;
    private ObservableCollection<RibbonCommandViewModel> _commands;
    private bool _raiseCanExecuteChanged;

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

    public ImageSource Glyph
    {
      get => _glyph;
      set => SetProperty(ref _glyph, value, () => Glyph, OnGlyphPropertyChanged);
    }

    public ObservableCollection<RibbonCommandViewModel> Commands
    {
      get => _commands;
      set => SetProperty(ref _commands, value, () => Commands);
    }

    public RibbonPageGroupViewModel()
    {
      // Commands starts as an empty collection, so Clear can run on a newly created group.
      Commands = new ObservableCollection<RibbonCommandViewModel>();
    }

    public void Clear()
    {
      // Only the commands list is emptied; name, caption, order and glyph keep their values.
      Commands.Clear();
    }

    protected internal void OnGlyphPropertyChanged()
    {
      OnGlyphChanged(Glyph);
    }

    /// <summary>
    /// Freezes the new glyph, if any.
    /// </summary>
    protected internal void OnGlyphChanged(ImageSource e)
    {
      e?.Freeze();
    }

    public bool CanExecute(object parameter)
    {
      if (_raiseCanExecuteChanged)
      {
        CanExecuteChanged(this,new EventArgs());
      }
      return true;
    }

    public event EventHandler CanExecuteChanged;

    public void Execute(object parameter)
    {
      MessageBox.Show(Name+ "'s command executed");
    }
  }
}
