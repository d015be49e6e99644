/*
 * A list view of jobs in which each row is a checkbox and a job name. Its rows come from its own
 * observable collection, and checkbox changes are reported through one event.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using DalviTec.Helpers;
using Messier16.Forms.Controls;
using DalviTec.Models;
using Xamarin.Essentials;

namespace DalviTec.Controls
{
    public class JobListView : ListView, INotifyPropertyChanged
    {
        /// <summary>
        /// Set as ItemsSource in the constructor, so adding or removing jobs here updates the list
        /// through collection-change notifications.
        /// </summary>
        public ObservableCollection<JobModel> listJob { get; } = new ObservableCollection<JobModel>();
        public DataTemplate cellDataTemplate;

        /// <summary>
        /// Handlers receive the checkbox itself; its BindingContext is the row's JobModel.
        /// </summary>
        public delegate void CheckBoxChangedHandler(Checkbox checkboxJob);
        public event CheckBoxChangedHandler CheckboxChecked;

        public JobListView()
        {
            this.ItemsSource = listJob;

            cellDataTemplate = new DataTemplate(() =>
            {
                Checkbox cbJob = new Checkbox
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                cbJob.SetBinding(Checkbox.CheckedProperty, "isSelected");

                // Every row's checkbox forwards its CheckedChanged to CheckboxChecked; with no
                // subscribers, the null-conditional call does nothing.
                cbJob.CheckedChanged += (s, e) =>
                {
                    CheckboxChecked?.Invoke(cbJob);
                };

                Label lblJobName = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                // Bound to JobName and truncated at the tail, so long names stay on one line.
                lblJobName.SetBinding(Label.TextProperty, "JobName");

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children =
                        {
                            cbJob,
                            lblJobName
                        },
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    }
                };
            });

            ItemTemplate = cellDataTemplate;

        }
    }

}
