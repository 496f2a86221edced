/*
 * Base for view models that raise PropertyChanged. SetProperty stores a value and raises the event
 * only when object.Equals finds it changed, and returns whether it did.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalleTro.ViewModel
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (object.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means the null check and the call see the same set of
            // handlers.
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
