/*
 * Presents one pending shift trade for approval or rejection, built entirely in code from the
 * ShiftTradeModel passed to the constructor. The constructor works out the shift length and unpaid
 * break time and derives each employee's hours after the trade. It then lays out the shift
 * details, the hour tables and the two action buttons once; nothing is bound, so the labels are a
 * snapshot. Each time the page appears it asks the service whether calendar events are enabled
 * and, if so, loads that day's events into a list whose rows open a detail popup. Approve and
 * Reject each ask for confirmation, post the model through ServiceController, report the outcome
 * in an alert and pop the page only on success.
 */
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// Fields hold the trade and the controls that OnAppearing and the event handlers change after
    /// the constructor has built the layout.
    /// </summary>
    public class ApproveShiftTradePage : ContentPage
    {
        /// <summary>
        /// Set only by getCalendarEvents; it stays null until a request succeeds, and a later
        /// failed request leaves the previously loaded list in place.
        /// </summary>
        private List<CalendarModel> calendarModelList;
        /// <summary>
        /// The trade being shown; approve and reject post this same instance, and its StartTime
        /// picks the calendar day that getCalendarEvents loads.
        /// </summary>
        private ShiftTradeModel model;
        /// <summary>
        /// Taken from PopupNavigation.Instance in the constructor; used to push event popups and to
        /// find and remove them again when their OK button is tapped.
        /// </summary>
        private IPopupNavigation navCal;
        /// <summary>
        /// Holds only the most recently opened popup; BtnOK_Clicked removes the popup whose OK was tapped.
        /// </summary>
        private PopupCalendarDetailPage popupCalendar;
        /// <summary>
        /// Lists the day's calendar events; getCalendarEvents sets its height from the event count,
        /// and tapping a row opens a popup.
        /// </summary>
        private CalendarListView calendarListView;
        /// <summary>
        /// Wraps the calendar header, list and divider so OnAppearing can show or hide the whole
        /// block with one IsVisible switch.
        /// </summary>
        private StackLayout layoutCalendar;
        /// <summary>
        /// Starts hidden so the page does not claim the day is empty before events have been
        /// requested; getCalendarEvents shows it in place of the list when no events come back.
        /// </summary>
        private Label lblNoCalendarEvent;
        /// <summary>
        /// Their Clicked handlers are attached in the constructor, and each opens a confirmation
        /// before anything is posted.
        /// </summary>
        private CustomButton btnApprove, btnReject;

        /// <summary>
        /// Builds the full layout in one pass and computes every derived number here from
        /// inputModel, so it must not be null: its fields are read straight away.
        /// </summary>
        public ApproveShiftTradePage(ShiftTradeModel inputModel)
        {
            // Contents are added further down; OnAppearing later shows or hides the whole block
            // depending on the calendar setting.
            layoutCalendar = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            
            lblNoCalendarEvent = new Label
            {
                TextColor = Color.Black,
                Text = "No Calendar Events",
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                IsVisible = false
            };

            // Approve and Reject differ only in text and color; each fills one half of the button
            // grid built near the end.
            btnApprove = new CustomButton
            {
                Text = "Approve",
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            btnReject = new CustomButton
            {
                Text = "Reject",
                BackgroundColor = CustomColor.red_300.ToFormsColor(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Title = "Approve Shift Trade";
            model = inputModel;

            // The same popup service instance is used both to push calendar popups and to remove
            // them.
            navCal = PopupNavigation.Instance;

            // Sums the minutes of unpaid breaks only; a paid break adds 0. Example: an unpaid
            // 30-minute break plus a paid 15-minute break gives 30, and dividing by 60 below turns
            // that into 0.5 hours.
            var unpaidBreakMinutes = (model.Break1IsPaid ? 0 : model.Break1Length) +
                (model.Break2IsPaid ? 0 : model.Break2Length) +
                (model.Break3IsPaid ? 0 : model.Break3Length) +
                (model.Break4IsPaid ? 0 : model.Break4Length) +
                (model.Break5IsPaid ? 0 : model.Break5Length);

            // The length includes break time, as fractional hours from EndTime minus StartTime.
            // Example: 9:00 to 17:00 gives 8.0, while 9:00 to 17:20 gives 8.333…, which the labels
            // print unrounded.
            TimeSpan shiftLength = inputModel.EndTime - inputModel.StartTime;
            var shiftLengthHour = shiftLength.TotalHours;
            // The trading employee loses the full shift length, breaks included, and the result is
            // clamped at 0 so it never goes negative. Example: 5 remaining hours minus an 8-hour
            // shift gives -3, which is kept as 0.
            var tradingEmployeeRemainingAfter = inputModel.EmployeeTradingHourRemaining - shiftLengthHour < 0 ? 0 : inputModel.EmployeeTradingHourRemaining - shiftLengthHour;
            // Same subtraction and clamp, applied to the trading employee's total hours.
            var tradingEmployeeTotalAfter = inputModel.EmployeeTradingHourTotal - shiftLengthHour < 0 ? 0 : inputModel.EmployeeTradingHourTotal - shiftLengthHour;
            // The requesting employee gains only the paid part, shift length minus unpaid break
            // hours rounded to two decimals, with no clamp. Example: 20 remaining, an 8-hour shift
            // and 30 unpaid minutes give 20 + 8 - 0.5 = 27.5.
            var requestingEmployeeRemainingAfter = inputModel.EmployeeRequestingHourRemaining + shiftLengthHour - Math.Round(unpaidBreakMinutes / 60d, 2);
            // The same gain is added to the requesting employee's total hours.
            var requestingEmployeeTotalAfter = inputModel.EmployeeRequestingHourTotal + shiftLengthHour - Math.Round(unpaidBreakMinutes / 60d, 2);

            // Heading for the break block; it shows only when the block below is made visible.
            var breakDetailLabel = new Label
            {
                Text = inputModel.BreakDetail
            };

            // The five break rows start empty and hidden; each is filled only when more details
            // are requested and its break has a positive length.
            var breakDetail1Label = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            var breakDetail2Label = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            var breakDetail3Label = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            var breakDetail4Label = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            var breakDetail5Label = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            // Hidden unless some break length is above zero; see the sum check after the break
            // rows are filled.
            var breakDetailStackLayout = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    breakDetailLabel,
                    breakDetail1Label,
                    breakDetail2Label,
                    breakDetail3Label,
                    breakDetail4Label,
                    breakDetail5Label
                }
            };

            // With ShowMoreDetails off, the block can still appear when breaks exist, but then it
            // shows only the BreakDetail heading.
            if (inputModel.ShowMoreDetails)
            {
                // Each break gets a row only when its length is positive, so an unused slot leaves
                // no blank line even if a later slot is used. The times use the "t" format string,
                // and ", paid" is appended only for paid breaks, giving an indented "30 min (start
                // - end)" for an unpaid 30-minute break.
                if (model.Break1Length > 0)
                {
                    breakDetail1Label.Text = $"       {model.Break1Length} min ({model.Break1StartMinute:t} - {model.Break1EndMinute:t}){(model.Break1IsPaid ? ", paid" : "")}";
                    breakDetail1Label.IsVisible = true;
                }
                if (model.Break2Length > 0)
                {
                    breakDetail2Label.Text = $"       {model.Break2Length} min ({model.Break2StartMinute:t} - {model.Break2EndMinute:t}){(model.Break2IsPaid ? ", paid" : "")}";
                    breakDetail2Label.IsVisible = true;
                }
                if (model.Break3Length > 0)
                {
                    breakDetail3Label.Text = $"       {model.Break3Length} min ({model.Break3StartMinute:t} - {model.Break3EndMinute:t}){(model.Break3IsPaid ? ", paid" : "")}";
                    breakDetail3Label.IsVisible = true;
                }
                if (model.Break4Length > 0)
                {
                    breakDetail4Label.Text = $"       {model.Break4Length} min ({model.Break4StartMinute:t} - {model.Break4EndMinute:t}){(model.Break4IsPaid ? ", paid" : "")}";
                    breakDetail4Label.IsVisible = true;
                }
                if (model.Break5Length > 0)
                {
                    breakDetail5Label.Text = $"       {model.Break5Length} min ({model.Break5StartMinute:t} - {model.Break5EndMinute:t}){(model.Break5IsPaid ? ", paid" : "")}";
                    breakDetail5Label.IsVisible = true;
                }
            }

            // Visibility depends on the sum of all five lengths, not on ShowMoreDetails.
            if (model.Break1Length + model.Break2Length + model.Break3Length + model.Break4Length + model.Break5Length > 0)
            {
                breakDetailStackLayout.IsVisible = true;
            }

            // Stays hidden when there is no unpaid break, since the paid hours would then equal
            // the shift length shown beside it.
            var paidHoursLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };
            if (unpaidBreakMinutes > 0)
            {
                paidHoursLabel.IsVisible = true;
                // Paid hours are the shift length minus the rounded unpaid hours, so 8 - 0.5
                // prints "(7.5 paid hours)". The shift length itself is not rounded, so a shift of
                // 8 hours 20 minutes prints many decimals.
                paidHoursLabel.Text = $"({shiftLengthHour - Math.Round(unpaidBreakMinutes / 60d, 2)} paid hours)";
            }

            // Rows are handled through ItemTapped rather than selection; the tap handler opens a
            // popup and then clears the selection.
            calendarListView = new CalendarListView();
            calendarListView.VerticalOptions = LayoutOptions.FillAndExpand;
            calendarListView.SelectedItem = null;
            calendarListView.HasUnevenRows = true;
            // iOS hides row separators; every other platform keeps the default.
            calendarListView.SeparatorVisibility = Device.RuntimePlatform == Device.iOS ? SeparatorVisibility.None : SeparatorVisibility.Default;
            calendarListView.ItemTapped += CalendarListView_ItemTapped;

            // Scrollable column holding everything above the buttons. Children are added in
            // display order: calendar block, shift frame, length row, column headings, giving-up
            // section, then requesting section.
            StackLayout stackLayout = new StackLayout
            {
                Spacing = 10
            };

            // Header row; the "No Calendar Events" note sits beside the heading, so an empty day
            // shows that note instead of an empty list.
            layoutCalendar.Children.Add(new StackLayout
            {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    new Label
                    {
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = "Calendar events:"
                    },
                    lblNoCalendarEvent
                }
            });
            layoutCalendar.Children.Add(calendarListView);
            // A line one unit high that separates the calendar block from the shift details below
            // it.
            layoutCalendar.Children.Add(new BoxView
            {
                Color = CustomColor.bluegray_100.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            });

            stackLayout.Children.Add(layoutCalendar);

            // Shift details in order: heading, date and time range with the job name, break block,
            // posted date, requested date and comment.
            var innerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Children =
                    {
                        new Label {
                            Text = "Shift Information",
                            FontSize = 18,
                            TextColor = Color.Black,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label { Text = $"{inputModel.StartTime:ddd M/d h:mmtt} - {inputModel.EndTime:h:mmtt} ({inputModel.JobName})" },
                        breakDetailStackLayout,
                        new Label { Text = $"Posted on: {inputModel.DatePosted:ddd M/d h:mmtt}"},
                        new Label { Text = $"Requested on: {inputModel.DateRequested:ddd M/d h:mmtt}"},
                        new Label { Text = $"Comment: {inputModel.Comments}"}
                    }
            };

            // The overlap notice appears only when the model carries a message; the same non-empty
            // message also turns the approve confirmation into a warning.
            if (!string.IsNullOrEmpty(inputModel.OverlapMessage))
            {
                innerLayout.Children.Add(new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Text = $"Notice: {inputModel.OverlapMessage}"
                });
            }

            var shiftInfoFrame = new Frame
            {
                Content = innerLayout,
                BackgroundColor = Color.White,
                Padding = 10,
                HasShadow = false
            };

            // Outline color is set per platform; on any platform other than Android and iOS the
            // frame keeps its default outline.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    shiftInfoFrame.OutlineColor = Color.Black;
                    break;
                case Device.iOS:
                    shiftInfoFrame.OutlineColor = Color.Silver;
                    break;
            }
            stackLayout.Children.Add(shiftInfoFrame);

            // After-trade values above 30 show in red and all others in green; the same rule
            // colors all four after-trade labels. ▼ marks the trading employee's hours going down.
            var tradingHourLeftAfter = new Label
            {
                TextColor = tradingEmployeeRemainingAfter > 30 ? Color.Red : CustomColor.green_500.ToFormsColor(),
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Text = "▼ " + tradingEmployeeRemainingAfter
            };

            var tradingHourTotalAfter = new Label
            {
                TextColor = tradingEmployeeTotalAfter > 30 ? Color.Red : CustomColor.green_500.ToFormsColor(),
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Text = "▼ " + tradingEmployeeTotalAfter
            };

            // ▲ marks the requesting employee's hours going up; this value is neither clamped nor
            // rounded beyond the break rounding.
            var requestingHourLeftAfter = new Label
            {
                TextColor = requestingEmployeeRemainingAfter > 30 ? Color.Red : CustomColor.green_500.ToFormsColor(),
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Text = "▲ " + requestingEmployeeRemainingAfter
            };

            var requestingHourTotalAfter = new Label
            {
                TextColor = requestingEmployeeTotalAfter > 30 ? Color.Red : CustomColor.green_500.ToFormsColor(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Text = "▲ " + requestingEmployeeTotalAfter
            };

            // Handlers are attached once, here in the constructor, so each tap raises exactly one
            // confirmation.
            btnApprove.Clicked += BtnApprove_Clicked;
            btnReject.Clicked += BtnReject_Clicked;

            // Shift length row; the paid-hours label at its end stays hidden when there are no
            // unpaid breaks.
            stackLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        VerticalOptions = LayoutOptions.End,
                        VerticalTextAlignment = TextAlignment.End,
                        Text = "Shift Length: "
                    },
                    new Label
                    {
                        VerticalOptions = LayoutOptions.End,
                        VerticalTextAlignment = TextAlignment.End,
                        Text = $"{shiftLengthHour} hrs"
                    },
                    paidHoursLabel
                }
            });
            // The column headings go in the right-hand column (column 1, row 0), leaving the left
            // half empty, so they sit above the value columns of the two hour tables below.
            stackLayout.Children.Add(new Grid{
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    {
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.End,
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 5,
                            Children =
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    Text = "Currently",
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                                },
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    Text = "If Approved",
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                                }
                            }
                        }, 1, 0
                    }
                }
            });
            // The giving-up section appears only when the model has a nonzero EmployeeID; the
            // heading and its table each check that same condition separately.
            if (model.EmployeeID != 0)
            {
                stackLayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            Text = $"{inputModel.FirstName} {inputModel.LastName}", FontAttributes = FontAttributes.Bold
                        },
                        new Label
                        {
                            Text = "giving up shift: "
                        }
                    }
                });
            }
            if (model.EmployeeID != 0)
            {
                // Three rows (clocked, remaining, total) in a 3:2 column split: a label on the
                // left with 20-unit side padding, and on the right a nested two-column grid
                // holding the current value and, where there is one, the after-trade value.
                stackLayout.Children.Add(new Grid
                {
                    RowSpacing = 4,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) }
                    },
                    Children =
                    {
                        {
                            new ContentView
                            {
                                Padding = new Thickness(20, 0),
                                Content = new Label
                                {
                                    Text = "Clocked hours: "
                                }
                            }, 0, 0
                        },
                        {
                            new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                RowDefinitions =
                                {
                                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    {
                                        new Label
                                        {
                                            // Clocked hours so far have only a current value, with
                                            // no after-trade value beside it. Above 30 the value
                                            // turns red; otherwise it keeps the default color.
                                            TextColor = inputModel.EmployeeTradingHourSofar > 30 ? Color.Red : Color.Default,
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            Text = $"{ inputModel.EmployeeTradingHourSofar }"
                                        }, 0, 0
                                    }
                                }
                            },1, 0
                        }
                        , {
                            new ContentView
                            {
                                Padding = new Thickness(20, 0),
                                Content = new Label
                                {
                                    Text = "Remaining hours: "
                                }
                            }, 0, 1
                        }
                        , {
                            new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                RowDefinitions =
                                {
                                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    {
                                        new Label
                                        {
                                            // Current remaining hours, red above 30, with the
                                            // clamped after-trade value placed in the next column.
                                            TextColor = inputModel.EmployeeTradingHourRemaining > 30 ? Color.Red : Color.Default,
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            Text = $"{ inputModel.EmployeeTradingHourRemaining }"
                                        }, 0, 0
                                    },
                                    {
                                        tradingHourLeftAfter, 1, 0
                                    }
                                }
                            }, 1, 1
                        }
                        , {
                             new ContentView
                            {
                                Padding = new Thickness(20, 0),
                                Content = new Label
                                {
                                    Text = "Total hours: "
                                }
                            }, 0, 2
                        }
                        , {
                            new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                RowDefinitions =
                                {
                                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    {
                                        new Label
                                        {
                                            // Current total hours, with the clamped after-trade
                                            // total beside them.
                                            TextColor = inputModel.EmployeeTradingHourTotal > 30 ? Color.Red : Color.Default,
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            Text = $"{ inputModel.EmployeeTradingHourTotal }"
                                        }, 0, 0                                },
                                    {
                                        tradingHourTotalAfter, 1, 0
                                    }
                                }
                            }, 1, 2
                        }
                    }
                });
            }

            // Unlike the giving-up section, the requesting section is always shown.
            stackLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = $"{inputModel.RequestingFirstName} {inputModel.RequestingLastName}", FontAttributes = FontAttributes.Bold
                    },
                    new Label
                    {
                        Text = "requesting shift: "
                    }
                }
            });
            // Same three-row layout as the giving-up table, filled from the requesting employee's
            // figures.
            stackLayout.Children.Add(new Grid
            {
                RowSpacing = 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) }
                },
                Children =
                {
                    {
                        new ContentView
                        {
                            Padding = new Thickness(20, 0),
                            Content = new Label
                            {
                                Text = "Clocked hours: "
                            }
                        }, 0, 0
                    },
                    {
                        new Grid
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            RowDefinitions =
                            {
                                new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                            },
                            Children =
                            {
                                {
                                    new Label
                                    {
                                        TextColor = inputModel.EmployeeRequestingHourSofar > 30 ? Color.Red : Color.Default,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        Text = $"{ inputModel.EmployeeRequestingHourSofar }"
                                    }, 0, 0
                                },
                                 {
                                    new Label
                                    {
                                         // A single-space label fills the empty after-trade cell
                                         // of the clocked-hours row.
                                         Text = " "
                                    }, 1, 0
                                }
                            }
                        },1, 0
                    }
                    , {
                        new ContentView
                        {
                            Padding = new Thickness(20, 0),
                            Content = new Label
                            {
                                Text = "Remaining hours: "
                            }
                        }, 0, 1
                    }
                    , {
                        new Grid
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            RowDefinitions =
                            {
                                new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                            },
                            Children =
                            {
                                {
                                    new Label
                                    {
                                        // Current remaining hours for the requesting employee; the
                                        // unclamped increase computed earlier sits beside them.
                                        TextColor = inputModel.EmployeeRequestingHourRemaining > 30 ? Color.Red : Color.Default,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        Text = $"{ inputModel.EmployeeRequestingHourRemaining }"
                                    }, 0, 0
                                },
                                {
                                    requestingHourLeftAfter, 1, 0
                                }
                            }
                        }, 1, 1
                    }
                    , {
                         new ContentView
                        {
                            Padding = new Thickness(20, 0),
                            Content = new Label
                            {
                                Text = "Total hours: "
                            }
                        }, 0, 2
                    }
                    , {
                        new Grid
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            RowDefinitions =
                            {
                                new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                            },
                            Children =
                            {
                                {
                                    new Label
                                    {
                                        TextColor = inputModel.EmployeeRequestingHourTotal > 30 ? Color.Red : Color.Default,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        Text = $"{ inputModel.EmployeeRequestingHourTotal }"
                                    }, 0, 0                                },
                                {
                                    requestingHourTotalAfter, 1, 0
                                }
                            }
                        }, 1, 2
                    }
                }
            });

            // A fixed 50-unit row with two equal columns; EndAndExpand pushes the buttons to the
            // bottom of the page.
            Grid gridBtn = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(50, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            gridBtn.Children.Add(btnApprove, 0, 0);
            gridBtn.Children.Add(btnReject, 1, 0);

            // The buttons sit outside the ScrollView, so they stay on screen however long the
            // details get.
            StackLayout mainStackLayout = new StackLayout
            {
                Spacing = 10,
                Padding = App.PagePadding,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new ScrollView
                    {
                        Content = stackLayout
                    },
                    gridBtn
                }
            };

            Content = mainStackLayout;
        }

        /// <summary>
        /// Runs on every appearance, so the calendar setting and events are fetched again each
        /// time. Events are requested only after the setting has come back true.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A failed setting request counts as false, which hides the calendar block.
            if (await getCalendarSetting())
            {
                layoutCalendar.IsVisible = true;
                await getCalendarEvents();

            }
            else
            {
                layoutCalendar.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns the service's value only when the call succeeded; any failed result gives false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getCalendarSetting()
        {
            var showCalendarEvents = false;
            ServiceResult<bool> result = await ServiceController.GetCalendarSetting<bool>(this);

            if (result.IsOK)
            {
                showCalendarEvents = result.Result;
            }

            return showCalendarEvents;
        }

        /// <summary>
        /// Loads events for a single day: the shift's start date, formatted MM-dd-yyyy, is passed
        /// as both ends of the range, together with the current unit's MemberID cast to short.
        /// </summary>
        private async System.Threading.Tasks.Task getCalendarEvents()
        {
            ServiceResult<List<CalendarModel>> result = await ServiceController.GetCalendarEvents<List<CalendarModel>>(this, (short)App.CurrentUnit.MemberID, model.StartTime.ToString("MM-dd-yyyy"), model.StartTime.ToString("MM-dd-yyyy"));

            // A failed call keeps whatever list an earlier appearance loaded, so stale events can
            // be shown again.
            if (result.IsOK)
            {
                calendarModelList = result.Result;
            }

            // A missing or empty list hides the list view and shows the "No Calendar Events" note.
            if (calendarModelList != null && calendarModelList.Count > 0)
            {
                calendarListView.ItemsSource = calendarModelList;
                // Each event gets one fifteenth of the device height, and the total is halved when
                // there are more than three events. Example with a device height of 900: 2 events
                // give 120, 3 give 180, and 4 give 240 / 2 = 120.
                calendarListView.HeightRequest = calendarModelList.Count > 3 ? (calendarModelList.Count * App.DeviceHeight / 15) / 2 : (calendarModelList.Count * App.DeviceHeight / 15);
                calendarListView.IsVisible = true;
                lblNoCalendarEvent.IsVisible = false;
            } else
            {
                calendarListView.IsVisible = false;
                lblNoCalendarEvent.IsVisible = true;
            }
        }

        /// <summary>
        /// Every tap creates a new popup and wires its OK button to BtnOK_Clicked.
        /// </summary>
        private async void CalendarListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            CalendarModel item = e.Item as CalendarModel;

            // Each tap builds a new popup and hooks its OK button. popupCalendar then points at
            // this latest one; BtnOK_Clicked removes the popup whose OK was tapped.
            popupCalendar = new PopupCalendarDetailPage(item);
            popupCalendar.btnOK.Clicked += BtnOK_Clicked;

            // Pushes the popup unless that same instance is already on the popup stack.
            if (!navCal.PopupStack.Contains(popupCalendar))
            {
                await navCal.PushAsync(popupCalendar);
            }

            // Clears the selection so the tapped row does not stay highlighted.
            calendarListView.SelectedItem = null;
        }

        /// <summary>
        /// Finds the popup to close by comparing each stacked PopupCalendarDetailPage's btnOK with
        /// the sender, which works because every popup is wired in CalendarListView_ItemTapped.
        /// </summary>
        private async void BtnOK_Clicked(object sender, EventArgs e)
        {
            // Removes the popup whose OK was tapped, which need not be the one opened by the most
            // recent tap.
            await navCal.RemovePageAsync(navCal.PopupStack.OfType<PopupCalendarDetailPage>().First(p => p.btnOK == sender));
        }

        /// <summary>
        /// Title and message depend on OverlapMessage: a null or empty message gives a plain
        /// notice, and any other message gives a warning about creating an overlapping shift.
        /// Nothing is posted until "Yes" is chosen; that label is passed with the lambda that calls
        /// approve, while "No" is passed with null.
        /// </summary>
        private void BtnApprove_Clicked(object sender, EventArgs e)
        {
            CustomDisplayAlert confirm = new CustomDisplayAlert(
                this,
                string.IsNullOrEmpty(model.OverlapMessage) ? "Notice" : "Warning",
                string.IsNullOrEmpty(model.OverlapMessage) ? "Are you sure you want to approve this shift trade?" : "You are about to create an overlapping shift that needs to be fixed in the scheduler. Are you sure you want to approve this shift trade?",
                "No",
                null,
                "Yes",
                async () =>
                {
                    await approve();
                });
            confirm.Show();
        }

        /// <summary>
        /// Success needs both a successful service result and a true Result, so a call that
        /// succeeds but returns false is reported as a failure. On success, the alert's OK pops
        /// this page; on failure the page and its buttons stay so the action can be tried again.
        /// </summary>
        private async System.Threading.Tasks.Task approve()
        {
            var ret = await ServiceController.PostApproveShiftTrade<bool>(this, model);

            if (ret.IsOK && ret.Result)
            {
                CustomDisplayAlert alert = new CustomDisplayAlert(
                    this,
                    "Notice",
                    $"This pending shift trade has been approved!",
                    "OK",
                    async () =>
                    {
                        // Pops only when the navigation stack holds at least one page.
                        if (Navigation.NavigationStack.Count > 0)
                        {
                            await Navigation.PopAsync();
                        }
                    },
                    "",
                    null);
                alert.Show();
            }
            else
            {
                var alert = new CustomDisplayAlert(
                this,
                "Oops! Something went wrong",
                "Can't submit your approval. Please try again later",
                "OK",
                null,
                "",
                null);
                alert.Show();
            }
        }

        /// <summary>
        /// Unlike approval, rejection always shows the same plain notice, whatever OverlapMessage
        /// holds.
        /// </summary>
        private void BtnReject_Clicked(object sender, EventArgs e)
        {
            CustomDisplayAlert confirm = new CustomDisplayAlert(
                this,
                "Notice",
                "Are you sure you want to reject this shift trade?",
                "No",
                null,
                "Yes",
                async () =>
                {
                    await reject();
                });
            confirm.Show();
        }

        /// <summary>
        /// Mirrors approve, with the same success test and the same pop on OK, using rejection
        /// wording and the reject service call.
        /// </summary>
        private async System.Threading.Tasks.Task reject()
        {
            var ret = await ServiceController.PostRejectShiftTrade<bool>(this, model);

            if (ret.IsOK && ret.Result)
            {
                CustomDisplayAlert alert = new CustomDisplayAlert(
                    this,
                    "Notice",
                    $"This pending shift trade has been rejected!",
                    "OK",
                    async () =>
                    {
                        if (Navigation.NavigationStack.Count > 0)
                        {
                            await Navigation.PopAsync();
                        }
                    },
                    "",
                    null);
                alert.Show();
            }
            else
            {
                var alert = new CustomDisplayAlert(
                this,
                "Oops! Something went wrong",
                "Can't submit your rejection. Please try again later",
                "OK",
                null,
                "",
                null);
                alert.Show();
            }
        }
    }
}
