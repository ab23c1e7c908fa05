// Stand-in for DevExpress WPF editors, written from this program's calls. Plain WPF text box and
// combo box carrying an EditValue.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevExpress.Xpf.Editors
{
    public enum EditorPlacement { None, Popup }
    public enum MaskType { None, Numeric }
    public enum GlyphKind { None, Apply }

    /// <summary>A text box whose EditValue follows the text: a decimal under a numeric mask (null when
    /// the text is no number), else the text itself.</summary>
    public partial class TextEdit : TextBox
    {
        public static readonly DependencyProperty EditValueProperty = Dp.Reg<TextEdit, object>("EditValue", null, (t, e) => t.OnEditValueChanged(), true);
        private bool _syncing;

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        /// <summary>
        /// Only Numeric changes anything here, and there is no mask pattern. Typed text is free and
        /// is parsed afterwards as a decimal in the current culture, whereas a DevExpress mask
        /// restricts what can be typed.
        /// </summary>
        public MaskType MaskType { get; set; }

        private void OnEditValueChanged()
        {
            if (_syncing) return;
            _syncing = true;
            Text = Convert.ToString(EditValue, CultureInfo.CurrentCulture) ?? string.Empty;
            _syncing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing) return;
            _syncing = true;
            if (MaskType != MaskType.Numeric) EditValue = TextAsEditValueType();
            else EditValue = decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal d) ? d : (object)null;
            _syncing = false;
        }
    }

    /// <summary>A text edit with its buttons shown to the right of the text.</summary>
    [ContentProperty("Buttons")]
    public class ButtonEdit : TextEdit
    {
        public ButtonEdit()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var buttons = new FrameworkElementFactory(typeof(ItemsControl));
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.SetValue(ItemsControl.ItemsSourceProperty, Buttons);
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(row));
            var host = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
            host.SetValue(VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            dock.AppendChild(buttons);
            dock.AppendChild(host);
            border.AppendChild(dock);
            Template = new ControlTemplate(typeof(ButtonEdit)) { VisualTree = border };
        }

        public ObservableCollection<ButtonInfo> Buttons { get; } = new ObservableCollection<ButtonInfo>();
        /// <summary>
        /// Nothing in this stub reads this value, so no default button ever appears; DevExpress
        /// shows one when this is true.
        /// </summary>
        public bool AllowDefaultButton { get; set; } = true;
    }

    public class ButtonInfo : Button
    {
        private GlyphKind _glyphKind;

        public GlyphKind GlyphKind
        {
            get => _glyphKind;
            set { _glyphKind = value; Content = value == GlyphKind.Apply ? "\u2713" : null; }
        }
    }

    /// <summary>A combo box whose EditValue is the selected item.</summary>
    public class ComboBoxEdit : ComboBox
    {
        public static readonly DependencyProperty EditValueProperty = Dp.Reg<ComboBoxEdit, object>("EditValue", null, (c, e) => c.SelectEditValue(), true);
        private bool _syncing;

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public string DisplayMember { get => DisplayMemberPath; set => DisplayMemberPath = value; }
        public bool IsTextEditable { get => IsEditable; set => IsEditable = value; }

        private void SelectEditValue()
        {
            _syncing = true;
            SelectedItem = EditValue;
            _syncing = false;
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            SelectEditValue();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_syncing) SetCurrentValue(EditValueProperty, SelectedItem);
        }
    }
}
