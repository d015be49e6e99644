/*
 * Holds the data for one tab of employee activity: a title, an icon source, a picker flag and a
 * list of activity records, plus a placeholder message that shows only while the list is empty.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalviTec.Models
{
    public class EmployeeActivityViewModel : BaseViewModel, Helpers.ITabProvider
    {
        private string _noItem;
        public EmployeeActivityViewModel()
        {
        }
        public string Title { get; set; }
        public string ImageSource { get; set; }
        public bool HasPicker { get; set; }
        public List<EmployeeActivityModel> List { get; set; }
        public string NoItem
        { 
            get
            {
                // Any item in the list hides the stored placeholder by returning an empty string;
                // the getter reads List.Count, so List must be set before NoItem is read.
                if (List.Count > 0)
                    return "";
                else
                    return _noItem;
            }
            set
            {
                _noItem = value;
            }
        }
    }
}
