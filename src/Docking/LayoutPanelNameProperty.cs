/*
 * Defines an attached string property that, when set on a docking LayoutPanel, copies its value
 * into the panel's Name with spaces replaced by underscores; for example, 'Map Layers' becomes
 * 'Map_Layers'. On any other element the value is stored but has no effect.
 */
using System.Windows;
using DevExpress.Xpf.Docking;

namespace Welnevel.Ted.Editor.Docking
{
	class LayoutPanelNameProperty
	{
		public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name",
			typeof(string),
			typeof(LayoutPanelNameProperty),
			new UIPropertyMetadata(string.Empty, OnNamePropertyChanged));

		public static string GetName(DependencyObject obj)
		{
			return (string)obj.GetValue(NameProperty);
		}

		public static void SetName(DependencyObject obj, string value)
		{
			obj.SetValue(NameProperty, value);
		}

		private static void OnNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			LayoutPanel panel = d as LayoutPanel;
			if (panel == null)
			{
				return;
			}
			// Spaces are replaced because a WPF element Name must be a valid identifier.
			panel.Name = e.NewValue.ToString().Replace(' ', '_');
		}
	}
}
