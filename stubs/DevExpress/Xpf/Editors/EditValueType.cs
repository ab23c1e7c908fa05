// Stand-in for DevExpress WPF editors, written from this program's views: with EditValueType set,
// a text edit without a numeric mask gives its text converted to that type as EditValue (null for
// empty text or text that does not convert).
using System;
using System.Globalization;
using System.Windows;

namespace DevExpress.Xpf.Editors
{
    public partial class TextEdit
    {
        public static readonly DependencyProperty EditValueTypeProperty = Dp.Reg<TextEdit, Type>("EditValueType");

        public Type EditValueType { get => (Type)GetValue(EditValueTypeProperty); set => SetValue(EditValueTypeProperty, value); }

        private object TextAsEditValueType()
        {
            Type type = EditValueType;
            if (type == null || type == typeof(string)) return Text;
            if (Text.Length == 0) return null;
            try
            {
                return Convert.ChangeType(Text, type, CultureInfo.CurrentCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return null;
            }
        }
    }
}
