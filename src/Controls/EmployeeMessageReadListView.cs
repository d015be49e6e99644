/*
 * A list view showing who has read a message. Each row pairs an employee name with a check image
 * whose visibility is bound to the row's Visible value. A fixed header reuses the rows' 7:3 column
 * split, so its Employee Name and Read captions line up with the cells below. A thin gray divider
 * follows the header.
 */
using DalviTec.Helpers;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class EmployeeMessageReadListView : ListView
    {
        public EmployeeMessageReadListView()
        {
            // The factory builds fresh views for each cell, so each row binds its own label and
            // image to its item.
            this.ItemTemplate = new DataTemplate(() =>
            {
                Label lblText = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                lblText.SetBinding(Label.TextProperty, "EmployeeName");

                // Visibility follows the item's Visible property, so rows whose Visible is false
                // show only the name.
                Image imgRead = new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Source = "checked.png",
                    Aspect = Aspect.AspectFit,
                };
                imgRead.SetBinding(IsVisibleProperty, "Visible");

                // Star widths split the row 7:3; for a 300-wide row, the name gets 210 and the
                // check gets 90.
                Grid gridText = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition() {Height=new GridLength(1, GridUnitType.Star)},
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition() {Width=new GridLength(7, GridUnitType.Star)},
                        new ColumnDefinition() {Width=new GridLength(3, GridUnitType.Star)},
                    }
                };
                gridText.Children.Add(lblText, 0, 0);
                gridText.Children.Add(imgRead, 1, 0);

                return new ViewCell
                {
                    View = gridText,
                };
            });

            // A fixed row height of 30 applies to every row, so cells do not size to their
            // content.
            this.RowHeight = 30;

            // Uses the same 7:3 column definitions as the row grid, so the captions sit over their
            // columns.
            Grid gridHeader = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                    {
                        new RowDefinition() {Height=new GridLength(1, GridUnitType.Star)},
                    },
                ColumnDefinitions = {
                        new ColumnDefinition() {Width=new GridLength(7, GridUnitType.Star)},
                        new ColumnDefinition() {Width=new GridLength(3, GridUnitType.Star)},
                    }
            };
            gridHeader.Children.Add(new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Employee Name",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),

            }, 0, 0);
            // End alignment pushes this caption to the right edge of its column, above the check
            // image.
            gridHeader.Children.Add(new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Read",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),

            }, 1, 0);

            // Holds the caption grid and a 1-unit-high gray BoxView that acts as a divider line; a
            // spacing of 5 separates them.
            StackLayout stackLayout = new StackLayout
            {
                Spacing = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    gridHeader,
                    new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        Color = CustomColor.gray_300.ToFormsColor(),
                    },
                }
            };
            // Assigned as Header, so it is shown once above the rows.
            Header = stackLayout;
        }
    }
}
