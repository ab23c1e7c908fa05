// Stand-in for DevExpress (MVVM framework), written from this program's calls.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    /// <summary>
    /// Runs a delegate; CanExecuteChanged follows WPF's CommandManager.RequerySuggested. The
    /// CommandManager is touched only when a handler is added or removed, so commands can be built
    /// and run without loading WPF.
    /// </summary>
    public abstract class CommandBase<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        protected CommandBase(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { if (_canExecute != null) Requery(value, true); }
            remove { if (_canExecute != null) Requery(value, false); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Requery(EventHandler handler, bool add)
        {
            if (add) CommandManager.RequerySuggested += handler;
            else CommandManager.RequerySuggested -= handler;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public void Execute(object parameter) => _execute(Cast(parameter));

        private static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }

    public class DelegateCommand : CommandBase<object>
    {
        public DelegateCommand(Action execute) : this(execute, null) { }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : base(execute == null ? null : _ => execute(), canExecute == null ? null : _ => canExecute()) { }
    }

    public class DelegateCommand<T> : CommandBase<T>
    {
        public DelegateCommand(Action<T> execute) : this(execute, null) { }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute) : base(execute, canExecute) { }
    }

    /// <summary>Execute starts the task synchronously (up to its first await) and does not wait for it.</summary>
    public class AsyncCommand : CommandBase<object>
    {
        public AsyncCommand(Func<Task> execute) : this(execute, null) { }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute)
            : base(execute == null ? null : _ => execute(), canExecute == null ? null : _ => canExecute()) { }
    }

    public class AsyncCommand<T> : CommandBase<T>
    {
        public AsyncCommand(Func<T, Task> execute) : this(execute, null) { }

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute)
            : base(execute == null ? null : p => execute(p), canExecute) { }
    }
}
