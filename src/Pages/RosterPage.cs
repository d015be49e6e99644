/*
 * Displays one day's staff roster for the current unit, with optional calendar events and a labor
 * summary above the list. The constructor builds the whole layout in code and wires up the date
 * picker, the previous and next buttons, the sort picker and two toolbar items. Every date change
 * goes through SetDate, and the picker's DateSelected handler calls OnAppearing to reload.
 * OnAppearing fetches, in order, the calendar setting, that day's calendar events when the setting
 * is on, the scheduled employees and the labor forecast. The fetched schedules are kept in
 * scheduleModelList and copied into groupedSchedules again whenever the sort order or the
 * shift-cost toggle changes.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Microsoft.AppCenter.Crashes;

namespace DalviTec.Pages
{
    public class RosterPage : CustomToolbarContentPage
    {
        /// <summary>
        /// Tracks whether rows show their shift cost. Each rebuild of groupedSchedules copies it
        /// onto every ScheduleModel, so newly loaded rows follow the current toggle.
        /// </summary>
        bool showShiftCost = false;
        /// <summary>
        /// The collection bound to rosterListView. It is replaced with a new instance on every
        /// rebuild rather than edited in place.
        /// </summary>
        private ObservableCollection<ScheduleModel> groupedSchedules;
        /// <summary>
        /// The last successful schedule result for currentDate. SortList reorders it and the
        /// shift-cost toggle reads it, so both work without another service call.
        /// </summary>
        List<ScheduleModel> scheduleModelList;
        List<CalendarModel> calendarModelList;
        List<LaborForecastModel> forecastModelList;
        /// <summary>
        /// The date every service call formats as MM-dd-yyyy. It is kept equal to the picker's date
        /// through SetDate.
        /// </summary>
        DateTime currentDate;
        /// <summary>
        /// Read from the Android package info in the constructor and used only in the feedback mail
        /// subject.
        /// </summary>
        private string versionName;
        /// <summary>
        /// The shared popup navigation instance, used to push and remove the calendar and
        /// break-detail popups.
        /// </summary>
        IPopupNavigation navBreak;
        /// <summary>
        /// Holds the most recently opened calendar popup so BtnOK_Clicked knows which page to
        /// remove.
        /// </summary>
        PopupCalendarDetailPage popupCalendar;
        private RosterListView rosterListView;
        private CalendarListView calendarListView;
        private RelativeLayout layoutRelativeContent;
        private StackLayout layoutMain;
        private StackLayout layoutCalendar;
        private Label lblNoEmployee, lblNoCalendarEvent;
        private CustomActivityIndicator loadingIndicator;
        private CenteredDatePicker dpDate;
        private Picker pickerSort;
        private ToolbarItem tbiSort;
        private ToolbarItem tbiShowShiftCost;
        private Label lblLaborHour;
        private Label lblLaborData;
        private Label lblSalesForecast;

        /// <summary>
        /// Raised by OnToolBarItemAdded after each toolbar item is added in the constructor.
        /// </summary>
        public override event EventHandler ToolbarItemAdded;

        public override Color CellBackgroundColor => CustomColor.blue_400.ToFormsColor();
        public override Color CellTextColor => Color.White;
        public override Color MenuBackgroundColor => CustomColor.blue_400.ToFormsColor();
        public override float RowHeight => 56;
        public override Color ShadowColor => Color.Black;
        public override float ShadowOpacity => 0.3f;
        public override float ShadowRadius => 5;
        public override float ShadowOffsetDimension => 5;
        public override float TableWidth => 250;

        /// <summary>
        /// Builds the page. No data is loaded here: the initial SetDate runs before the
        /// DateSelected handler is attached, so the first load comes from OnAppearing.
        /// </summary>
        public RosterPage()
        {
            layoutRelativeContent = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layoutMain = new StackLayout
            {
                #region layoutMain
                Padding = App.PagePadding,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10
                #endregion
            };

            layoutCalendar = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lblNoEmployee = new Label
            {
                TextColor = Color.Black,
                Text = "No Employees Scheduled",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                IsVisible = false
            };

            lblNoCalendarEvent = new Label
            {
                TextColor = Color.Black,
                Text = "No Calendar Events",
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                IsVisible = false
            };

            loadingIndicator = new CustomActivityIndicator
            {
                IsVisible = false,
                IsRunning = true,
                Color = CustomColor.blue_400.ToFormsColor()
            };

            dpDate = new CenteredDatePicker
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = "ddd, MMM dd"
            };

            pickerSort = new Picker
            {
                Title = "Sort By...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };

            lblLaborHour = new Label
            {
                TextColor = Color.Black,
                Text = ""
            };

            lblLaborData = new Label
            {
                TextColor = Color.Black,
                Text = ""
            };

            lblSalesForecast = new Label
            {
                TextColor = Color.Black,
                Text = ""
            };

            Title = "Roster";
            navBreak = PopupNavigation.Instance;
            // The version name is read through the Android application context, so this line
            // depends on running on Android.
            var context = Android.App.Application.Context;
            versionName = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName.ToString();
            // Sets the initial date before the date-change handlers exist, so no reload is
            // triggered here.
            SetDate(DateTime.Now);

            groupedSchedules = new ObservableCollection<ScheduleModel>();
            rosterListView = new RosterListView
            {
                SelectedItem = null,
                HasUnevenRows = true,
                SeparatorVisibility = Device.RuntimePlatform == "iOS" ? SeparatorVisibility.None : SeparatorVisibility.Default
            };

            rosterListView.ItemTapped += RosterListView_ItemTapped;
            rosterListView.lblDetailTapped += RosterListView_lblDetailTapped;

            calendarListView = new CalendarListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectedItem = null,
                HasUnevenRows = true,
                SeparatorVisibility = Device.RuntimePlatform == "iOS" ? SeparatorVisibility.None : SeparatorVisibility.Default,
            };
            calendarListView.ItemTapped += CalendarListView_ItemTapped;

            #region Toolbar

            // Secondary toolbar item that gives the hidden sort picker focus, which opens its
            // selection dialog.
            tbiSort = new ToolbarItem
            {
                Text = "Sort By...",
                Priority = 0,
                Order = ToolbarItemOrder.Secondary
            };
            tbiSort.Command = new Command(() =>
                                {
                                    // Focusing the picker is posted to the main thread because it
                                    // opens native UI.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        pickerSort.Focus();
                                    });
                                }
                                  );

            tbiShowShiftCost = new ToolbarItem
            {
                Text = "Show Shift Cost",
                Priority = 1,
                Order = ToolbarItemOrder.Secondary
            };
            // Toggles shift cost. The caption passed in is the opposite of the current state:
            // while costs are hidden it passes "Hide Shift Cost", because modifyShiftCost flips
            // the flag before setting the caption.
            tbiShowShiftCost.Command = new Command(() =>
            {
                try
                {
                    if (showShiftCost == false)
                    {
                        modifyShiftCost("Hide Shift Cost");
                    }
                    else
                    {
                        modifyShiftCost("Show Shift Cost");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are not rethrown. They are reported to App Center with the unit,
                    // user and device details, and the page keeps running.
                    Dictionary<string, string> dataTrackCrashError = new Dictionary<string, string>
                    {
                        { "Location", "Ctor in Roster page in tbiShowShiftCost.Command" },
                        { "UnitID", App.CurrentUnit.MemberID.ToString() },
                        { "Username", Settings.Username },
                        { "DeviceID", App.DeviceID },
                        { "Device model", App.DeviceModel },
                        { "StackTrace", ex.StackTrace }
                    };
                    Crashes.TrackError(ex, dataTrackCrashError);
                }
            });

            // Each add is followed by OnToolBarItemAdded, so listeners are told once per item.
            ToolbarItems.Add(tbiSort);
            OnToolBarItemAdded();
            ToolbarItems.Add(tbiShowShiftCost);
            OnToolBarItemAdded();

            #endregion

            // Every date change, whether from the picker or from the arrow buttons through
            // SetDate, reloads all sections by calling OnAppearing directly.
            dpDate.DateSelected += (s, e) =>
            {
                SetDate(dpDate.Date);
                OnAppearing();
            };

            var btnPrevious = new Button
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = "<",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            btnPrevious.Clicked += (s, e) =>
            {
                // Day arithmetic starts from currentDate rather than the picker, so both move
                // together through SetDate. The new date raises DateSelected, whose handler reloads.
                SetDate(currentDate.AddDays(-1));
            };

            var btnNext = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                Text = ">",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            btnNext.Clicked += (s, e) =>
            {
                // Same as the previous button, one day forward. The reload comes from the
                // DateSelected handler.
                SetDate(currentDate.AddDays(+1));
            };

            layoutMain.Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    btnPrevious,
                    dpDate,
                    btnNext
                }
            });

            // Hidden (IsVisible false) and used only as the dialog that tbiSort opens. Its index
            // order must match the cases in SortList.
            layoutMain.Children.Add(pickerSort);

            pickerSort.Items.Add("Start Time");
            pickerSort.Items.Add("Employee Name");
            pickerSort.Items.Add("Job Name");
            // Set before the handler is attached, so choosing the default does not trigger a sort.
            pickerSort.SelectedIndex = 0;
            pickerSort.SelectedIndexChanged += PickerSort_SelectedIndexChanged;

            // The labor summary block, filled by getLaborForecast. The labels stay empty until the
            // first successful forecast with at least one entry.
            layoutMain.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                        lblLaborData,
                        lblSalesForecast,
                        new BoxView {
                            Color = CustomColor.bluegray_100.ToFormsColor(),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 1
                        }
                    }
            }) ;

            // The calendar section: a header row with the "no events" label, the events list and a
            // divider. The whole section is hidden when the calendar setting is off.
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

            layoutCalendar.Children.Add(new BoxView
            {
                Color = CustomColor.bluegray_100.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            });

            // The order of layoutMain children matters: the date row, the sort picker, the labor
            // block, the calendar section, then the roster list at index 4, which the empty-roster
            // label is positioned against below.
            layoutMain.Children.Add(layoutCalendar);

            layoutMain.Children.Add(rosterListView);

            // layoutMain fills the whole RelativeLayout, and the indicator and empty label are
            // layered over it.
            layoutRelativeContent.Children.Add(
               layoutMain,
               Constraint.Constant(0),
               Constraint.Constant(0),
               Constraint.RelativeToParent(parent => parent.Width),
               Constraint.RelativeToParent(parent => parent.Height)
            );

            // Measures the indicator's requested width so it can be centered around a point.
            var getAIWidth = new Func<RelativeLayout, double>(parent =>
                                                                loadingIndicator.Measure(parent.Width, parent.Height).Request.Width
                                                             );

            // Places the indicator horizontally centered and one third down the device height. For
            // example, with a 400-wide device and a 40-wide indicator, x = 200 - 20 = 180. Both
            // offsets subtract half the measured width.
            layoutRelativeContent.Children.Add(
             loadingIndicator,
             Constraint.RelativeToParent(parent =>
                                        App.DeviceWidth / 2 - getAIWidth(parent) / 2
             ),
             Constraint.RelativeToParent(parent =>
                                        App.DeviceHeight / 3 - getAIWidth(parent) / 2
             )
            );

            var getLabelWidth=new Func<RelativeLayout,double>(parent=>
                                                                lblNoEmployee.Measure(parent.Width,parent.Height).Request.Width
                                                             )
                            ; 

            var getLabelHeight=new Func<RelativeLayout,double>(parent=>
                                                                lblNoEmployee.Measure(parent.Width,parent.Height).Request.Height
                                                              ); 

            // Centers the empty-roster label over the roster list (layoutMain.Children[4]). For
            // example, a list 300 wide at Y 200 and 400 high, with a 180 × 20 label, gives x =
            // view.X + 150 - 90 and y = view.Y + 200 + 200 - 10. Reordering layoutMain's children
            // moves this label.
            layoutRelativeContent.Children.Add(
                lblNoEmployee,
                xConstraint: Constraint.RelativeToView(layoutMain, (parent, view) =>
                                                             view.X + layoutMain.Children[4].Width / 2 - getLabelWidth(parent) / 2
                                           ),
                yConstraint: Constraint.RelativeToView(layoutMain, (parent, view) =>
                                                             view.Y + layoutMain.Children[4].Y + layoutMain.Children[4].Height / 2 - getLabelHeight(parent) / 2
                                           )
            );

            Content = layoutRelativeContent;

        }

        /// <summary>
        /// Opens a popup with the tapped event's details. A new popup is created on every tap, and
        /// its OK button is wired to BtnOK_Clicked.
        /// </summary>
        private async void CalendarListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var calendarEvent = e.Item as CalendarModel;

            popupCalendar = new PopupCalendarDetailPage(calendarEvent);
            popupCalendar.btnOK.Clicked += BtnOK_Clicked;

            if (!navBreak.PopupStack.Contains(popupCalendar))
            {
                await navBreak.PushAsync(popupCalendar);
            }

            // Clearing the selection lets the same row be tapped again.
            calendarListView.SelectedItem = null;
        }

        private async void BtnOK_Clicked(object sender, EventArgs e)
        {
            // Removes the page held in popupCalendar, which is the calendar popup opened most
            // recently.
            await navBreak.RemovePageAsync(popupCalendar);
        }

        protected void OnToolBarItemAdded()
        {
            ToolbarItemAdded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Flips showShiftCost, copies it onto every loaded schedule and rebinds the list, then
        /// sets the toolbar caption to text. If no schedule list has been loaded, the flag still
        /// flips but the list and the caption stay unchanged.
        /// </summary>
        private void modifyShiftCost(string text)
        {
            try
            {
                showShiftCost = !showShiftCost;

                if (groupedSchedules != null)
                {
                    // The old collection is emptied before it is replaced, so the list view bound
                    // to it clears before the new source is assigned.
                    groupedSchedules.Clear();
                    groupedSchedules = new ObservableCollection<ScheduleModel>();

                    if (scheduleModelList != null && (scheduleModelList.Count >= 0) && rosterListView != null)
                    {

                        foreach (var s in scheduleModelList)
                        {
                            s.ShowShiftCost = showShiftCost;
                            groupedSchedules.Add(s);
                        }

                        // Assigning a new ItemsSource makes the rows redraw with the updated
                        // ShowShiftCost values.
                        rosterListView.ItemsSource = groupedSchedules;
                        tbiShowShiftCost.Text = text;
                    }
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> dataTrackCrashError = new Dictionary<string, string>
                {
                    { "Location", "modifyShiftCost in Roster page" },
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Date", currentDate.ToString("MM-dd-yyyy") },
                    { "Text action", text },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel },
                    { "StackTrace", ex.StackTrace }
                };
                Crashes.TrackError(ex, dataTrackCrashError);
            }
        }


        /// <summary>
        /// Raised by the roster list when a row's detail label is tapped. It opens a break-detail
        /// popup for that schedule.
        /// </summary>
        private async void RosterListView_lblDetailTapped(ScheduleModel model)
        {
            var breakDetailPopup = new BreakDetailPage(model);
            // With background taps disabled, only the OK button closes this popup.
            breakDetailPopup.CloseWhenBackgroundIsClicked = false;
            breakDetailPopup.BtnOKClicked += async () =>
            {
                // OK pops the top popup, but only when the stack is not empty, so a repeated tap
                // does not pop from an empty stack.
                if (navBreak.PopupStack.Any())
                {
                    await navBreak.PopAsync(true);
                }
            };

            if (!navBreak.PopupStack.Contains(breakDetailPopup))
            {
                await navBreak.PushAsync(breakDetailPopup);
            }
        }

        private void PickerSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            SortList();
        }

        /// <summary>
        /// Reorders scheduleModelList by the picker's index and rebinds a new collection. Index 0
        /// sorts by start time, 1 by employee name, and 2 by job then employee name. Any other
        /// index keeps the current order but still rebuilds. An empty or null list leaves the view
        /// untouched.
        /// </summary>
        private void SortList()
        {
            if (scheduleModelList != null && scheduleModelList.Count > 0)
            {
                switch (pickerSort.SelectedIndex)
                {
                    case 0:
                        // The sorted result replaces scheduleModelList itself, so the shift-cost
                        // toggle later rebuilds in this order.
                        scheduleModelList = scheduleModelList.OrderBy(s => s.StartTime).ToList();
                        break;

                    case 1:
                        scheduleModelList = scheduleModelList.OrderBy(s => s.EmployeeName).ToList();
                        break;

                    case 2:
                        scheduleModelList = scheduleModelList.OrderBy(s => s.JobName).ThenBy(s => s.EmployeeName).ToList();
                        break;
                }

                groupedSchedules.Clear();
                groupedSchedules = new ObservableCollection<ScheduleModel>();

                foreach (var s in scheduleModelList)
                {
                    // Copying the flag here keeps rows from a new load or a new sort consistent
                    // with the toolbar toggle.
                    s.ShowShiftCost = showShiftCost;
                    groupedSchedules.Add(s);
                }

                rosterListView.ItemsSource = groupedSchedules;
            }
        }

        /// <summary>
        /// Opens the employee detail page for the tapped schedule row, copying its fields into a
        /// ManagerEmployeeModel. Rows whose employee name is "Unassigned" do not navigate.
        /// </summary>
        private void RosterListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as ScheduleModel;

            var model = new ManagerEmployeeModel();
            model.CompanyID = item.CompanyID;
            model.UnitID = item.UnitID;
            model.JobName = item.JobName;
            model.EmployeeFullName = item.EmployeeName;
            model.EmployeeID = item.EmployeeID;
            model.CellPhone = item.CellPhone;
            model.MgrApps_Notes = item.MgrApps_Notes;

            if (model.EmployeeFullName != "Unassigned")
            {
                // The title becomes "Back" while the detail page is pushed. OnAppearing sets it
                // back to "Roster - <unit>" when this page shows again with a current unit.
                Title = "Back";
                // The push is not awaited, so the selection is cleared right after navigation
                // starts.
                Navigation.PushAsync(new EmployeeDetailPage(model));
            }

            rosterListView.SelectedItem = null;
        }

        /// <summary>
        /// The only place where both the date and the picker change together. The value of the
        /// chained assignment is inputDate, so currentDate gets exactly the value passed in.
        /// Changing the picker's date raises DateSelected, which reloads the page.
        /// </summary>
        public void SetDate(DateTime inputDate)
        {
            currentDate = dpDate.Date = inputDate;
        }

        /// <summary>
        /// Loads all data for currentDate and also runs on every date change. The indicator stays
        /// visible until every step has finished. Service failures in the steps below leave their
        /// previous contents on screen, except calendar events, which are cleared.
        /// </summary>
        protected override async void OnAppearing()
        {
            loadingIndicator.IsVisible = true;

            // Tries to load the unit list once when none is selected. If there is still no unit
            // afterwards, every data step is skipped.
            if (App.CurrentUnit == null)
            {
                await App.UpdateUnitList();
            }

            if (App.CurrentUnit != null)
            {
                Title = "Roster - " + (App.CurrentUnit.MemberName ?? "");

                // The calendar section is shown and filled only when the calendar setting call
                // succeeds and returns true. Otherwise the section is hidden.
                if (await getCalendarSetting())
                {
                    layoutCalendar.IsVisible = true;
                    await getCalendarEvents();
                }
                else
                {
                    layoutCalendar.IsVisible = false;
                }

                // Employees are loaded before the forecast. Both use currentDate, so a date change
                // in between would make the two sections show different days.
                await getEmployeeList();
                await getLaborForecast();
            }

            // The feedback prompt appears only when the login count is exactly 5 or 11.
            // Incrementing the count afterwards keeps it from showing again on the next
            // appearance.
            if (App.countLoginTimes == 5 || App.countLoginTimes == 11)
            {
                var customDisplayAlert = new CustomDisplayAlert(this, "Feedback", "Please give us some ideas about this app. Your feedback would be greatly appreciated!", "Yes", async () =>
                {
                    await Launcher.OpenAsync(new Uri("mailto:feedback@company.example?subject=Feedback on DalviTec app version " + versionName));
                }, "No", null);
                customDisplayAlert.Show();
                App.countLoginTimes++;
            }

            if (App.AllowChat)
            {
                await App.UpdateMenuIcon();
            }

            // Hides the indicator and clears IsBusy in one assignment.
            loadingIndicator.IsVisible = IsBusy = false;
        }

        /// <summary>
        /// Returns the setting value from the service, or false when the call fails, which hides
        /// the calendar section.
        /// </summary>
        private async Task<bool> getCalendarSetting()
        {
            var resultValue = false;

            var r = await ServiceController.GetCalendarSetting<bool>(this);

            if (r.IsOK)
            {
                resultValue = r.Result;
            }

            return resultValue;
        }

        /// <summary>
        /// Shows the first forecast entry for currentDate in the labor labels. A null result counts
        /// as an empty list and clears the labels. A failed call returns early and leaves the
        /// labels as they were.
        /// </summary>
        private async Task getLaborForecast()
        {
            try
            {
                if (App.CurrentUnit != null)
                {
                    var r = await ServiceController.GetLaborForecast<List<LaborForecastModel>>(this,
                        (short)App.CurrentUnit.MemberID,
                        currentDate.ToString("MM-dd-yyyy"),
                        currentDate.ToString("MM-dd-yyyy"));

                    if (r.IsOK)
                    {
                        forecastModelList = r.Result;

                        if (forecastModelList == null)
                        {
                            forecastModelList = new List<LaborForecastModel>();
                        }

                        // Only the first forecast entry is shown. With no entries, the labels are
                        // cleared.
                        if (forecastModelList.Count > 0)
                        {
                            var f = forecastModelList[0];

                            // The ratio is multiplied by 100 before rounding, so the percentage
                            // is a whole number. For example, 1234 / 5000 = 0.2468 is shown as 25%.
                            lblLaborData.Text = "Scheduled labor: $"
                                        + Math.Round(f.ScheduledTotalDollars, 2).ToString() + "  "
                                        + Math.Round(f.ScheduledTotalDollars / f.ForeCastSales * 100).ToString() + "%  "
                                        + Math.Round(f.ScheduledTotalHours, 2).ToString() + " hrs";
                            // Sales are rounded to two decimals before display.
                            lblSalesForecast.Text = "Sales forecast: $" + Math.Round(f.ForeCastSales, 2).ToString();
                        }
                        else
                        {
                            lblLaborData.Text = lblSalesForecast.Text = "";
                        }
                    }
                    else
                    {
                        // On a failed call the labels keep the previous day's text, and only
                        // IsBusy is cleared.
                        IsBusy = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to App Center and swallowed, so OnAppearing continues to its
                // later steps.
                Dictionary<string, string> dataTrackCrashError = new Dictionary<string, string>
                {
                    { "Location", "getLaborForecast in Roster page" },
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Date", currentDate.ToString("MM-dd-yyyy") },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel },
                };
                Crashes.TrackError(ex, dataTrackCrashError);
            }
        }

        /// <summary>
        /// Loads the calendar events for currentDate and either lists them or shows "No Calendar
        /// Events". Unlike the other loaders it has no try/catch, so an exception here propagates
        /// into OnAppearing.
        /// </summary>
        private async Task getCalendarEvents()
        {
            var r = await ServiceController.GetCalendarEvents<List<CalendarModel>>(this,
                    (short)App.CurrentUnit.MemberID,
                    currentDate.ToString("MM-dd-yyyy"),
                    currentDate.ToString("MM-dd-yyyy"));

            if (r.IsOK)
            {
                calendarModelList = r.Result;
            }
            else
            {
                // A failed call drops the previous day's events.
                calendarModelList = null;
            }

            if (calendarModelList != null && calendarModelList.Count > 0)
            {
                calendarListView.ItemsSource = calendarModelList;
                // The list height grows with the number of events, at one fifteenth of the device
                // height per event. For example, 3 events on an 800-high device gives 3 × 800 / 15
                // = 160.
                calendarListView.HeightRequest = (calendarModelList.Count * App.DeviceHeight) / 15;
                calendarListView.IsVisible = true;
                lblNoCalendarEvent.IsVisible = false;
            }
            else
            {
                calendarListView.IsVisible = false;
                lblNoCalendarEvent.IsVisible = true;
            }
        }

        /// <summary>
        /// Loads the employees scheduled on currentDate, sorts them with SortList and switches
        /// between the roster list and the "No Employees Scheduled" label. An empty result also
        /// disables the sort picker.
        /// </summary>
        private async Task getEmployeeList()
        {
            try
            {
                // An unset date (DateTime.MinValue) falls back to today before the call.
                if (currentDate == DateTime.MinValue)
                {
                    currentDate = DateTime.Today;
                }

                var r = await ServiceController.GetEmployeeWorkingOnDate<List<ScheduleModel>>(this,
                        App.CurrentUnit.MemberID,
                        currentDate.ToString("MM-dd-yyyy")
                );

                if (r.IsOK)
                {
                    if (scheduleModelList == null)
                    {
                        scheduleModelList = new List<ScheduleModel>();
                    }

                    // This replaces any earlier list. A null result is then turned into an empty
                    // list, so the count check below never meets null.
                    scheduleModelList = r.Result;

                    if (scheduleModelList == null)
                    {
                        scheduleModelList = new List<ScheduleModel>();
                    }

                    if (scheduleModelList.Count > 0)
                    {
                        // SortList also rebinds the list, so a new load keeps the sort order
                        // chosen earlier.
                        SortList();

                        rosterListView.IsVisible = true;
                        lblNoEmployee.IsVisible = false;
                        pickerSort.IsEnabled = true;
                    }
                    else
                    {
                        rosterListView.IsVisible = false;
                        lblNoEmployee.IsVisible = true;
                        pickerSort.IsEnabled = false;
                    }
                }
                else
                {
                    // On a failed call the previous roster and its visibility stay as they were.
                    IsBusy = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Reported to App Center with the unit, the date and the device, then swallowed so
                // that the forecast step still runs.
                Dictionary<string, string> dataTrackCrashError = new Dictionary<string, string>
                {
                    { "Location", "getEmployeeList in Roster page" },
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Date", currentDate.ToString("MM-dd-yyyy") },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel },
                };
                Crashes.TrackError(ex, dataTrackCrashError);
            }
        }
    }
}
