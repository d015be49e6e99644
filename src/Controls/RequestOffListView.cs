/*
 * A grouped list view that shows request-off entries in one of three row layouts and puts a bold
 * header above each group. The constructor builds three row templates, and each one creates a
 * two-column grid: a stack of bound labels on the left and a comment label on the right. The
 * templates then go to a RequestOffDataTemplateSelector, which becomes the item template and picks
 * a layout for each row. Rows bind to item properties by name, so every item type shown here needs
 * DisplayTime, RequestedAt, Status, Comment and, where used, EmployeeName.
 */
using Xamarin.Forms;
using DalviTec.Helpers;

namespace DalviTec.Controls
{
    public class RequestOffListView : ListView
    {
        /// <summary>
        /// Row template that shows the time, submit date and status but no employee name; the
        /// selector receives it under the same name.
        /// </summary>
        DataTemplate employeeTemplate;
        /// <summary>
        /// Row template that leads with the employee name in place of the time.
        /// </summary>
        DataTemplate dateTemplate;
        /// <summary>
        /// Row template with the most lines, showing the time, employee name, submit date and
        /// status.
        /// </summary>
        DataTemplate jobTemplate;

        public RequestOffListView()
        {
            // The factory runs once for each cell the list creates, so every row gets its own new
            // labels and no view is shared between rows.
            employeeTemplate = new DataTemplate(() =>
            {
                // CenterAndExpand lets this first line take any spare height in the stack, while
                // the lines below keep their natural size at Start.
                Label lblDate = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The path is a plain property name with no converter or format, so the label
                // shows whatever text the bound value gives.
                lblDate.SetBinding(Label.TextProperty, "DisplayTime");

                Label lblSubmitDate = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // RequestedAt is bound as it is, so any date formatting has to happen on the item
                // itself.
                lblSubmitDate.SetBinding(Label.TextProperty, "RequestedAt");

                // The comment sits alone in the narrow right column and is centred both ways;
                // TailTruncation keeps long comments on one line and cuts the end off instead of
                // making the row taller.
                Label lblComment = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblComment.SetBinding(Label.TextProperty, "Comment");

                Label lblStatus = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblStatus.SetBinding(Label.TextProperty, "Status");


                // The order of the children sets the top-to-bottom order of the lines. The padding
                // adds 10 on the left and 5 above and below, with none on the right, next to the
                // comment column.
                var stack = new StackLayout
                {
                    Padding = new Thickness(10, 5, 0, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        lblDate,
                        lblSubmitDate,
                        lblStatus
                    }
                };

                // The single Auto row makes the grid exactly as tall as its tallest child, here
                // the label stack, so row height follows the number of lines.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            // Star widths split the row 3:1. On a 400-unit-wide row the stack gets
                            // 300 and the comment gets 100.
                            Width = new GridLength(3, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                    },
                };


                // Add(view, left, top) puts the stack in column 0 and row 0.
                grid.Children.Add(stack, 0, 0);
                // The comment goes in column 1 of the same row, beside the stack rather than under
                // it.
                grid.Children.Add(lblComment, 1, 0);
                // The list needs each template to return a Cell, so the grid is wrapped in a
                // ViewCell.
                return new ViewCell { View = grid };

            });

            // Same grid and column split as the first template, but the top line is EmployeeName
            // in place of DisplayTime.
            dateTemplate = new DataTemplate(() =>
            {

                Label lblSubmitDate = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblSubmitDate.SetBinding(Label.TextProperty, "RequestedAt");

                Label lblComment = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblComment.SetBinding(Label.TextProperty, "Comment");

                Label lblStatus = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblStatus.SetBinding(Label.TextProperty, "Status");


                // The name label takes the CenterAndExpand slot that the time label has in the
                // first template.
                Label lblEmployeeName = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblEmployeeName.SetBinding(Label.TextProperty, "EmployeeName");

                // Name, then submit date, then status; this layout does not show DisplayTime.
                var stack = new StackLayout
                {
                    Padding = new Thickness(10, 5, 0, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        lblEmployeeName,
                        lblSubmitDate,
                        lblStatus
                    }
                };

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(3, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                    },
                };


                grid.Children.Add(stack, 0, 0);
                grid.Children.Add(lblComment, 1, 0);
                return new ViewCell { View = grid };

            });

            // Holds all the fields of the other two templates, so its rows come out taller, at
            // four lines.
            jobTemplate = new DataTemplate(() =>
            {
                Label lblDate = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Both DisplayTime and EmployeeName use CenterAndExpand, so any spare height in
                // the stack is shared between the two top lines.
                lblDate.SetBinding(Label.TextProperty, "DisplayTime");

                Label lblEmployeeName = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblEmployeeName.SetBinding(Label.TextProperty, "EmployeeName");

                Label lblSubmitDate = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblSubmitDate.SetBinding(Label.TextProperty, "RequestedAt");

                Label lblComment = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblComment.SetBinding(Label.TextProperty, "Comment");

                Label lblStatus = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblStatus.SetBinding(Label.TextProperty, "Status");


                // Four children make this the tallest stack. Since the grid row is Auto, these
                // cells grow to fit it.
                var stack = new StackLayout
                {
                    Padding = new Thickness(10, 5, 0, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        lblDate,
                        lblEmployeeName,
                        lblSubmitDate,
                        lblStatus
                    }
                };

                // Same 3:1 grid as the other templates, so the comment column lines up across all
                // three row layouts.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(3, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                    },
                };


                grid.Children.Add(stack, 0, 0);
                grid.Children.Add(lblComment, 1, 0);
                return new ViewCell { View = grid };
            });

            // This runs only after all three templates are built. If it ran earlier, the selector
            // would get null templates, because the object initializer copies the field values as
            // they are at this moment.
            ItemTemplate = new RequestOffDataTemplateSelector
            {
                employeeTemplate = employeeTemplate,
                dateTemplate = dateTemplate,
                jobTemplate = jobTemplate
            };


            // With grouping on, the ItemsSource has to be a collection of groups, and each group
            // is itself a list of items that also exposes a Key property.
            IsGroupingEnabled = true;
            // The header template is used once for each group, not for each item.
            GroupHeaderTemplate = new DataTemplate(() =>
            {

                // The colour comes from CustomColor in DalviTec.Helpers and goes through
                // ToFormsColor. The bold medium font sets headers apart from the small black row
                // text.
                Label lblName = new Label
                {
                    TextColor = CustomColor.lime_500.ToFormsColor(),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // Binds to the group's Key, so each group object, not its items, must have that
                // property.
                lblName.SetBinding(Label.TextProperty, new Binding("Key"));

                // The padding of 8 above and 2 below pushes the header away from the previous
                // group's last row and keeps it close to its own rows.
                var lblContainer = new ContentView
                {
                    Padding = new Thickness(0, 8, 0, 2),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = lblName
                };


                // Zero padding and spacing leave the ContentView's padding as the only space
                // around the header text.
                var stack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    Spacing = 0
                };
                // The stack holds only the label container, so the header is exactly one line high
                // plus that padding.
                stack.Children.Add(lblContainer);
                // Like the row templates, the header must be a Cell, so the stack is wrapped in a
                // ViewCell.
                return new ViewCell { View = stack };

            });

        }
    }
}
