/*
 * A calendar-style list that lays out each item as one fixed-height row of three columns: start
 * and end dates stacked on the left, a thin colored divider, then the title. The constructor
 * builds a DataTemplate whose factory creates a new ViewCell for every row, binding its labels to
 * DisplayStartDate, DisplayEndDate, ShowEndDate and Title on that row's item. The template is kept
 * in a public field and also set as the list's ItemTemplate.
 */
using Xamarin.Forms;
using DalviTec.Helpers;

namespace DalviTec.Controls
{
    public class CalendarListView : ListView
    {
        /// <summary>
        /// Holds the same template given to ItemTemplate; assigning a new one here later does not
        /// change ItemTemplate unless it is reassigned too.
        /// </summary>
        public DataTemplate cellDataTemplate;
        public CalendarListView()
        {
            // The lambda runs once per created cell, so every control below, and the divider
            // color, is made fresh for each row.
            cellDataTemplate = new DataTemplate(() =>
            {
                Label lblStartDate = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblStartDate.SetBinding(Label.TextProperty, "DisplayStartDate");

                Label lblEndDate = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblEndDate.SetBinding(Label.TextProperty, "DisplayEndDate");
                // When ShowEndDate is false the end date is hidden, leaving only the start date in
                // the stack.
                lblEndDate.SetBinding(Label.IsVisibleProperty, "ShowEndDate");

                // A one-unit-wide vertical line, inset by 5 at top and bottom, that separates the
                // dates from the title.
                BoxView boxView = new BoxView()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 1,
                    Margin = new Thickness(0, 5),
                    Color = Utility.GetRandomLightColor()
                };

                Label title = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                title.SetBinding(Label.TextProperty, "Title");

                StackLayout dateStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        lblStartDate,
                        lblEndDate
                    }
                };

                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            // The row is one fifteenth of App.DeviceHeight; for example, 900 gives
                            // a row 60 high.
                            Height = new GridLength(App.DeviceHeight / 15,GridUnitType.Absolute)
                        }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            // Star widths split the width 1:1:3, so 500 units of width give
                            // columns of 100, 100 and 300.
                            Width = new GridLength(1,GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1,GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(3,GridUnitType.Star)
                        }
                    }
                };
                grid.Children.Add(dateStack, 0, 0);
                grid.Children.Add(boxView, 1, 0);
                grid.Children.Add(title, 2, 0);

                return new ViewCell
                {
                    View = grid
                };
            });
            this.ItemTemplate = cellDataTemplate;
        }
    }
}
