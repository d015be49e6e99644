/*
 * Shows a list of employee activities, choosing one of three cell layouts for each row from the
 * item's Type text. The constructor builds one DataTemplate each for request-off, shift-trade and
 * request-to-work entries. It then hands all three to the nested selector, which becomes the
 * list's ItemTemplate. Whenever the list needs a row, the selector reads the item's Type and
 * returns the matching template. That template's factory then builds labels whose text is bound by
 * property name to the row's item.
 */
using System;
using Xamarin.Forms;
using DalviTec.Models;

namespace DalviTec.Controls
{
    public class EmployeeActivityListView : ListView
    {
        /// <summary>
        /// Hold the three templates built in the constructor; they are assigned before the selector
        /// is created at the end of the constructor, so the selector receives non-null references.
        /// </summary>
        DataTemplate requestOffTemplate, shiftTradeTemplate, requestToWorkTemplate;

        /// <summary>
        /// Maps an activity's Type string to one of three templates supplied through its settable
        /// properties; it holds no other state and does not create templates itself.
        /// </summary>
        public class ActivityDataTemplateSelector : DataTemplateSelector
        {
            public DataTemplate requestOffTemplate { get; set; }
            public DataTemplate shiftTradeTemplate { get; set; }
            public DataTemplate requestToWorkTemplate { get; set; }
            /// <summary>
            /// Each item must be an EmployeeActivityModel: any other type makes the cast throw
            /// InvalidCastException, and a null item casts to null and then fails with
            /// NullReferenceException when Type is read.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                DataTemplate returnTemplate = null;
                EmployeeActivityModel activity = (EmployeeActivityModel)item;
                // The string comparison is exact and case-sensitive, so "request off" or "Request
                // Off " with a trailing space matches no case.
                switch (activity.Type)
                {
                    case "Request Off":
                        returnTemplate = requestOffTemplate;
                        break;
                    case "Shift Trade":
                        returnTemplate = shiftTradeTemplate;
                        break;
                    case "Request To Work":
                        returnTemplate = requestToWorkTemplate;
                        break;
                }
                // Stays null when Type matches none of the three cases, or when the matching
                // template property was never set.
                return returnTemplate;
            }
        }

