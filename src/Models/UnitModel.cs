/*
 * Holds a selectable unit entry whose selection flag notifies bound views when set.
 */
using System;
using System.ComponentModel;


namespace DalviTec.Models
{
    public class UnitModel : INotifyPropertyChanged
    {
        public Int32 MemberID { get; set; }
        public String MemberName { get; set; }
        public String MemberType { get; set; }

        public String ParentsList { get; set; }
        bool selected;
        /// <summary>
        /// Attaches to isSelected, keeping selection out of JSON; its setter raises PropertyChanged
        /// on every assignment, even when the value is unchanged.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]

        public bool isSelected { get { return selected; } set { selected = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("isSelected")); } } }

        public UnitModel()
        {
            selected = false;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }




    }
}
