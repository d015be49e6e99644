/*
 * Chooses the template for each row of a manager's request-off list from the item's SortBy value,
 * so the row layout follows the selected sort.
 */
using DalviTec.Models;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class RequestOffDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate employeeTemplate { get; set; }
        public DataTemplate dateTemplate { get; set; }
        public DataTemplate jobTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate result = null;

            var data = item as ManagerRequestOffModel;

            // Only the exact strings "Employee", "Date" and "Job Name" pick a template. Any other
            // value leaves result null.
            switch(data.SortBy)
            {
                case "Employee":
                    result = employeeTemplate;
                    break;
                case "Date":
                    result = dateTemplate;
                    break;
                case "Job Name":
                    result = jobTemplate;
                    break;
            }

            return result;
        }
    }
}
