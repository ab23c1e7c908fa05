/*
 * Wraps an inner button with an icon text block and a label text block, all from the control's
 * markup, and turns its dependency properties into updates on those parts. FontIcon and Label both
 * decide whether a three-unit gap sits left of the label, so either can be set first. Command and
 * CommandParameter are handed straight to the inner button. Pointer enter and leave swap
 * Foreground for HoverBrush and back through one saved brush, and clicks on the inner button are
 * raised again as this control's Click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WELNEVEL.Commons.FontIcons;
using Button = System.Windows.Controls.Button;

namespace Welnevel.Ted.Editor.Controls.Buttons
{
    /// <summary>
    /// Interaction logic for FontIconButton.xaml
    /// </summary>
    public partial class FontIconButton
    {

        #region Dependency properties
        public static readonly DependencyProperty FontIconProperty =
        DependencyProperty.Register("FontIcon", typeof(FontIcon), typeof(FontIconButton),
        new UIPropertyMetadata(null, OnFontIconPropertyChanged));
        public static readonly DependencyProperty IconSizeProperty =
        DependencyProperty.Register("IconSize", typeof(int?), typeof(FontIconButton),
        new UIPropertyMetadata(null, OnIconSizePropertyChanged));
        public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register("Label", typeof(string), typeof(FontIconButton),
        new UIPropertyMetadata(null, OnLabelPropertyChanged));
        public static readonly DependencyProperty CommandProperty = 
        DependencyProperty.Register("Command", typeof(ICommand), typeof(FontIconButton), 
        new UIPropertyMetadata(null, OnCommandPropertyChanged));
        public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register("CommandParameter", typeof(object), typeof(FontIconButton),
        new UIPropertyMetadata(null, OnCommandParameterPropertyChanged));
        public static readonly DependencyProperty HoverBrushProperty =
        DependencyProperty.Register("HoverBrush", typeof(Brush), typeof(FontIconButton),
        new UIPropertyMetadata(null, OnHoverBrushPropertyChanged));
        #endregion

        #region Fields
        /// <summary>
        /// Foreground saved when the pointer entered with HoverBrush set; null means there is
        /// nothing to put back on leave.
        /// </summary>
        Brush _originalBrush;
        /// <summary>
        /// Backing field for ShowBorders, a plain property whose setter also swaps the inner
        /// button's style, so it cannot be the target of a binding.
        /// </summary>
        private bool _showBorders = false;
        #endregion

        #region Constructor
        public FontIconButton()
        {
            InitializeComponent();

            // Assigning through the setter rather than relying on the field's false default is
            // what applies the NoChromeButton style when the control is created.
            ShowBorders = false;

            Btn.Click += Btn_Click;

            // Hover handling is attached to this control rather than the inner button, so the
            // colour swap follows the pointer over the whole control.
            MouseEnter += FontIconButton_MouseEnter;
            MouseLeave += FontIconButton_MouseLeave;
        }
        #endregion

        #region Public properties

        public FontIcon FontIcon
        {
            get { return (FontIcon)GetValue(FontIconProperty); }
            set { SetValue(FontIconProperty, value); }
        }
        private static void OnFontIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontIconButton)d).OnFontIconChanged(e);
        }

        /// <summary>
        /// Shows the glyph with the icon's own code and font family, and gives an existing label a
        /// three-unit left margin; for example, setting an icon on a control labelled "Save" yields
        /// margin (3,0,0,0). Removing the icon collapses the glyph and zeroes the label margin even
        /// when a label is still shown.
        /// </summary>
        protected void OnFontIconChanged(DependencyPropertyChangedEventArgs e)
        {
            var font = (FontIcon)e.NewValue;

            if (font != null)
            {
                TbIcon.Text = font.Code;
                TbIcon.FontFamily = font.FontFamily;
                TbIcon.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(Label))
                {
                    TbLabel.Margin = new Thickness(3, 0, 0, 0);
                }
                // Clears any saved hover brush when the pointer is not over the button, so a later
                // leave does not put back a colour saved before this change.
                if (!IsMouseOver)
                    _originalBrush = null;
            }
            else
            {
                TbIcon.Visibility = Visibility.Collapsed;
                TbIcon.Text = string.Empty;
                TbLabel.Margin = new Thickness(0);
            }
        }


        public int? IconSize
        {
            get { return (int?)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }
        /// <summary>
        /// A null size leaves the glyph's current font size in place, so clearing IconSize does not
        /// restore an earlier size.
        /// </summary>
        private static void OnIconSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (FontIconButton)d;
            var size = (int?)e.NewValue;
            if (size != null)
                owner.TbIcon.FontSize = size.Value;
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        private static void OnLabelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontIconButton)d).OnLabelChanged(e);
        }

        /// <summary>
        /// Empty or null text collapses the label so it takes no space. The three-unit margin is
        /// applied only when both text and an icon exist, matching the check in OnFontIconChanged;
        /// e.g. label "Open" with no icon gets margin 0, and adding an icon later then sets it to
        /// 3.
        /// </summary>
        protected void OnLabelChanged(DependencyPropertyChangedEventArgs e)
        {
            string newLabel = (string)e.NewValue;
            TbLabel.Text = newLabel;
            TbLabel.Visibility = !string.IsNullOrEmpty(newLabel) ? Visibility.Visible : Visibility.Collapsed;
            if (!string.IsNullOrEmpty(newLabel) && FontIcon != null)
            {
                TbLabel.Margin = new Thickness(3, 0, 0, 0);
            }
            else
            {
                TbLabel.Margin = new Thickness(0);
            }
        }


        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontIconButton)d).OnCommandChanged(e);
        }

        /// <summary>
        /// The inner button executes the command and, as WPF buttons do, follows its CanExecute for
        /// its enabled state, which is the state the hover handlers read through Btn.IsEnabled.
        /// </summary>
        protected void OnCommandChanged(DependencyPropertyChangedEventArgs e)
        {
            Btn.Command = (ICommand)e.NewValue;
        }


        public Object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        private static void OnCommandParameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontIconButton)d).OnCommandParameterChanged(e);
        }

        protected void OnCommandParameterChanged(DependencyPropertyChangedEventArgs e)
        {
            Btn.CommandParameter = e.NewValue;
        }


        public Brush HoverBrush
        {
            get { return (Brush)GetValue(HoverBrushProperty); }
            set { SetValue(HoverBrushProperty, value); }
        }
        private static void OnHoverBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs only when the inner button is enabled and a hover brush exists; the current
        /// Foreground is saved before being replaced so that leave can put it back.
        /// </summary>
        private void FontIconButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Btn.IsEnabled && HoverBrush != null)
            {
                _originalBrush = Foreground;
                Foreground = HoverBrush;
            }
        }

        /// <summary>
        /// Restores the saved brush and clears it, so a second leave without an enter in between
        /// changes nothing.
        /// </summary>
        private void FontIconButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Btn.IsEnabled && _originalBrush != null)
            {
                Foreground = _originalBrush;
                _originalBrush = null;
            }
        }
        #endregion

        /// <summary>
        /// False applies the NoChromeButton style from this control's resources; true sets the
        /// style to null so the inner button falls back to its default look.
        /// </summary>
        public bool ShowBorders 
        {
            get { return _showBorders; }
            set
            {
                _showBorders = value;
                
                if (!value)
                {
                    Btn.Style = (Style)Resources["NoChromeButton"];
                }
                else
                {
                    Btn.Style = null;
                }
            }
        }

        #region Events handling
        public event RoutedEventHandler Click;

        /// <summary>
        /// Re-raises with this control as sender and the inner button's event arguments passed on
        /// unchanged.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }
        #endregion
    }
}
