// Stand-in for the DevExpress WPF docking manager, written from this program's calls. Plain WPF: a
// layout group lays its items out in a dock panel (tabbed and document groups stack them), float
// groups lie over the layout at their FloatLocation, a panel shows its caption, a close button and its
// content. The manager makes a panel for each ItemsSource item in the group the LayoutAdapter names;
// the layout is saved as XML holding every group's and panel's Name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;

namespace DevExpress.Xpf.Docking
{
    public interface ILayoutAdapter
    {
        /// <summary>Name of the group that hosts the panel made for an ItemsSource item.</summary>
        string Resolve(DockLayoutManager owner, object item);
    }

    [ContentProperty("LayoutRoot")]
    public class DockLayoutManager : Control
    {
        public static readonly DependencyProperty LayoutRootProperty = Dp.Reg<DockLayoutManager, LayoutGroup>("LayoutRoot", null, (m, e) => m.Adopt(e.OldValue, e.NewValue));
        public static readonly DependencyProperty ItemsSourceProperty = Dp.Reg<DockLayoutManager, IEnumerable>("ItemsSource", null, (m, e) => m.OnItemsSourceChanged(e.OldValue, e.NewValue));
        private readonly Dictionary<object, LayoutPanel> _panels = new Dictionary<object, LayoutPanel>();

