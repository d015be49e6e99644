/*
 * Builds a list view whose rows show an employee's name and time on the left and the job and shift
 * cost on the right, with optional comment and break lines below. One data template creates every
 * row and binds its labels by name to properties of the row's item, so the bound model must have
 * those property names. A blue "(details)" label in the break line has a tap recognizer. Its
 * handler climbs from the label to the row's ViewCell and raises lblDetailTapped with the row's
 * ScheduleModel. That climb depends on the exact nesting built in the template.
 */
using System;
using Xamarin.Forms;
using DalviTec.Models;

namespace DalviTec.Controls
{
    public class RosterListView : ListView
    {
        /// <summary>
        /// Subscribers receive the tapped row's binding context cast to ScheduleModel. They get
        /// null when the context is of another type.
        /// </summary>
        public delegate void LblDetailTappedHandler(ScheduleModel model);
        public event LblDetailTappedHandler lblDetailTapped;

        /// <summary>
        /// This field is public, so callers can read or reuse the row template. The constructor
        /// assigns it to ItemTemplate.
        /// </summary>
        public DataTemplate cellDataTemplate;

        public RosterListView() : base()
        {
            // The factory runs once for each row the list creates. Each row therefore gets its own
            // labels and its own tap recognizer wired to this list's handler.
            cellDataTemplate = new DataTemplate(() =>
            {
                Label employeeName = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                employeeName.SetBinding(Label.TextProperty, "EmployeeName");

                Label employeeTime = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                employeeTime.SetBinding(Label.TextProperty, "DisplayTime");

                Label employeeJob = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                employeeJob.SetBinding(Label.TextProperty, "JobName");

                Label scheduleShiftCost = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                scheduleShiftCost.SetBinding(Label.TextProperty, "ShiftCost");
                // The cost label is hidden when the item's ShowShiftCost is false, which leaves
                // the job name alone in the right column.
                scheduleShiftCost.SetBinding(VisualElement.IsVisibleProperty, "ShowShiftCost");

                Label employeeComment = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                employeeComment.SetBinding(Label.TextProperty, "Comments");
                // The item's Visible property controls the comment's visibility, separately from
                // the break line's BreakVisible.
                employeeComment.SetBinding(VisualElement.IsVisibleProperty, "Visible");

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
                // The details link shows only when ShowMoreDetails is true. It is the only element
                // in the template given a tap recognizer.
                employeeDetails.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreDetails");

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += Tap_Tapped;
                employeeDetails.GestureRecognizers.Add(tapGestureRecognizer);

                StackLayout breakStack = new StackLayout
                {
                    Padding = new Thickness(5, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children =
                    {
                        employeeBreakDetail,
                        employeeDetails
                    }
                };
                // Hiding breakStack hides the break text and the details link together.
                breakStack.SetBinding(VisualElement.IsVisibleProperty, "BreakVisible");

                // Two equal star columns split the width in half. The single row is a fixed
                // fraction of the device height; for example, a device height of 720 gives a row
                // of 720 / 9 = 80 units.
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions = { new RowDefinition { Height = new GridLength(App.DeviceHeight / 9, GridUnitType.Absolute), } },
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                    Children =
                    {
                        { new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Children = { employeeName, employeeTime } }, 0, 0 },
                        { new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Children = { employeeJob, scheduleShiftCost } }, 1, 0 }
                    }
                };

                // The cell stacks the grid, the comment and the break line vertically. Tap_Tapped
                // assumes this StackLayout is the ViewCell's direct View, so wrapping it in
                // another container breaks that handler's parent walk.
                return new ViewCell
                {
                    View = new StackLayout()
                    {
                        Padding = new Thickness(10, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Orientation = StackOrientation.Vertical,

                        Children =
                        {
                            {grid},
                            {employeeComment},
                            {breakStack}
                        }
                    }
                };
            });

            ItemTemplate = cellDataTemplate;
        }

        /// <summary>
        /// Walks from the label to breakStack, then to the cell's StackLayout, then to the
        /// ViewCell. These three Parent hops match the template's nesting, and the walk then hands
        /// the cell's binding context to subscribers.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            var detailLabel = sender as Label;
            var breakStack = detailLabel.Parent as StackLayout;
            var cellStack = breakStack.Parent as StackLayout;
            var viewCell = cellStack.Parent as ViewCell;

            // The null-conditional call skips raising the event when nothing has subscribed.
            lblDetailTapped?.Invoke(viewCell.BindingContext as ScheduleModel);
        }
    }
}