        /// <summary>
        /// Builds the three row layouts first and installs the selector last, because the selector
        /// copies the field values at the moment it is created.
        /// </summary>
        public EmployeeActivityListView()
        {
            // The factory lambda runs each time the list creates a cell from this template, so
            // every row gets its own fresh labels rather than sharing one set.
            requestOffTemplate = new DataTemplate(() =>
            {
                Label Request_Off_Time = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Binding paths are plain strings resolved at runtime against the row's item, so
                // renaming a model property does not cause a compile error here.
                Request_Off_Time.SetBinding(Label.TextProperty, new Binding("DisplayTimeRequestOff"));
                Label Request_Off_Status = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Request_Off_Status.SetBinding(Label.TextProperty, new Binding("Status"));
                Label lblRequest_Off_Comment = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblRequest_Off_Comment.SetBinding(Label.TextProperty, new Binding("CommentRequestOff"));

                Label lbl_Request_Off_at = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lbl_Request_Off_at.SetBinding(Label.TextProperty, new Binding("RequestedAt"));
                // The time and status sit side by side in one auto-height row; the comment and
                // requested-at labels stack below the grid in the outer StackLayout.
                Grid mainGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand

                };
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // Star widths split the space left after any fixed columns in a 3:1 ratio, so a
                // 400-unit-wide grid gives 300 to the time label and 100 to the status label.
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.0, GridUnitType.Star) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainGrid.Children.Add(Request_Off_Time, 0, 0);
                mainGrid.Children.Add(Request_Off_Status, 1, 0);
                // The left padding of 10 plus the ContentView's extra 10 indents the comment 20
                // units from the cell edge, while the grid and requested-at label sit at 10.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(10, 5, 5, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                                 mainGrid,
                                 new ContentView {Padding = new Thickness(10, 0, 0, 0),Content =   lblRequest_Off_Comment},
                                 lbl_Request_Off_at,
                          }
                    }
                };
            });
            // Shift-trade rows show the time and job name side by side, then the list-box name and
            // the comment, each indented, then the sent time at the bottom.
            shiftTradeTemplate = new DataTemplate(() =>
            {
                Label lblShiftTradeScheduleName = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.EndAndExpand,

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // ListBoxName fills the indented line directly under the time/job row and is not
                // in the grid.
                lblShiftTradeScheduleName.SetBinding(Label.TextProperty, new Binding("ListBoxName"));
                Label lblscheduleTimeName = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblscheduleTimeName.SetBinding(Label.TextProperty, new Binding("DisplayTime"));

                // This is the only label in the file sized with NamedSize.Default rather than
                // NamedSize.Small, so the job name renders larger than the other text in the row.
                Label lblscheduleJobName = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblscheduleJobName.SetBinding(Label.TextProperty, new Binding("JobName"));
                Label lblShiftTradeComment = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblShiftTradeComment.SetBinding(Label.TextProperty, new Binding("CommentShiftTrade"));

                Label lbl_ShiftTrade_Sent = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lbl_ShiftTrade_Sent.SetBinding(Label.TextProperty, new Binding("RequestedAtShiftTrade"));
                Grid mainGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // A 2:1 star split gives the time two thirds of the width, so a 300-unit grid
                // yields 200 for the time and 100 for the job name.
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainGrid.Children.Add(lblscheduleTimeName, 0, 0);
                mainGrid.Children.Add(lblscheduleJobName, 1, 0);
                // Children stack top to bottom in the order listed: grid, indented schedule name,
                // indented comment, then the sent label aligned to the end.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(10, 5, 5, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,

                        Children = {
                                 mainGrid,new ContentView {Padding = new Thickness(10, 0, 0, 0),Content = lblShiftTradeScheduleName},
                                   new ContentView {Padding = new Thickness(10, 0, 0, 0),
                                  Content = lblShiftTradeComment}
                                  ,lbl_ShiftTrade_Sent,
                            }
                    }
                };
            });
            // Unlike the other two layouts, this one uses no grid: three labels stack vertically,
            // with only the comment indented.
            requestToWorkTemplate = new DataTemplate(() =>
            {
                Label lbl_Request_To_Work_Desired_Shift = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // RequestedDate is shown as the first line of the cell, above the comment and the
                // sent date.
                lbl_Request_To_Work_Desired_Shift.SetBinding(Label.TextProperty, new Binding("RequestedDate"));
                Label lbl_Request_To_Work_Sent_at = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lbl_Request_To_Work_Sent_at.SetBinding(Label.TextProperty, new Binding("SentDate"));
                Label lbl_Request_To_Work_Comment = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The comment line binds MsgBody, not a Comment-named property as the other two
                // templates do.
                lbl_Request_To_Work_Comment.SetBinding(Label.TextProperty, new Binding("MsgBody"));

                // Order here is desired shift, indented comment, then sent date, so the sent date
                // appears last even though it was declared before the comment label.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(10, 5, 5, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                                 lbl_Request_To_Work_Desired_Shift,
                                   new ContentView {Padding = new Thickness(10, 0, 0, 0),
                                  Content =  lbl_Request_To_Work_Comment},
                                 lbl_Request_To_Work_Sent_at
                            }
                    }
                };
            });
            // The three fields are copied into the selector's properties by reference; reassigning
            // a field after this line would not change what the selector returns.
            ItemTemplate = new ActivityDataTemplateSelector() { requestOffTemplate = requestOffTemplate, shiftTradeTemplate = shiftTradeTemplate, requestToWorkTemplate = requestToWorkTemplate };
        }
    }
}
