/*
 * Common base for view models. The bindable IsBusy, Title and Msg setters go through SetProperty,
 * which raises PropertyChanged with the calling property's name only when the value actually
 * changes. DataStore is resolved from DependencyService on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abfallkalender.Services;
using Xamarin.Forms;

namespace Abfallkalender.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public IDataStore<Models.Item> DataStore => DependencyService.Get<IDataStore<Models.Item>>();

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        string msg = string.Empty;
        public string Msg
        {
            get { return msg; }
            set { SetProperty(ref msg, value); }
        }



        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Uses the type's default equality. For an equal value nothing is stored, onChanged
            // does not run and false is returned.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied first, so a subscriber detaching between the null check and
            // the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
