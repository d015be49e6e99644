/*
 * Builds a schedule list view whose rows show a colored strip, the shift time with optional
 * comment and break lines, and the job name. One data template creates every row and binds its
 * views by name to properties of the row item, such as DetailColor, DisplayTime and BreakDetail. A
 * blue "(details)" label inside the break line has a tap recognizer. Its handler climbs four
 * Parent links to the row's ViewCell and raises lblDetailTapped with the row's ScheduleModel. That
 * walk depends on the nesting built in the template, so the two must change together.
 */
using System;
using Xamarin.Forms;
using DalviTec.Models;

namespace DalviTec.Controls
{
    public class ScheduleListView : ListView
    {
        /// <summary>
        /// Handlers get the tapped row's binding context as a ScheduleModel. They get null when the
        /// context has another type.
        /// </summary>
        public delegate void LblDetailTappedHandler(ScheduleModel model);
        public event LblDetailTappedHandler lblDetailTapped;

        /// <summary>
        /// This field is public, and the constructor installs it as ItemTemplate. A different
        /// template set later would not carry this detail-tap wiring.
        /// </summary>
        public DataTemplate cellDataTemplate;

        public ScheduleListView()
        {
            // The factory runs for each row the list creates. Every row gets fresh views and its
            // own recognizer bound to this list's Tap_Tapped.
            cellDataTemplate = new DataTemplate(() =>
                                                {
                                                    // The strip fills the narrow first column and takes
                                                    // its color from the item's DetailColor.
                                                    BoxView boxViewColor = new BoxView
                                                    {
                                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                                        HorizontalOptions = LayoutOptions.FillAndExpand
                                                    };
                                                    boxViewColor.SetBinding(VisualElement.BackgroundColorProperty, "DetailColor");

                                                    Label scheduleTime = new Label
                                                    {
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                        LineBreakMode = LineBreakMode.TailTruncation
                                                    };
                                                    // The time text comes from DisplayTime and is cut
                                                    // off with an ellipsis when it is too long for its
                                                    // column.
                                                    scheduleTime.SetBinding(Label.TextProperty, "DisplayTime");

                                                    Label employeeComment = new Label
                                                    {
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        VerticalOptions = LayoutOptions.StartAndExpand,
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                        LineBreakMode = LineBreakMode.WordWrap
                                                    };
                                                    employeeComment.SetBinding(Label.TextProperty, "Comments");
                                                    // The item's Visible property controls the comment's
                                                    // visibility, independently of BreakVisible on the
                                                    // break line.
                                                    employeeComment.SetBinding(VisualElement.IsVisibleProperty, "Visible");

                                                    Label scheduleJob = new Label
                                                    {
                                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                                        FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                                                        LineBreakMode = LineBreakMode.TailTruncation
                                                    };
                                                    scheduleJob.SetBinding(Label.TextProperty, "JobName");

                                                    Label employeeBreakDetail = new Label
                                                    {
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        VerticalOptions = LayoutOptions.StartAndExpand,
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                        LineBreakMode = LineBreakMode.WordWrap
                                                    };
                                                    employeeBreakDetail.SetBinding(Label.TextProperty, "BreakDetail");

                                                    Label employeeDetails = new Label
                                                    {
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        VerticalOptions = LayoutOptions.StartAndExpand,
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                        Text = " (details)",
                                                        TextColor = Color.Blue,
                                                        LineBreakMode = LineBreakMode.WordWrap
                                                    };
                                                    // The details link appears only when ShowMoreDetails
                                                    // is true.
                                                    employeeDetails.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreDetails");

                                                    var tapGestureRecognizer = new TapGestureRecognizer();
                                                    tapGestureRecognizer.Tapped += Tap_Tapped;
                                                    // This is the single tap recognizer in the template.
                                                    // Tap_Tapped expects its sender to be this label.
                                                    employeeDetails.GestureRecognizers.Add(tapGestureRecognizer);

                                                    // Hiding breakStack through BreakVisible hides the
                                                    // break text and the details link together.
                                                    StackLayout breakStack = new StackLayout
                                                    {
                                                        Padding = new Thickness(5, 0, 0, 0),
                                                        Orientation = StackOrientation.Horizontal,
                                                        VerticalOptions = LayoutOptions.StartAndExpand,
                                                        Spacing = 0,
                                                        Children =
                                                        {
                                                            employeeBreakDetail,
                                                            employeeDetails
                                                        }
                                                    };
                                                    breakStack.SetBinding(VisualElement.IsVisibleProperty, "BreakVisible");

                                                    // The first column is a fixed 10 units, and the rest
                                                    // of the width is split 2:1; for a 310-unit width
                                                    // that gives 10, 200 and 100. The row height is the
                                                    // device height over ten; for example, 800 / 10 =
                                                    // 80.
                                                    Grid grid = new Grid
                                                    {
                                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                                        RowDefinitions = { new RowDefinition { Height = new GridLength(App.DeviceHeight / 10, GridUnitType.Absolute) } },
                                                        ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                                                                              new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                                                                              new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }
                                                    };
                                                    // Children are placed by column and row index: the
                                                    // strip in column 0, the time stack in column 1 and
                                                    // the job in column 2, all in row 0.
                                                    grid.Children.Add(boxViewColor, 0, 0);
                                                    // This middle StackLayout is the parent of
                                                    // breakStack. Tap_Tapped passes through it on its
                                                    // way up to the grid.
                                                    grid.Children.Add(new StackLayout { Padding = new Thickness(10, 0, 0, 0), Spacing = 0, Children = { scheduleTime, employeeComment, breakStack } }, 1, 0);
                                                    grid.Children.Add(scheduleJob, 2, 0);

                                                    // The grid is the ViewCell's direct View, which is
                                                    // the last hop of Tap_Tapped's parent walk.
                                                    return new ViewCell
                                                    {
                                                        View = grid
                                                    };
                                                });
            ItemTemplate = cellDataTemplate;
        }

        /// <summary>
        /// Follows Parent from the details label to breakStack, then to the middle stack, then to
        /// the grid, then to the ViewCell. These four hops match the template's nesting, and the
        /// handler then passes the cell's binding context to subscribers.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            var detailLabel = sender as Label;
            var breakStack = detailLabel.Parent as StackLayout;
            var stack = breakStack.Parent as StackLayout;
            var grid = stack.Parent as Grid;
            var viewCell = grid.Parent as ViewCell;

            // The event is not raised when no handler is attached.
            lblDetailTapped?.Invoke(viewCell.BindingContext as ScheduleModel);
        }
    
}
}
