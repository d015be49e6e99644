/*
 * Builds a list view for shift trades whose rows show a name and time stacked on the left and the
 * job name on the right. One data template makes each row, binds its labels by property name to
 * ListBoxName, DisplayTime and JobName on the row item, and colors all text black. No taps or
 * events are wired.
 */
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class ShiftTradeListView : ListView
    {
        public DataTemplate cellDataTemplate;

        public ShiftTradeListView() : base()
        {
            // The factory runs for each row the list creates, so every row gets its own labels and
            // grid.
            cellDataTemplate = new DataTemplate(() =>
            {
                Label employeeName = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                employeeName.SetBinding(Label.TextProperty, "ListBoxName");

                Label employeeTime = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                employeeTime.SetBinding(Label.TextProperty, "DisplayTime");

                Label employeeJob = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                employeeJob.SetBinding(Label.TextProperty, "JobName");
                
                // The left column gets two thirds of the width and the job column one third; for
                // example, a 300-unit width splits into 200 and 100. The row is a tenth of the
                // device height.
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions = { new RowDefinition { Height = new GridLength(App.DeviceHeight / 10, GridUnitType.Absolute) } },
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                    Children = { { new StackLayout { Padding = new Thickness(10, 0, 0, 0), Children = { employeeName, employeeTime } }, 0, 0 }, { employeeJob, 1, 0 } }
                };

                return new ViewCell
                {
                    View = grid
                };
            });

            // Installing the template here means rows use it unless a caller replaces
            // ItemTemplate.
            ItemTemplate = cellDataTemplate;
        }
    }
}
