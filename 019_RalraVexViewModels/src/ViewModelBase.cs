/*
 * Raises PropertyChanged for data-bound view models, taking the property name either as a string
 * or from a lambda such as () => Title.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace RalraVex.ViewModels
{
    public class ViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        protected void OnPropertyChanged<T>(Expression<Func<T>> expression)
        {
            // The lambda body must be a member access; any other body makes this cast throw.
            var propertyExpression = (MemberExpression)expression.Body;
            OnPropertyChanged(propertyExpression.Member.Name);
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the event to a local means a handler removed after the null check cannot
            // cause a null invocation.
            var eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
