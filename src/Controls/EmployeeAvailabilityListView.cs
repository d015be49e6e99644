/*
 * A list view whose rows show an employee name with the RequestedAt value indented beneath it,
 * both bound by name to each item.
 */
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class EmployeeAvailabilityListView : ListView
    {
        /// <summary>
        /// Exposed publicly; the constructor also installs it as ItemTemplate.
        /// </summary>
        public DataTemplate cellDataTemplate;
        public EmployeeAvailabilityListView()
        {
            // The factory runs for each cell created, so every row gets its own labels and
            // bindings against that row's item.
            cellDataTemplate = new DataTemplate(() =>
            {
                var EmployeeName = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                EmployeeName.SetBinding(Label.TextProperty, "EmployeeName");

                // A small font with tail truncation keeps this value to a single line.
                var RequestedAt = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                RequestedAt.SetBinding(Label.TextProperty, "RequestedAt");

                // The inner stack's left padding of 10 indents RequestedAt under the name, and its
                // top and bottom padding of 5 separates it from the name and the next row.
                var stackLayout = new StackLayout
                {
                    Children =
                    {
                        RequestedAt,
                    },
                    Padding = new Thickness(10, 5 , 0, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children =
                        {
                            EmployeeName,
                            stackLayout,
                        },
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Padding = new Thickness(5),
                    }
                };
            });

            ItemTemplate = cellDataTemplate;
        }
    }
}
