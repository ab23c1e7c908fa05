// Stand-in for DevExpress WPF core (windows, theme manager, template selector), written from this
// program's calls. Plain WPF: no themes, no window chrome.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public enum BorderEffect { Default, None }

    public class DXWindow : Window
    {
        public static readonly DependencyProperty BorderEffectProperty = Dp.Reg<DXWindow, BorderEffect>("BorderEffect");
        public BorderEffect BorderEffect { get => (BorderEffect)GetValue(BorderEffectProperty); set => SetValue(BorderEffectProperty, value); }
    }

    /// <summary>Keeps the chosen theme name; the stand-in draws with the plain WPF theme.</summary>
    public static class ThemeManager
    {
        public static string ApplicationThemeName { get; set; }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>Picks a template by the item's type name; with FindDescendants, base types' names too.</summary>
    public class TypeTemplateSelector : DataTemplateSelector
    {
        public bool FindDescendants { get; set; }
        public Dictionary<string, DataTemplate> Templates { get; } = new Dictionary<string, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            for (Type t = item?.GetType(); t != null; t = FindDescendants ? t.BaseType : null)
            {
                if (Templates.TryGetValue(t.Name, out DataTemplate template))
                    return template;
            }
            return base.SelectTemplate(item, container);
        }
    }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    /// <summary>The program imports this namespace but calls nothing in it; this type makes it exist.</summary>
    public abstract class FormatConditionBase
    {
    }
}
