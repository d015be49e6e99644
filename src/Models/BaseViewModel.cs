/*
 * Gives view models change notification. A setter helper raises PropertyChanged only when the
 * value really changes, and a virtual Initialize hook completes at once by default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalviTec.Models
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public INavigation Navigation { get; set; }

        internal virtual Task Initialize(params object[] args) => Task.FromResult(0);

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When called from a property setter, the caller's name fills propertyName, so setting
        /// Title to a new value raises Title. Setting an equal value raises nothing.
        /// </summary>
        protected void SetObservableProperty<T>(ref T field, T value, [CallerMemberName]
            string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
