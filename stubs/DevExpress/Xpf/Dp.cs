// Stand-in for DevExpress WPF controls, written from this program's calls: registration helper.
using System;
using System.Windows;

namespace DevExpress.Xpf
{
    internal static class Dp
    {
        public static DependencyProperty Reg<TOwner, T>(string name, T def = default, Action<TOwner, DependencyPropertyChangedEventArgs> changed = null, bool twoWay = false)
            where TOwner : DependencyObject
        {
            return DependencyProperty.Register(name, typeof(T), typeof(TOwner), new FrameworkPropertyMetadata(def,
                twoWay ? FrameworkPropertyMetadataOptions.BindsTwoWayByDefault : FrameworkPropertyMetadataOptions.None,
                changed == null ? null : (d, e) => changed((TOwner)d, e)));
        }
    }
}
