// Stand-in for DevExpress (MVVM framework), written from this program's calls.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Mvvm.UI
{
    /// <summary>
    /// Attached behaviours: &lt;dxmvvm:Interaction.Behaviors&gt; on an element. The collection is a
    /// Freezable held by the element, so bindings on behaviours see its DataContext and names.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(FreezableCollection<Behavior>), typeof(Interaction));

        public static FreezableCollection<Behavior> GetBehaviors(DependencyObject element)
        {
            var behaviors = (FreezableCollection<Behavior>)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new FreezableCollection<Behavior>();
                ((INotifyCollectionChanged)behaviors).CollectionChanged += (s, e) =>
                {
                    foreach (Behavior b in e.OldItems ?? Array.Empty<Behavior>()) b.Detach();
                    foreach (Behavior b in e.NewItems ?? Array.Empty<Behavior>()) b.Attach(element);
                };
                element.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    public abstract class Behavior : Freezable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal Window AssociatedWindow => AssociatedObject == null ? null : Window.GetWindow(AssociatedObject);

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// A service declared on a view: it registers itself with the view's DataContext when that is a
    /// ViewModelBase, so the view model's GetService&lt;T&gt;() finds it by the interfaces it implements.
    /// </summary>
    public abstract class ServiceBase : Behavior
    {
        private ViewModelBase _viewModel;

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject is FrameworkElement element)
            {
                element.DataContextChanged += OnDataContextChanged;
                RegisterWith(element.DataContext);
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject is FrameworkElement element)
            {
                element.DataContextChanged -= OnDataContextChanged;
            }
            RegisterWith(null);
            base.OnDetaching();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => RegisterWith(e.NewValue);

        private void RegisterWith(object dataContext)
        {
            _viewModel?.Services.Remove(this);
            _viewModel = dataContext as ViewModelBase;
            _viewModel?.Services.Add(this);
        }
    }

    public interface IEventArgsConverter
    {
        object Convert(object sender, object args);
    }

    /// <summary>
    /// Runs Command when the associated element raises the CLR event EventName. The parameter is
    /// EventArgsConverter.Convert(sender, args) when a converter is set (it runs even without a
    /// command), else the event args with PassEventArgsToCommand, else CommandParameter.
    /// </summary>
    public class EventToCommand : Behavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(EventToCommand));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(EventToCommand));

        private EventInfo _event;
        private Delegate _handler;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public string EventName { get; set; }

        public IEventArgsConverter EventArgsConverter { get; set; }

        public bool PassEventArgsToCommand { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            _event = AssociatedObject.GetType().GetEvent(EventName ?? string.Empty)
                ?? throw new InvalidOperationException($"{AssociatedObject.GetType().Name} has no event '{EventName}'.");
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this,
                typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            _event?.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
            base.OnDetaching();
        }

        private void OnEvent(object sender, object args)
        {
            var parameter = EventArgsConverter != null ? EventArgsConverter.Convert(sender, args) : PassEventArgsToCommand ? args : CommandParameter;
            var command = Command;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
