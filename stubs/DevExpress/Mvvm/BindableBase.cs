// Stand-in for DevExpress (MVVM framework), written from this program's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Mvvm
{
    public class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Name of the last member accessed by the expression: () => a.B.C gives "C".</summary>
        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return body is MemberExpression member ? member.Member.Name : throw new ArgumentException("Not a member access: " + expression, nameof(expression));
        }

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression) => RaisePropertyChanged(GetPropertyName(expression));

        protected void RaisePropertiesChanged<T1, T2>(Expression<Func<T1>> expression1, Expression<Func<T2>> expression2)
        {
            RaisePropertyChanged(expression1);
            RaisePropertyChanged(expression2);
        }

        protected void RaisePropertiesChanged<T1, T2, T3>(Expression<Func<T1>> expression1, Expression<Func<T2>> expression2, Expression<Func<T3>> expression3)
        {
            RaisePropertiesChanged(expression1, expression2);
            RaisePropertyChanged(expression3);
        }

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression) => SetProperty(ref storage, value, expression, null);

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression, Action changedCallback)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(expression);
            changedCallback?.Invoke();
            return true;
        }
    }

    public class ViewModelBase : BindableBase
    {
        /// <summary>Services attached to the views whose DataContext is this view model (see ServiceBase).</summary>
        internal readonly List<object> Services = new List<object>();

        /// <summary>A service of the type declared on a view bound to this view model; null when there is none.</summary>
        protected T GetService<T>() where T : class => Services.OfType<T>().FirstOrDefault();
    }
}
