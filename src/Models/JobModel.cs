/*
 * Represents one job by its code and name, with a selection flag that notifies bindings when it
 * changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalviTec.Models
{
    public class JobModel : INotifyPropertyChanged
    {
        private bool selected;
        public short JobCode { get; set; }
        public string JobName { get; set; }

        /// <summary>
        /// Selection is UI state only: JsonIgnore keeps it out of serialized JSON, and every set
        /// raises isSelected, even when the value does not change.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool isSelected
        {
            get
            {
                return this.selected;
            }
            set
            {
                this.selected = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isSelected"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// General helper that raises PropertyChanged for a named property; the isSelected setter
        /// raises the event directly instead of calling it.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
