/*
 * A ribbon command that is both a bindable view model and an ICommand. It carries the group
 * position and order it is placed at, a caption, a tooltip and a font icon, and it runs a required
 * action when executed. The small and large glyphs are built lazily from the font icon and cached
 * until the icon is replaced; the large glyph stays null when the command has no large icon.
 * CanExecuteChanged is forwarded to WPF's CommandManager.RequerySuggested, so bound controls
 * requery availability whenever the command manager asks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using WELNEVEL.Commons.FontIcons;
using Image = System.Windows.Controls.Image;

namespace Welnevel.Ted.Editor.Ribbon
{
  [SuppressMessage("ReSharper", "StyleCop.SA1600")]
  public class RibbonCommandViewModel : BindableBase, ICommand
  {
    public readonly RibbonPosition RibbonPosition;
    public readonly int Order;
    public readonly bool HasLargeIcon;
    private readonly Action _action;
    private readonly Predicate<object> _canExecute;
    private string _caption;
    private bool _isActive;
    private FontIcon _fontIcon;
    private ImageSource _largeGlyph;
    private ImageSource _smallGlyph;
    private string _tooltip;

    public string Caption
    {
      get => _caption;
      set => SetProperty(ref _caption, value, () => Caption);
    }

    public string Tooltip
    {
      get => _tooltip;
      set => SetProperty(ref _tooltip, value, () => Tooltip);
    }
    public FontIcon FontIcon
    {
      get => _fontIcon;
      set
      {
        // Replacing the icon drops both cached glyphs and raises change notifications for them, so
        // bound glyphs are rebuilt from the new icon on their next read.
        _fontIcon = value;
        _smallGlyph = null;
        _largeGlyph = null;

        RaisePropertyChanged(() => FontIcon);
        RaisePropertyChanged(() => SmallGlyph);
        RaisePropertyChanged(() => LargeGlyph);
      }
    }

    public ImageSource LargeGlyph
    {
      get
      {
        if (!HasLargeIcon || FontIcon == null)
          return null;

        // The large and small glyphs are cached separately, and each comes from its own GetIcon
        // call on first read.
        return _largeGlyph ?? (_largeGlyph = FontIcon.GetIcon());
      }
    }

    public ImageSource SmallGlyph
    {
      get
      {
        if (FontIcon == null)
          return null;

        return _smallGlyph ?? (_smallGlyph = FontIcon.GetIcon());
      }
    }

    public bool IsActive
    {
      get => _isActive;
      set => SetProperty(ref _isActive, value, () => IsActive);
    }

    public RibbonCommandViewModel(RibbonPosition ribbonPosition, int order, Action action)
        : this(ribbonPosition, order, action, null)
    {
    }

    public RibbonCommandViewModel(RibbonPosition ribbonPosition, int order, Action action, Func<bool> canExecute, bool hasLargeIcon = true)
    {
      if (action == null)
        throw new ArgumentNullException(nameof(action));

      RibbonPosition = ribbonPosition;
      Order = order;
      HasLargeIcon = hasLargeIcon;
      _action = action;

      // When no predicate is given, a predicate that always returns true is used instead; in both
      // cases the command parameter is ignored.
      _canExecute = canExecute != null ? o => canExecute() : o => true;
    }

    protected internal void OnSmallGlyphPropertyChanged()
    {
      OnGlyphChanged(SmallGlyph);
    }

    protected internal void OnLargeGlyphPropertyChanged()
    {
      OnGlyphChanged(LargeGlyph);
    }

    protected internal void OnGlyphChanged(ImageSource imageSource)
    {
      imageSource.Freeze();
    }

    public virtual bool CanExecute(object parameter)
    {
      return _canExecute == null || _canExecute(parameter);
    }

    public event EventHandler CanExecuteChanged
    {
      add => CommandManager.RequerySuggested += value;
      remove => CommandManager.RequerySuggested -= value;
    }

    public virtual void Execute(object parameter)
    {
      _action();
    }
  }
}
