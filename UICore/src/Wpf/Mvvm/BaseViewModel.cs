/*
 * Base for view models: change notification through SetProperty, a disposal flag, and a
 * language-change hook reached through IChangeLang. SetProperty compares using object.Equals,
 * stores the value, then raises PropertyChanged with the caller's member name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UICore.Wpf.Abstractions;

namespace UICore.Wpf.Mvvm
{
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable, IChangeLang
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one; Equals(null,
        /// null) is true, so assigning null over null does nothing.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            // onChanged runs after the value is stored and before PropertyChanged, so handlers
            // already see its side effects.
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
        protected bool disposedValue;
        /// <summary>
        /// Only sets the flag; overrides release their own resources and call base so the flag is
        /// set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        void IChangeLang.ChangeLang(Events.SettingChangedEventArgs e)
        {
            OnChangeLang(e);
        }

        protected virtual void OnChangeLang(Events.SettingChangedEventArgs e)
        {
            
        }
    }

    public static class BaseViewModelExtension
    {
        /// <summary>
        /// This is a lazy iterator: handlers attach only as the result is enumerated, and each new
        /// enumeration attaches them again.
        /// </summary>
        internal static IEnumerable<T> RegisterPropertyChanged<T>(this IEnumerable<T> list,PropertyChangedEventHandler action) where T : BaseViewModel
        {
            foreach(T item in list)
            {
                item.PropertyChanged += action;
                yield return item;
            }
        }
    }
}