        public DockLayoutManager()
        {
            FloatGroups.CollectionChanged += (s, e) =>
            {
                foreach (object group in e.OldItems ?? Array.Empty<object>()) Adopt(group, null);
                foreach (object group in e.NewItems ?? Array.Empty<object>()) Adopt(null, group);
            };
            var root = new FrameworkElementFactory(typeof(System.Windows.Controls.Grid));
            var layout = new FrameworkElementFactory(typeof(ContentPresenter));
            layout.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(LayoutRootProperty));
            var floats = new FrameworkElementFactory(typeof(ItemsControl));
            floats.SetValue(ItemsControl.ItemsSourceProperty, FloatGroups);
            floats.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas))));
            root.AppendChild(layout);
            root.AppendChild(floats);
            Template = new ControlTemplate(typeof(DockLayoutManager)) { VisualTree = root };
        }

        public LayoutGroup LayoutRoot { get => (LayoutGroup)GetValue(LayoutRootProperty); set => SetValue(LayoutRootProperty, value); }
        public ObservableCollection<FloatGroup> FloatGroups { get; } = new ObservableCollection<FloatGroup>();
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ILayoutAdapter LayoutAdapter { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplateSelector ItemTemplateSelector { get; set; }

        protected override IEnumerator LogicalChildren => new object[] { LayoutRoot }.Concat(FloatGroups).Where(x => x != null).GetEnumerator();

        /// <summary>
        /// Only each group's kind and Name, a float group's location and size, and its panels'
        /// Names are written. The DevExpress manager writes a much fuller layout in its own
        /// serializer format, so the two formats differ.
        /// </summary>
        public void SaveLayoutToStream(Stream stream)
        {
            XElement Property(string name, object value) => new XElement("property", new XAttribute("name", name), value);
            new XElement("layout", Groups().Select(g => new XElement(g is FloatGroup ? "floatGroup" : "group",
                Property("Name", g.Name),
                g is FloatGroup f ? new[] { Property("FloatLocation", f.FloatLocation.ToString(CultureInfo.InvariantCulture)), Property("FloatSize", f.FloatSize.ToString(CultureInfo.InvariantCulture)) } : null,
                g.Items.OfType<LayoutPanel>().Select(p => new XElement("panel", Property("Name", p.Name)))))).Save(stream);
        }

        /// <summary>Moves the present panels into the saved groups in the saved order, making missing float groups.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            string Property(XElement e, string name) => e.Elements("property").FirstOrDefault(x => (string)x.Attribute("name") == name)?.Value;
            List<LayoutPanel> panels = Groups().SelectMany(g => g.Items.OfType<LayoutPanel>()).ToList();
            foreach (XElement saved in XDocument.Load(stream).Root.Elements())
            {
                string name = Property(saved, "Name");
                LayoutGroup group = Groups().FirstOrDefault(g => g.Name == name);
                if (group == null && saved.Name == "floatGroup")
                    FloatGroups.Add((FloatGroup)(group = new FloatGroup { Name = name }));
                if (group is FloatGroup floatGroup)
                {
                    floatGroup.FloatLocation = Point.Parse(Property(saved, "FloatLocation"));
                    floatGroup.FloatSize = Size.Parse(Property(saved, "FloatSize"));
                }
                if (group == null) continue;
                foreach (LayoutPanel panel in saved.Elements("panel").Select(p => panels.FirstOrDefault(x => x.Name == Property(p, "Name"))).Where(p => p != null))
                {
                    Detach(panel);
                    group.Items.Add(panel);
                }
            }
        }

        private IEnumerable<LayoutGroup> Groups() => Flatten(LayoutRoot).Concat(FloatGroups.SelectMany(Flatten));

        private static IEnumerable<LayoutGroup> Flatten(LayoutGroup group) =>
            group == null ? Enumerable.Empty<LayoutGroup>() : new[] { group }.Concat(group.Items.OfType<LayoutGroup>().SelectMany(Flatten));

        private void Adopt(object oldChild, object newChild)
        {
            if (oldChild != null) RemoveLogicalChild(oldChild);
            if (newChild != null) AddLogicalChild(newChild);
        }

        private static void Detach(LayoutPanel panel) => (LogicalTreeHelper.GetParent(panel) as ItemsControl)?.Items.Remove(panel);

        private void OnItemsSourceChanged(object oldSource, object newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifying) oldNotifying.CollectionChanged -= OnItemsChanged;
            if (newSource is INotifyCollectionChanged newNotifying) newNotifying.CollectionChanged += OnItemsChanged;
            OnItemsChanged(this, null);
        }

        /// <summary>Drops the panels of removed items and makes panels for new ones.</summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<object> items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (object gone in _panels.Keys.Except(items).ToList())
            {
                Detach(_panels[gone]);
                _panels.Remove(gone);
            }
            foreach (object item in items.Where(i => !_panels.ContainsKey(i)).ToList())
            {
                string hostName = LayoutAdapter?.Resolve(this, item);
                LayoutGroup group = Groups().FirstOrDefault(g => g.Name == hostName) ?? LayoutRoot;
                var panel = new LayoutPanel { DataContext = item, Content = item, ContentTemplateSelector = group?.ItemContentTemplateSelector ?? ItemTemplateSelector };
                if (ItemTemplate != null) panel.ContentTemplate = ItemTemplate;
                _panels[item] = panel;
                group?.Items.Add(panel);
            }
        }
    }

    /// <summary>Lays out its items in a dock panel along Orientation; the last item fills the rest.</summary>
    public class LayoutGroup : ItemsControl
    {
        public LayoutGroup()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(DockPanel)));
        }

        public Orientation Orientation { get; set; }
        public DataTemplateSelector ItemContentTemplateSelector { get; set; }
        public bool DestroyOnClosingChildren { get; set; } = true;

        /// <summary>
        /// Nothing in this stub reads this value. In DevExpress, true removes the group once its
        /// last child is closed.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element.ReadLocalValue(DockPanel.DockProperty) == DependencyProperty.UnsetValue)
                element.SetCurrentValue(DockPanel.DockProperty, Orientation == Orientation.Horizontal ? Dock.Left : Dock.Top);
        }
    }

    /// <summary>Stacks its panels one above the other.</summary>
    public class TabbedGroup : LayoutGroup
    {
        public TabbedGroup()
        {
            var stack = new FrameworkElementFactory(typeof(UniformGrid));
            stack.SetValue(UniformGrid.ColumnsProperty, 1);
            ItemsPanel = new ItemsPanelTemplate(stack);
        }
    }

    public class DocumentGroup : TabbedGroup
    {
    }

    /// <summary>A group lying over the layout at FloatLocation, FloatSize large.</summary>
    public class FloatGroup : LayoutGroup
    {
        private Point _floatLocation;
        private Size _floatSize;

        public Point FloatLocation
        {
            get => _floatLocation;
            set { _floatLocation = value; Canvas.SetLeft(this, value.X); Canvas.SetTop(this, value.Y); }
        }

        public Size FloatSize
        {
            get => _floatSize;
            set { _floatSize = value; Width = value.Width; Height = value.Height; }
        }
    }

    public class LayoutPanel : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = Dp.Reg<LayoutPanel, object>("Caption");
        /// <summary>
        /// Nothing in this stub ever sets IsActive, whereas DevExpress sets it when the user
        /// activates a panel.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = Dp.Reg<LayoutPanel, bool>("IsActive", false, null, true);
        public static readonly DependencyProperty CloseCommandProperty = Dp.Reg<LayoutPanel, ICommand>("CloseCommand");
        private static readonly ControlTemplate PanelTemplate = CreateTemplate();

        public LayoutPanel()
        {
            Template = PanelTemplate;
        }

        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
        public ICommand CloseCommand { get => (ICommand)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }

        private static ControlTemplate CreateTemplate()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var bar = new FrameworkElementFactory(typeof(DockPanel));
            bar.SetValue(DockPanel.DockProperty, Dock.Top);
            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(DockPanel.DockProperty, Dock.Right);
            close.SetValue(ContentProperty, "\u00d7");
            // The close button only runs CloseCommand, so with no command bound it does nothing; a
            // DevExpress panel closes itself by default.
            close.SetValue(ButtonBase.CommandProperty, new TemplateBindingExtension(CloseCommandProperty));
            var caption = new FrameworkElementFactory(typeof(ContentPresenter));
            caption.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(CaptionProperty));
            bar.AppendChild(close);
            bar.AppendChild(caption);
            root.AppendChild(bar);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var template = new ControlTemplate(typeof(LayoutPanel)) { VisualTree = root };
            template.Seal();
            return template;
        }
    }
}
