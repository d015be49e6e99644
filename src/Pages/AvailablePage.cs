/*
 * Shows one employee's weekly availability as a list of day rows and lets a manager edit it. When
 * a pending request model is passed in, the page instead lets the manager compare the request with
 * the stored availability and approve or reject it. OnAppearing loads the employee list, the first
 * hour of the business day and the availability rows from ServiceController.
 * UpdateAvailabilityGroup copies one employee's rows into availabilityGroup, which the list view
 * displays. Adding or editing a row goes through an AvailabilityPopupPage, and its result is
 * merged with overlapping rows of the same day and availability. CheckChanges compares
 * availabilityGroup with listEmployeeAvailability and sets the shared isTimeChanged flag, which
 * the save, cancel, back and employee-switch handlers read before they prompt or save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;


namespace DalviTec.Pages
{
    /// <summary>
    /// Runs in one of two modes fixed at construction. With a manager model it reviews a request
    /// read-only; without one it edits any employee of the unit. Most handlers read the shared
    /// fields below rather than parameters. Which employee they act on therefore depends on what
    /// the last load or selection left in availabilityGroup, listEmployeeAvailability and
    /// btnEmployee.Text.
    /// </summary>
    public class AvailablePage : ContentPage
    {
        #region Handle Time Change

        /// <summary>
        /// Time of the last start or end picker as it was just before a property change. The
        /// PropertyChanging handlers capture it and the PropertyChanged handlers compare against
        /// it. One field serves all seven pickers of its kind, so it only holds the value of
        /// whichever picker changed last.
        /// </summary>
        TimeSpan tsStartTime;
        TimeSpan tsEndTime;
        /// <summary>
        /// Set when any time picker gains focus and cleared by the next Time change that follows.
        /// Time changes made in code with no focus before them, such as the clamp applied by
        /// CheckStartTime or CheckEndTime, neither mark the page changed nor trigger a further
        /// clamp.
        /// </summary>
        bool timePickerSelected = false;
        /// <summary>
        /// Unsaved-changes flag shared by the whole page. Time picker and day picker handlers set
        /// it, and CheckChanges recomputes it from availabilityGroup. A successful save clears it,
        /// and choosing No in a save prompt clears it before moving to another employee. Save,
        /// cancel, back and the employee navigation handlers read it to decide whether to prompt.
        /// </summary>
        bool isTimeChanged = false;

        #endregion

        #region Variables

        /// <summary>
        /// Position of the shown employee in pickerEmployee.Items, which mirrors listEmployee
        /// because that list is the picker's ItemsSource. Previous and next wrap around at both
        /// ends. It becomes -1 when the page's employee name is not among the items, and
        /// SetEmployee then does nothing.
        /// </summary>
        int currentIndex = 0;
        /// <summary>
        /// Hour used for placeholder rows, with start and end both at this hour and minute 0. It is
        /// also passed to every availability popup and used by CheckChanges to recognise untouched
        /// placeholders. It stays 4 unless getFirstHourOfDay gets a value from the service, which
        /// OnAppearing calls before building any rows.
        /// </summary>
        short firstHourOfBusinessDay = 4;
        /// <summary>
        /// Monday-first full day names, used to walk the per-day controls. The switch statements
        /// that consume it match these exact strings, so an entry spelled differently is skipped.
        /// </summary>
        List<string> listWeekDays = new List<string> { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
        /// <summary>
        /// Sunday-first three-letter codes compared with the DOW of each row. Their order decides
        /// the order of days in availabilityGroup and the sort CheckChanges applies to stored rows,
        /// so both sides line up day by day.
        /// </summary>
        List<string> listWeekDayCodes = new List<string> { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
        /// <summary>
        /// Employees of the current unit sorted by full name. getEmployeeList fills it and makes it
        /// the picker's ItemsSource, so an index into it and into pickerEmployee.Items refers to
        /// the same employee.
        /// </summary>
        List<ManagerEmployeeModel> listEmployee = new List<ManagerEmployeeModel>();
        /// <summary>
        /// Preset availability entries from the service, used as the items of the seven day
        /// pickers. SetAvailableTime finds an entry by its Description and its StartTime and
        /// EndTime strings in hh:mm:ss form. Picker_SelectedIndexChanged parses those strings into
        /// the time pickers.
        /// </summary>
        List<AvailabilityFillModel> listAvailabilityFill = new List<AvailabilityFillModel>();
        /// <summary>
        /// Baseline rows that availabilityGroup is built from and compared against. In edit mode it
        /// holds the stored availability of every employee of the unit. In review mode it starts as
        /// the request's rows, and the Current button replaces it with the employee's stored rows.
        /// </summary>
        List<EmployeeAvailabilityModel> listEmployeeAvailability = new List<EmployeeAvailabilityModel>();
        /// <summary>
        /// Stored availability of the unit, fetched only in review mode so the Current button can
        /// show what the employee has now next to the request. It stays empty in edit mode.
        /// </summary>
        List<EmployeeAvailabilityModel> listEmployeeCurrentAvailability = new List<EmployeeAvailabilityModel>();
        /// <summary>
        /// Rows built by AddChanges from one day's time pickers; each call appends one row.
        /// </summary>
        List<EmployeeAvailabilityModel> listChanges = new List<EmployeeAvailabilityModel>();
        /// <summary>
        /// The visible editor. Its rows come from availabilityGroup, and it raises ItemAdded,
        /// PickerIndexChanged and ItemTapped; this page handles these events by changing that
        /// collection.
        /// </summary>
        AvailabilityListView availabilityListView;
        /// <summary>
        /// Rows currently on screen for one employee, grouped by day in listWeekDayCodes order. The
        /// same instance lives for the whole page; it is cleared and refilled rather than replaced.
        /// After each change the list view's ItemsSource is set to null and back to it so the rows
        /// are redrawn.
        /// </summary>
        ObservableCollection<EmployeeAvailabilityModel> availabilityGroup;
        /// <summary>
        /// Shows the current employee's full name. The save paths look the employee up by its Text,
        /// and tapping it swaps the availability list for the searchable employee list.
        /// </summary>
        CustomButton btnEmployee;

        /// <summary>
        /// Employee the page was opened for. It supplies the default employee, the CompanyID and
        /// UnitID for placeholder rows, and the name the Current button filters by. It must not be
        /// null, because the constructor reads its name.
        /// </summary>
        ManagerEmployeeModel model;
        /// <summary>
        /// Pending request under review. A non-null value switches the page into review mode. Its
        /// AvailabilityListModel must hold at least one row, because the review handlers read the
        /// employee from its first row.
        /// </summary>
        EmployeeAvailabilityManagerModel managerModel;

        /// <summary>
        /// Weekday grid of labels, hidden day pickers and start and end time pickers, built and
        /// wired in the constructor. SetDisplayValues, the time picker handlers and
        /// SetBackGroundColor work on its controls.
        /// </summary>
        Grid gridAvailable;
        StackLayout layoutEmployeeList;
        StackLayout layoutSave;
        SearchBar sbEmployee;

        /// <summary>
        /// Popup stack from Rg.Plugins.Popup, used for the add and edit popups and for the
        /// rejection popup.
        /// </summary>
        IPopupNavigation navPopup;
        /// <summary>
        /// The rejection popup currently shown. BtnRejectOK_Clicked reads its reason text, and both
        /// reject handlers remove this instance.
        /// </summary>
        PopupDenyAvailabilityPage popupReason;

        ListView lvEmployee;
        Picker pickerEmployee;
        CustomButton btnCurrent;
        CustomButton btnRequest;
        Grid gridBtnNavigate;
        Grid gridBtnApprove;
        CustomLabel lblMon, lblTue, lblWed, lblThu, lblFri, lblSat, lblSun;
        CustomPicker pickerMon, pickerTue, pickerWed, pickerThu, pickerFri, pickerSat, pickerSun;
        CustomTimePicker tpMonStartHr, tpTueStartHr, tpWedStartHr, tpThuStartHr, tpFriStartHr, tpSatStartHr, tpSunStartHr;
        CustomEndTimePicker tpMonEndHr, tpTueEndHr, tpWedEndHr, tpThuEndHr, tpFriEndHr, tpSatEndHr, tpSunEndHr;
        CustomButton btnSave, btnCancel;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds every control before anything is loaded; the data arrives later in OnAppearing.
        /// model is assigned before btnEmployee is created because the button's text is the
        /// employee's name. With inputManagerModel the page is set up for review: the previous and
        /// next arrows are hidden and the employee button is disabled. The grid controls are
        /// disabled, the save bar is hidden, and the approve bar and the Current/Requested bar are
        /// shown. Without it, the opposite holds.
        /// </summary>
        public AvailablePage(ManagerEmployeeModel inputModel, EmployeeAvailabilityManagerModel inputManagerModel = null)
        {
            // Filters lvEmployee as the text changes; LvEmployee_ItemSelected clears it after a
            // pick.
            sbEmployee = new SearchBar { HeightRequest = 40, Placeholder = "Search Employee" };
            // Never shown. Its Items list of employee names is the index that previous, next and
            // SetEmployee step through, and it shares the middle navigation cell with btnEmployee.
            pickerEmployee = new Picker
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Current and Requested choose which rows the review page shows, and the highlighted
            // button has the blue background and white text. Requested starts highlighted because
            // review mode opens on the request.
            btnCurrent = new CustomButton
            {
                Text = "Current Availability",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            btnRequest = new CustomButton
            {
                Text = "Requested Availability",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            // Three columns sized 1:5:1, so each arrow takes one seventh of the width and the
            // employee button takes the middle five sevenths.
            gridBtnNavigate = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions = {
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto)}
                },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Approve and Reject sit side by side in two equal columns, 50 units high. The bar is
            // visible while the request rows are displayed and hidden by the Current button.
            gridBtnApprove = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition() { Height = new GridLength(50) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Each label's ClassId is the full day name. Tgr_Tapped uses it to find the day's
            // picker. SetBackGroundColor compares its first three letters, lower-cased, with a
            // row's DOW lower-cased, so Monday matches MON.
            lblMon = new CustomLabel { ClassId = "Monday", TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            lblTue = new CustomLabel { ClassId = "Tuesday", TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            lblWed = new CustomLabel { ClassId = "Wednesday", TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            lblThu = new CustomLabel { ClassId = "Thursday", TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            lblFri = new CustomLabel { ClassId = "Friday", TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            lblSat = new CustomLabel { ClassId = "Saturday", TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            lblSun = new CustomLabel { ClassId = "Sunday", TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };

            // Day pickers start hidden; the label placed over each one shows its selection, and
            // tapping the label focuses the picker. Title doubles as the day key in
            // Picker_SelectedIndexChanged.
            pickerMon = new CustomPicker { IsVisible = false, Title = "Monday", HorizontalOptions = LayoutOptions.CenterAndExpand };
            pickerTue = new CustomPicker { IsVisible = false, Title = "Tuesday", HorizontalOptions = LayoutOptions.CenterAndExpand };
            pickerWed = new CustomPicker { IsVisible = false, Title = "Wednesday", HorizontalOptions = LayoutOptions.CenterAndExpand };
            pickerThu = new CustomPicker { IsVisible = false, Title = "Thursday", HorizontalOptions = LayoutOptions.CenterAndExpand };
            pickerFri = new CustomPicker { IsVisible = false, Title = "Friday", HorizontalOptions = LayoutOptions.CenterAndExpand };
            pickerSat = new CustomPicker { IsVisible = false, Title = "Saturday", HorizontalOptions = LayoutOptions.CenterAndExpand };
            pickerSun = new CustomPicker { IsVisible = false, Title = "Sunday", HorizontalOptions = LayoutOptions.CenterAndExpand };
            // Start and end pickers carry the full day name in ClassId. The time picker handlers
            // switch on it to clamp the right pair, and AddChanges upper-cases it into the row's
            // DOW. HH:mm shows 24-hour times.
            tpMonStartHr = new CustomTimePicker { ClassId = "Monday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpMonEndHr = new CustomEndTimePicker { ClassId = "Monday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpTueStartHr = new CustomTimePicker { ClassId = "Tuesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpTueEndHr = new CustomEndTimePicker { ClassId = "Tuesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpWedStartHr = new CustomTimePicker { ClassId = "Wednesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpWedEndHr = new CustomEndTimePicker { ClassId = "Wednesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpThuStartHr = new CustomTimePicker { ClassId = "Thursday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpThuEndHr = new CustomEndTimePicker { ClassId = "Thursday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpFriStartHr = new CustomTimePicker { ClassId = "Friday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpFriEndHr = new CustomEndTimePicker { ClassId = "Friday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpSatStartHr = new CustomTimePicker { ClassId = "Saturday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpSatEndHr = new CustomEndTimePicker { ClassId = "Saturday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpSunStartHr = new CustomTimePicker { ClassId = "Sunday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            tpSunEndHr = new CustomEndTimePicker { ClassId = "Sunday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
            btnSave = new CustomButton()
            {
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Save",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            btnCancel = new CustomButton()
            {
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Cancel",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            model = inputModel;
            managerModel = inputManagerModel;
            // Same popup stack that PageAdd_BtnCancelClicked reads through
            // PopupNavigation.Instance.
            navPopup = PopupNavigation.Instance;
            listEmployee = new List<ManagerEmployeeModel>();
            listEmployeeAvailability = new List<EmployeeAvailabilityModel>();
            listChanges = new List<EmployeeAvailabilityModel>();
            listAvailabilityFill = new List<AvailabilityFillModel>();
            Title = "Employee Availability";
            #region btnCurrent & btnRequest

            // Holds the Current/Requested toggle, visible only in review mode.
            Grid gridBtn = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition() { Height = new GridLength(50) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            gridBtn.Children.Add(btnCurrent, 0, 0);
            gridBtn.Children.Add(btnRequest, 1, 0);

            btnCurrent.Clicked += BtnCurrent_Clicked;
            btnRequest.Clicked += BtnRequest_Clicked;

            #endregion

            #region Grid btnNavigate

            Button btnPrevious = new Button()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "<",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            Button btnNext = new Button()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = ">",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            // Starts with the page employee's name and changes to whoever is shown later.
            // BtnSave_Clicked and SaveChanges find the employee by this text.
            btnEmployee = new CustomButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = model.EmployeeFullName,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            btnPrevious.Clicked += BtnPrevious_Clicked;
            btnNext.Clicked += BtnNext_Clicked;
            btnEmployee.Clicked += BtnEmployee_Clicked;

            // The picker is added before btnEmployee in the same cell, so the button is drawn over
            // it. The picker is invisible in any case and serves only as the name list.
            gridBtnNavigate.Children.Add(btnPrevious, 0, 0);
            gridBtnNavigate.Children.Add(pickerEmployee, 1, 0);
            gridBtnNavigate.Children.Add(btnEmployee, 1, 0);
            gridBtnNavigate.Children.Add(btnNext, 2, 0);

            // In review mode the page stays on the request's employee, with no stepping and no
            // employee list.
            if (inputManagerModel != null)
            {
                btnPrevious.IsVisible = false;
                btnNext.IsVisible = false;
                btnEmployee.IsEnabled = false;
            }
            #endregion
            #region Grid btnApprove


            CustomButton btnApprove = new CustomButton()
            {
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Approve",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            CustomButton btnReject = new CustomButton()
            {
                BackgroundColor = CustomColor.red_300.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Reject",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            btnApprove.Clicked += BtnApprove_Clicked;
            btnReject.Clicked += BtnReject_Clicked;

            // Save and Cancel, shown only in edit mode; SetVisible also hides the bar while the
            // employee list is open.
            layoutSave = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children = { btnSave, btnCancel }
            };

            gridBtnApprove.Children.Add(btnApprove, 0, 0);
            gridBtnApprove.Children.Add(btnReject, 1, 0);

            btnSave.Clicked += BtnSave_Clicked;
            // Cancel runs CheckChanges first, so edits made through the list view count. Yes leaves
            // only when the save succeeds. The NavigationStack check avoids popping an empty stack.
            btnCancel.Clicked += (s, e) =>
            {
                CheckChanges();
                if (isTimeChanged == true)
                {
                    // The alert takes a title and a message, then two button labels, each followed
                    // by the action it runs; every save prompt on this page uses this pattern. No
                    // pops the page without sending the unsaved rows to the service.
                    CustomDisplayAlert noSave = new CustomDisplayAlert(this, "Save Changes?", "Changes have been made. Do you want to save the changes?", "No", async () => {
                        if (this.Navigation.NavigationStack.Count > 0)
                            await this.Navigation.PopAsync();
                    }, "Yes", async () => {
                        if (await SaveChanges() == true && this.Navigation.NavigationStack.Count > 0)
                            await this.Navigation.PopAsync();
                    });
                    noSave.Show();
                }
                else if (this.Navigation.NavigationStack.Count > 0)
                    this.Navigation.PopAsync();
            };
            #endregion Grid btnApprove



            #region Search Employee Side

            sbEmployee.TextChanged += SbEmployee_TextChanged;

            // Each row shows one employee's EmployeeFullName, cut off at the end when too long.
            // BtnEmployee_Clicked and SbEmployee_TextChanged set its ItemsSource.
            lvEmployee = new ListView();
            lvEmployee.ItemTemplate = new DataTemplate(() =>
            {
                Label employeeName = new Label()
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation

                };

                employeeName.SetBinding(Label.TextProperty, "EmployeeFullName");

                return new ViewCell { View = employeeName };
            });

            lvEmployee.SeparatorVisibility = SeparatorVisibility.None;
            lvEmployee.VerticalOptions = LayoutOptions.FillAndExpand;

            // Starts hidden while the availability list starts visible; only SetVisible changes
            // either, and it flips both at once.
            layoutEmployeeList = new StackLayout()
            {
                Children = { sbEmployee, lvEmployee },
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };



            #endregion

            // Top to bottom: review toggle, employee navigation and employee search list. The
            // availability list, save bar and approve bar are added below these.
            StackLayout mainStackLayout = new StackLayout()
            {
                Padding = App.PagePadding,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Children = { gridBtn, gridBtnNavigate, this.layoutEmployeeList },
            };

            #region Grid gridAvailable

            // Eight rows, a header and then Monday to Sunday. Four columns: day name, day picker
            // with its label, start time and end time.
            gridAvailable = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }, // weekday labels
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }, // Monday
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }, // Sunday
                },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(0.95, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(0.95, GridUnitType.Star) }
                }
            };

            #region Day Of the Week Label

            gridAvailable.Children.Add(new CustomLabel { Text = "Weekday", TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }, 0, 0);
            gridAvailable.Children.Add(new CustomLabel { Text = "From", TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }, 2, 0);
            gridAvailable.Children.Add(new CustomLabel { Text = "To", TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }, 3, 0);
            gridAvailable.Children.Add(new CustomLabel { Text = "Monday", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 1);
            gridAvailable.Children.Add(new CustomLabel { Text = "Tuesday", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 2);
            gridAvailable.Children.Add(new CustomLabel { Text = "Wednesday", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 3);
            gridAvailable.Children.Add(new CustomLabel { Text = "Thursday", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 4);
            gridAvailable.Children.Add(new CustomLabel { Text = "Friday", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 5);
            gridAvailable.Children.Add(new CustomLabel { Text = "Saturday", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 6);
            gridAvailable.Children.Add(new CustomLabel { Text = "Sunday", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 7);

            #endregion

            #region Tap Gesture

            // One recognizer serves all seven labels; Tgr_Tapped tells them apart by the sender's
            // ClassId.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += Tgr_Tapped;
            foreach (string day in listWeekDays)
            {
                switch (day)
                {
                    case "Monday":
                        AssignGesture(lblMon, pickerMon, tgr);
                        break;
                    case "Tuesday":
                        AssignGesture(lblTue, pickerTue, tgr);
                        break;
                    case "Wednesday":
                        AssignGesture(lblWed, pickerWed, tgr);
                        break;
                    case "Thursday":
                        AssignGesture(lblThu, pickerThu, tgr);
                        break;
                    case "Friday":
                        AssignGesture(lblFri, pickerFri, tgr);
                        break;
                    case "Saturday":
                        AssignGesture(lblSat, pickerSat, tgr);
                        break;
                    case "Sunday":
                        AssignGesture(lblSun, pickerSun, tgr);
                        break;
                }
            }

            #endregion

            #region Set Left Side

            // Each picker goes into its cell before its label, so the label is drawn on top and
            // takes the taps while the hidden picker stays underneath.
            gridAvailable.Children.Add(pickerMon, 1, 1);
            gridAvailable.Children.Add(lblMon, 1, 1);
            gridAvailable.Children.Add(pickerTue, 1, 2);
            gridAvailable.Children.Add(lblTue, 1, 2);
            gridAvailable.Children.Add(pickerWed, 1, 3);
            gridAvailable.Children.Add(lblWed, 1, 3);
            gridAvailable.Children.Add(pickerThu, 1, 4);
            gridAvailable.Children.Add(lblThu, 1, 4);
            gridAvailable.Children.Add(pickerFri, 1, 5);
            gridAvailable.Children.Add(lblFri, 1, 5);
            gridAvailable.Children.Add(pickerSat, 1, 6);
            gridAvailable.Children.Add(lblSat, 1, 6);
            gridAvailable.Children.Add(pickerSun, 1, 7);
            gridAvailable.Children.Add(lblSun, 1, 7);

            #endregion

            #region Time Picker

            gridAvailable.Children.Add(tpMonStartHr, 2, 1);
            gridAvailable.Children.Add(tpTueStartHr, 2, 2);
            gridAvailable.Children.Add(tpWedStartHr, 2, 3);
            gridAvailable.Children.Add(tpThuStartHr, 2, 4);
            gridAvailable.Children.Add(tpFriStartHr, 2, 5);
            gridAvailable.Children.Add(tpSatStartHr, 2, 6);
            gridAvailable.Children.Add(tpSunStartHr, 2, 7);
            gridAvailable.Children.Add(tpMonEndHr, 3, 1);
            gridAvailable.Children.Add(tpTueEndHr, 3, 2);
            gridAvailable.Children.Add(tpWedEndHr, 3, 3);
            gridAvailable.Children.Add(tpThuEndHr, 3, 4);
            gridAvailable.Children.Add(tpFriEndHr, 3, 5);
            gridAvailable.Children.Add(tpSatEndHr, 3, 6);
            gridAvailable.Children.Add(tpSunEndHr, 3, 7);

            #endregion

            #endregion

            // Header for the list view, with columns sized 2:2.5:4.5:1. Weekday sits over the
            // first column and Time over the third.
            Grid headerGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }, // weekday labels
                },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(2.5, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(4.5, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            headerGrid.Children.Add(new CustomLabel { Text = "Weekday", TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center }, 0, 0);
            headerGrid.Children.Add(new CustomLabel { Text = "Time", TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center }, 2, 0);

            // The collection exists before any handler can run, so ItemTapped, ItemAdded and
            // CheckChanges never see null. It stays empty until UpdateAvailabilityGroup fills it.
            availabilityGroup = new ObservableCollection<EmployeeAvailabilityModel>();
            availabilityListView = new AvailabilityListView();
            availabilityListView.VerticalOptions = LayoutOptions.Start;
            availabilityListView.SeparatorColor = Color.Gray;
            availabilityListView.SeparatorVisibility = SeparatorVisibility.None;
            availabilityListView.SelectedItem = null;
            availabilityListView.HasUnevenRows = false;
            availabilityListView.Header = headerGrid;
            // The list view reports add requests, picker changes and taps; this page does all the
            // editing of availabilityGroup in response.
            availabilityListView.ItemAdded += AvailabilityListView_ItemAdded;
            availabilityListView.PickerIndexChanged += AvailabilityListView_PickerIndexChanged;
            availabilityListView.ItemTapped += AvailabilityListView_ItemTapped;



            mainStackLayout.Children.Add(availabilityListView);
            mainStackLayout.Children.Add(layoutSave);
            mainStackLayout.Children.Add(gridBtnApprove);


            // Review mode disables every grid control and swaps the save bar for the approve bar.
            // Edit mode does the reverse and also hides the review toggle.
            if (inputManagerModel != null)
            {
                foreach (var theView in gridAvailable.Children)
                {
                    theView.IsEnabled = false;
                }
                layoutSave.IsVisible = false;
                gridBtnApprove.IsVisible = true;
                gridBtn.IsVisible = true;
            }
            else
            {
                foreach (var theView in gridAvailable.Children)
                {
                    theView.IsEnabled = true;
                }
                layoutSave.IsVisible = true;
                gridBtnApprove.IsVisible = false;
                gridBtn.IsVisible = false;
            }
            this.Content = mainStackLayout;
        }

        #endregion

        #region PopupAdd

        /// <summary>
        /// Works only in edit mode and opens the edit popup for the tapped row. Clearing
        /// SelectedItem first lets the same row be tapped again. The delete button is offered only
        /// when the day has more than one row, so this popup can never remove a day's last row.
        /// </summary>
        private async void AvailabilityListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            availabilityListView.SelectedItem = null;

            if (managerModel == null)
            {
                var item = (EmployeeAvailabilityModel)e.Item;
                if (item != null)
                {
                    // The row to update is found by value, not by reference: it is the first row
                    // with the tapped row's day, availability and times. If two rows are
                    // identical, the earlier one is chosen.
                    var selectedItem = availabilityGroup.FirstOrDefault(i => i.DOW == item.DOW && i.Available == item.Available && i.StartTime == item.StartTime && i.EndTime == item.EndTime);



                    var selectedRecords = availabilityGroup.Where(i => i.DOW == item.DOW).ToList();

                    bool canEdit = false;
                    int selectedRecordsCount = 0;
                    if (selectedRecords != null && selectedRecords.Count() > 1)
                    {
                        selectedRecordsCount = selectedRecords.Count();
                        canEdit = true;
                    }
                    AvailabilityPopupPage popup = new AvailabilityPopupPage(item, firstHourOfBusinessDay, isPickerEnabled: true, isBtnDeleteVisible: canEdit, numberOfRecords: selectedRecordsCount);
                    popup.CloseWhenBackgroundIsClicked = false;
                    popup.BtnConfirmClicked += async (returnModel) =>
                    {
                        #region Validate
                        // All of a day's rows must share one availability. When the day has
                        // several rows and any of them differs from the returned value, a notice
                        // appears and the popup stays open. Example: Monday holds two Y rows and
                        // the user sets one to N. Both rows still read Y at this point, so the
                        // change is refused. A day with a single row may switch freely.
                        var recordsWithSameDay = availabilityGroup.Where(i => i.DOW == returnModel.DOW).ToList();
                        bool showErrorMessage = false;

                        if (recordsWithSameDay != null && recordsWithSameDay.Count() > 1)
                        {
                            var differentValues = recordsWithSameDay.Where(i => i.Available != returnModel.Available).ToList();
                            if (differentValues != null && differentValues.Count > 0)
                            {
                                showErrorMessage = true;
                            }
                        }

                        if (showErrorMessage == true)
                        {
                            CustomDisplayAlert alert = new CustomDisplayAlert(this, "Notice", "Please select the same availability in the same day.", "OK", null, "", null);
                            alert.Show();
                            return;
                        }

                        #endregion Validate

                        // The tapped row takes the popup's values before merging, so it now has
                        // the same start and end as returnModel.
                        selectedItem.Available = returnModel.Available;
                        selectedItem.SelectedIndex = returnModel.SelectedIndex;
                        selectedItem.StartTime = returnModel.StartTime;
                        selectedItem.EndTime = returnModel.EndTime;

                        // All rows of the day with the new availability, the edited row among
                        // them, are taken out, merged with returnModel and put back. The edited
                        // row now covers exactly returnModel's range, so the merge drops it and
                        // returnModel takes its place. returnModel also absorbs any neighbour it
                        // overlaps or touches.
                        selectedRecords = availabilityGroup.Where(i => i.DOW == selectedItem.DOW && i.Available == selectedItem.Available).ToList();

                        if (selectedRecords != null && selectedRecords.Count() >= 1)
                        {
                            // The insertion point is the position of the first matching row, taken
                            // before removal. Removing those rows only shifts items after that
                            // point, so the merged block returns to the same place.
                            int indexToInsert = availabilityGroup.IndexOf(selectedRecords.First());

                            // Delete all records
                            foreach (var removeItem in selectedRecords)
                            {
                                availabilityGroup.Remove(removeItem);
                            }

                            // Merge timeRange into the list of selectedRecords
                            selectedRecords = MergeIntoTimerangeList(returnModel, selectedRecords);

                            // add again
                            foreach (var addItem in selectedRecords.OrderByDescending(i => i.StartTime))
                            {
                                // Inserting in descending start order at one fixed index leaves
                                // the block in ascending order. Example: for ranges starting at
                                // 14:00 and 09:00, 14:00 goes in first at the index. Then 09:00
                                // goes in at the same index, which pushes 14:00 one place down.
                                availabilityGroup.Insert(indexToInsert, addItem);
                            }
                        }

                        // Setting null first makes the next assignment a real change. Assigning
                        // the same collection instance again would not count as a property change,
                        // and the list view would keep its old rows.
                        availabilityListView.ItemsSource = null;
                        availabilityListView.ItemsSource = availabilityGroup;

                        // The popup closes only when the edit is applied; the validation return
                        // above leaves it open.
                        await navPopup.PopAsync(true);
                    };
                    popup.BtnDeleteClicked += () =>
                    {
                        // Yes removes the tapped row object itself from availabilityGroup, then
                        // closes the edit popup if one is still on the stack. No does nothing and
                        // leaves the edit popup open.
                        CustomDisplayAlert confirm = new CustomDisplayAlert(this, "Deleting Availability", "Are you sure you want to delete this availability?", "No", null, "Yes", async () =>
                        {

                            // Delete the Available Tile from 'availabilityGroup'
                            EmployeeAvailabilityModel selectedRecord = (EmployeeAvailabilityModel)e.Item;
                            if (selectedRecord != null)
                                availabilityGroup.Remove(selectedRecord);

                            if (navPopup.PopupStack.Any())
                                await navPopup.PopAsync(true);
                        });
                        confirm.Show();


                    };
                    // Cancel only closes the popup; the row is changed only on confirm, so
                    // availabilityGroup stays as it was.
                    popup.BtnCancelClicked += PageAdd_BtnCancelClicked;
                    await navPopup.PushAsync(popup, true);
                }
            }
        }

        /// <summary>
        /// Runs when a row's availability picker changes inside the list view. It only warns: the
        /// new value stays in the row. The rule that a day's rows share one availability is checked
        /// again when an edit popup is confirmed.
        /// </summary>
        private void AvailabilityListView_PickerIndexChanged(EmployeeAvailabilityModel selectedItem)
        {

            if (selectedItem != null)
            {
                // Filter the records for current DOM
                var availabilityByDOW = availabilityGroup.Where(i => i.DOW == selectedItem.DOW).ToList();

                // Example: Tuesday has two Y rows and one picker turns to N; the other row still
                // reads Y, so the notice appears. A day with one row never warns.
                if (availabilityByDOW != null && availabilityByDOW.Count() > 1)
                {
                    // check if there is any record that does not have the same availability
                    // must have all same availability within a day.
                    var availabilityWithSameDOWDifferentAvailability = availabilityByDOW.Where(i => i.Available != selectedItem.Available).ToList();
                    if (availabilityWithSameDOWDifferentAvailability != null && availabilityWithSameDOWDifferentAvailability.Count > 0)
                    {

                        // SHOW ERROR MESSAGE
                        CustomDisplayAlert alert = new CustomDisplayAlert(this, "Notice", "Please select the same availability in the same day.", "OK", null, "", null);
                        alert.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the add popup for a new range on the row's day, with the availability picker
        /// disabled so the new range keeps that availability. On confirm the new range is merged
        /// with the day's rows of the same availability. When there are no such rows, it is
        /// inserted right after the row the request came from.
        /// </summary>
        private async void AvailabilityListView_ItemAdded(EmployeeAvailabilityModel selectedItem)
        {
            if (selectedItem != null)
            {
                AvailabilityPopupPage popupAdd = new AvailabilityPopupPage(selectedItem, firstHourOfBusinessDay, isPickerEnabled: false, isBtnDeleteVisible: false, numberOfRecords: 1);
                popupAdd.CloseWhenBackgroundIsClicked = false;
                // Rows are matched against the originating row's day and availability, not
                // returnModel's. The originating row is normally among them, so the merge branch
                // is the usual path.
                popupAdd.BtnConfirmClicked += async (returnModel) =>
                {
                    // Get the Records with same available & day
                    var recordsWithSameDayAndAvailability = availabilityGroup.Where(i => i.DOW == selectedItem.DOW && i.Available == selectedItem.Available).ToList();


                    // Insert to 'availabilityGroup'
                    if (recordsWithSameDayAndAvailability != null && recordsWithSameDayAndAvailability.Count >= 1)
                    {
                        // get the index of the 1st item need to insert into 'availabilityGroup'
                        int indexToInsert = availabilityGroup.IndexOf(recordsWithSameDayAndAvailability.First());

                        #region Check if need to merge time range

                        // Remove
                        foreach (var removeItem in recordsWithSameDayAndAvailability)
                        {
                            availabilityGroup.Remove(removeItem);
                        }
                        // Get the records after merged.
                        recordsWithSameDayAndAvailability = MergeIntoTimerangeList(returnModel, recordsWithSameDayAndAvailability);



                        #endregion Check if need to merge time range

                        // add again
                        foreach (var addItem in recordsWithSameDayAndAvailability.OrderByDescending(i => i.StartTime))
                        {
                            // Example: the day holds 09:00 to 12:00 and the popup returns 11:00 to
                            // 14:00. The old range starts earlier, the new start falls inside it
                            // and the new end is later. returnModel therefore becomes 09:00 to
                            // 14:00 and the old row is dropped, so one row from 09:00 to 14:00
                            // goes back at the saved index.
                            availabilityGroup.Insert(indexToInsert, addItem);
                        }
                    }
                    // different available or First record of the selected DOW
                    else
                    {
                        // Adding one places the new row directly after the originating row. If
                        // that row were not in the group, IndexOf gives -1 and the row goes to the
                        // front.
                        int indexToInsert = availabilityGroup.IndexOf(selectedItem) + 1;
                        availabilityGroup.Insert(indexToInsert, returnModel);
                    }


                    // updating listview
                    availabilityListView.ItemsSource = null;
                    availabilityListView.ItemsSource = availabilityGroup;

                    await navPopup.PopAsync(true);
                };
                popupAdd.BtnCancelClicked += PageAdd_BtnCancelClicked;
                await navPopup.PushAsync(popupAdd, true);
            }
        }

        /// <summary>
        /// Closes the top popup, if there is one; the add and edit popups share this handler.
        /// PopupNavigation.Instance is the same stack held in navPopup.
        /// </summary>
        private async void PageAdd_BtnCancelClicked()
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await navPopup.PopAsync(true);
            }
        }

        /// <summary>
        /// Merge the timeRange with the list, if the time range is overlapped.
        /// For e.g.: theNewTimeRange = 11:00 to 14:00 - theTimeRangeList = 12:00 to 13:00 = return 11:00 to 14:00
        /// </summary>
        /// <param name="theNewTimeRange">the new timeRange to be merged</param>
        /// <param name="theTimeRangeList">the timeRange list</param>
        /// <returns>the timeRange list after adding and merged</returns>
        private List<EmployeeAvailabilityModel> MergeIntoTimerangeList(EmployeeAvailabilityModel theNewTimeRange, List<EmployeeAvailabilityModel> theTimeRangeList)
        {
            // Changes both arguments. theNewTimeRange grows to cover every range it absorbs, and
            // absorbed ranges are removed from theTimeRangeList, the same list object that is
            // returned. After each RemoveAt the index steps back, so the element that slides into
            // the freed slot is still examined. Ranges that neither overlap the new range nor come
            // within one minute of it stay untouched.
            for (int i = 0; i < theTimeRangeList.Count(); i++)
            {
                var theOldTimeRange = theTimeRangeList[i];
                // Case 1 applies when the old range starts earlier and the new range starts inside
                // it, or at most one minute after its end, and ends no earlier than it. The new
                // range takes the old start. Example: old 09:00 to 12:00 and new 12:01 to 15:00.
                // 12:01 is within 12:00 plus one minute, so the result is 09:00 to 15:00.
                if (theOldTimeRange.StartTime < theNewTimeRange.StartTime)
                {
                    if (theNewTimeRange.StartTime <= theOldTimeRange.EndTime || theNewTimeRange.StartTime <= theOldTimeRange.EndTime.Add(new TimeSpan(0, 1, 0)))
                    {
                        if (theNewTimeRange.EndTime >= theOldTimeRange.EndTime)
                        {
                            theNewTimeRange.StartTime = theOldTimeRange.StartTime;
                            theTimeRangeList.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }

                // Case 2 applies when the new range ends no more than one minute before the old
                // start, or later than that. It must also start before the old start and end
                // before the old end. The new range takes the old end. Example: new 08:00 to 10:00
                // and old 10:01 to 12:00. 10:00 plus one minute reaches 10:01, so the result is
                // 08:00 to 12:00.
                if (theNewTimeRange.EndTime >= theOldTimeRange.StartTime || theNewTimeRange.EndTime.Add(new TimeSpan(0, 1, 0)) >= theOldTimeRange.StartTime)
                {
                    if (theNewTimeRange.EndTime < theOldTimeRange.EndTime && theNewTimeRange.StartTime < theOldTimeRange.StartTime)
                    {
                        theNewTimeRange.EndTime = theOldTimeRange.EndTime;
                        theTimeRangeList.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // Case 3: the old range lies inside the new one, so it is simply dropped.
                // Identical ranges are dropped here too.
                if (theOldTimeRange.StartTime >= theNewTimeRange.StartTime && theNewTimeRange.StartTime <= theOldTimeRange.EndTime && theNewTimeRange.EndTime >= theOldTimeRange.EndTime)
                {
                    theTimeRangeList.RemoveAt(i);
                    i--;
                    continue;
                }
                else if (theNewTimeRange.StartTime >= theOldTimeRange.StartTime && theNewTimeRange.StartTime <= theOldTimeRange.EndTime && theNewTimeRange.EndTime <= theOldTimeRange.EndTime)
                {
                    theNewTimeRange.StartTime = theOldTimeRange.StartTime;
                    theNewTimeRange.EndTime = theOldTimeRange.EndTime;
                    theTimeRangeList.RemoveAt(i);
                    i--;
                    continue;
                }

                if (theOldTimeRange.StartTime == theNewTimeRange.StartTime && theNewTimeRange.EndTime == theOldTimeRange.EndTime)
                {
                    theTimeRangeList.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            // The merged range is appended last whatever its time, so the list is not in time
            // order. The callers sort it by start time before inserting.
            theTimeRangeList.Add(theNewTimeRange);

            return theTimeRangeList;
        }

        #endregion

        #region btnCurrent & btnRequest

        /// <summary>
        /// Rebuilds availabilityGroup for one employee, one day at a time in listWeekDayCodes order,
        /// so Sunday is listed first. Rows are copied into new objects, so edits on screen never
        /// touch the objects in inputModel. Some days get one placeholder instead: a day with no
        /// matching row, or every day when inputModel is null or empty. A placeholder is Available
        /// "Y" with start and end both at firstHourOfBusinessDay, e.g. 04:00-04:00 for the default
        /// 4. The group therefore always holds at least seven rows afterwards. isEditable true makes
        /// the rows editable; false marks them pending for the approval view.
        /// </summary>
        private void UpdateAvailabilityGroup(List<EmployeeAvailabilityModel> inputModel, int employeeID, string employeeName, bool isEditable)
        {
            // Clearing keeps the same collection instance that the list view and the popup
            // handlers refer to.
            availabilityGroup.Clear();

            if (inputModel != null && inputModel.Count > 0)
            {
                foreach (string day in listWeekDayCodes)
                {
                    // Rows are matched by day code and EmployeeID only; employeeName is used only
                    // for the placeholders' FullName.
                    List<EmployeeAvailabilityModel> dayRows = inputModel.FindAll(s => s.DOW == day && s.EmployeeID == employeeID);
                    if (dayRows.Count > 0)
                    {
                        foreach (EmployeeAvailabilityModel original in dayRows)
                        {
                            // Fields are copied one by one. FirstHourOfBusinessDay comes from the
                            // page rather than the stored row, so every row carries the currently
                            // loaded hour.
                            EmployeeAvailabilityModel copy = new EmployeeAvailabilityModel()
                            {
                                Available = original.Available,
                                Comments = original.Comments,
                                CompanyID = original.CompanyID,
                                DOW = original.DOW,
                                EmployeeID = original.EmployeeID,
                                EndHour = original.EndHour,
                                EndMinute = original.EndMinute,
                                EndTime = original.EndTime,
                                FirstName = original.FirstName,
                                IsEnabled = original.IsEnabled,
                                LastName = original.LastName,
                                SelectedIndex = original.SelectedIndex,
                                StartHour = original.StartHour,
                                StartMinute = original.StartMinute,
                                StartTime = original.StartTime,
                                FirstHourOfBusinessDay = firstHourOfBusinessDay,
                                UnitID = original.UnitID,
                            };
                            availabilityGroup.Add(copy);
                        }
                    }
                    else
                        availabilityGroup.Add(new EmployeeAvailabilityModel()
                        {
                            DOW = day,
                            FirstHourOfBusinessDay = firstHourOfBusinessDay,
                            StartHour = firstHourOfBusinessDay,
                            StartMinute = 0,
                            EndHour = firstHourOfBusinessDay,
                            EndMinute = 0,
                            Available = "Y",
                            CompanyID = model.CompanyID,
                            UnitID = model.UnitID,
                            EmployeeID = employeeID,
                            FullName = employeeName,
                        });
                }
            }
            else
            {
                foreach (string day in listWeekDayCodes)
                {
                    availabilityGroup.Add(new EmployeeAvailabilityModel()
                    {
                        DOW = day,
                        FirstHourOfBusinessDay = firstHourOfBusinessDay,
                        StartHour = firstHourOfBusinessDay,
                        StartMinute = 0,
                        EndHour = firstHourOfBusinessDay,
                        EndMinute = 0,
                        Available = "Y",
                        CompanyID = model.CompanyID,
                        UnitID = model.UnitID,
                        EmployeeID = employeeID,
                        FullName = employeeName,
                    });
                }
            }

            // Editable rows are enabled and not pending; read-only rows are disabled and marked
            // pending. Placeholders get the same treatment.
            foreach (EmployeeAvailabilityModel model in availabilityGroup)
            {
                model.IsEnabled = isEditable;
                model.IsInPendingMode = !isEditable;
            }

            availabilityListView.ItemsSource = null;
            availabilityListView.ItemsSource = availabilityGroup;

        }

        /// <summary>
        /// Used in review mode. Highlights Requested, shows Approve and Reject, and reloads the
        /// request's rows read-only. listEmployeeAvailability goes back to the request rows, so
        /// CheckChanges compares against them again.
        /// </summary>
        private void BtnRequest_Clicked(object sender, EventArgs e)
        {
            btnCurrent.ClearValue(VisualElement.BackgroundColorProperty);
            btnCurrent.TextColor = Color.Black;
            btnRequest.TextColor = Color.White;
            btnRequest.BackgroundColor = CustomColor.blue_400.ToFormsColor();
            gridBtnApprove.IsVisible = true;
            listEmployeeAvailability = managerModel.AvailabilityListModel;
            UpdateAvailabilityGroup(listEmployeeAvailability, managerModel.AvailabilityListModel[0].EmployeeID, managerModel.AvailabilityListModel[0].FullName, false);
        }

        /// <summary>
        /// Used in review mode. Highlights Current, hides Approve and Reject, and shows the
        /// employee's stored rows read-only. Rows are picked by model.EmployeeFullName, but the
        /// EmployeeID comes from the request's first row, so stored rows appear only if they carry
        /// that ID. listEmployeeAvailability becomes those rows. When nothing matches,
        /// UpdateAvailabilityGroup falls back to seven placeholders.
        /// </summary>
        private void BtnCurrent_Clicked(object sender, EventArgs e)
        {
            btnCurrent.BackgroundColor = CustomColor.blue_400.ToFormsColor();
            btnCurrent.TextColor = Color.White;
            btnRequest.TextColor = Color.Black;
            btnRequest.ClearValue(VisualElement.BackgroundColorProperty);
            gridBtnApprove.IsVisible = false;

            if(listEmployeeCurrentAvailability != null && listEmployeeCurrentAvailability.Count()>0)
            {
                listEmployeeAvailability = listEmployeeCurrentAvailability.FindAll(i => i.FullName == model.EmployeeFullName);
                UpdateAvailabilityGroup(listEmployeeAvailability, managerModel.AvailabilityListModel[0].EmployeeID, managerModel.AvailabilityListModel[0].FullName, false);
            }
            else
            {
                UpdateAvailabilityGroup(null, managerModel.AvailabilityListModel[0].EmployeeID, managerModel.AvailabilityListModel[0].FullName, false);
            }
           
        }

        #endregion

        #region Weekday - XAML Gridview

        /// <summary>
        /// Adds the shared tap recognizer and binds the label's text one way to the picker's
        /// SelectedItem through TextConverter. The binding names the picker as its source, so the
        /// label's BindingContext, set to the picker's ItemsSource, does not feed it.
        /// </summary>
        private void AssignGesture(Label lbl, CustomPicker picker, TapGestureRecognizer tgr)
        {
            lbl.GestureRecognizers.Add(tgr);
            lbl.BindingContext = picker.ItemsSource;
            lbl.SetBinding(Label.TextProperty, new Binding("SelectedItem", BindingMode.OneWay, new TextConverter(), null, null, picker));
        }

        /// <summary>
        /// Focuses the hidden picker of the tapped label's day, chosen by the label's ClassId. A
        /// ClassId outside the seven day names does nothing.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            if (lbl != null)
            {
                switch (lbl.ClassId)
                {
                    case "Monday":
                        pickerMon.Focus();
                        break;
                    case "Tuesday":
                        pickerTue.Focus();
                        break;
                    case "Wednesday":
                        pickerWed.Focus();
                        break;
                    case "Thursday":
                        pickerThu.Focus();
                        break;
                    case "Friday":
                        pickerFri.Focus();
                        break;
                    case "Saturday":
                        pickerSat.Focus();
                        break;
                    case "Sunday":
                        pickerSun.Focus();
                        break;
                }
            }
        }

        #endregion

        #region toolbar btnNavigate - Back, Next and btnEmployee

        /// <summary>
        /// Moves to the previous employee and wraps from the first to the last: with five names,
        /// index 0 goes to 4. Unsaved changes bring up the save prompt first. No drops them and
        /// moves; Yes moves only after SaveChanges succeeds. A successful save reloads the page's
        /// own employee before SetEmployee replaces that view with the new one.
        /// </summary>
        private void BtnPrevious_Clicked(object sender, EventArgs e)
        {

            CheckChanges();
            if (isTimeChanged == true)
            {
                CustomDisplayAlert noSave = new CustomDisplayAlert(this, "Save Changes?", "Changes have been made. Do you want to save the changes?", "No", async () =>
                {
                    isTimeChanged = false;
                    if (currentIndex > 0)
                        currentIndex = currentIndex - 1;
                    else
                        currentIndex = pickerEmployee.Items.Count - 1;
                    SetEmployee();
                }, "Yes", async () =>
                {
                    if (await SaveChanges() == true)
                    {
                        if (currentIndex > 0)
                            currentIndex = currentIndex - 1;
                        else
                            currentIndex = pickerEmployee.Items.Count - 1;
                        SetEmployee();
                    }
                });
                noSave.Show();
                return;
            }
            else
            {
                if (currentIndex > 0)
                    currentIndex = currentIndex - 1;
                else
                    currentIndex = pickerEmployee.Items.Count - 1;
                SetEmployee();
            }
        }

        /// <summary>
        /// Sets isTimeChanged by comparing availabilityGroup with the stored rows for the employee
        /// of its first row. While availabilityGroup is still empty (not loaded yet, or the load
        /// failed) there is nothing to compare and isTimeChanged is left as it is.
        /// </summary>
        private void CheckChanges()
        {
            if (availabilityGroup.Count == 0)
                return;
            // Baseline rows for the employee on screen, matched by both the EmployeeID and the
            // FullName of the group's first row.
            var checkListEntire = listEmployeeAvailability.Where(i => i.EmployeeID == availabilityGroup[0].EmployeeID && i.FullName == availabilityGroup[0].FullName).ToList();

            // Record Exist in Database
            if (checkListEntire != null)
            {
                // No Record Exist
                if (checkListEntire.Count == 0)
                {
                    // False Condition = (Record != All Day && != Unavailable) || (Record = All Day && != Available)
                    var checkListChanged = availabilityGroup.Where(i => i.Available != "Y" || i.StartTime != new TimeSpan(firstHourOfBusinessDay, 0, 0) || i.EndTime != new TimeSpan(firstHourOfBusinessDay, 0, 0)).ToList();

                    // There are Changes
                    if (checkListChanged != null && checkListChanged.Count() > 0 || availabilityGroup.Count != 7)
                    {
                        // With no stored rows, the untouched state is exactly seven placeholders.
                        // Example with first hour 4: seven Y rows at 04:00 to 04:00 count as
                        // unchanged. A second Monday range makes eight rows and counts as a
                        // change, and so does any change to a row's times or availability.
                        isTimeChanged = true;
                        return;
                    }
                    else
                        isTimeChanged = false;
                }
                else
                {
                    // There are Changes Made
                    if (checkListEntire.Count > 0)
                    {
                        // Convert listEntire into list contains the same element as listChanged
                        var theEntireListInOrder = checkListEntire.OrderBy(j => listWeekDayCodes.IndexOf(j.DOW)).ToList();

                        // List Contains the records of availabilityGroup (Change)
                        var availabilityGroupList = availabilityGroup.Where(ii => theEntireListInOrder.Any(j => j.DOW == ii.DOW && (j.Available != ii.Available || j.StartTime != ii.StartTime || j.EndTime != ii.EndTime))).ToList();

                        // A coarse filter runs first: a group row is picked when any stored row of
                        // its day differs from it, which a day with several different ranges
                        // always meets. The else below pairs with this if, whose body is the whole
                        // foreach, and clears the flag when no row is picked.
                        if (availabilityGroupList != null && availabilityGroupList.Count() > 0)
                        foreach (string day in availabilityGroupList.Select(x => x.DOW).Distinct().ToList())
                        {
                            List<EmployeeAvailabilityModel> availabilityGroupCheck = availabilityGroup.Where(k => k.DOW == day).ToList();
                            // The stored rows were sorted day by day with a stable OrderBy, so
                            // within a day they keep their stored order. Index i on each side is
                            // then compared as the same range.
                            List<EmployeeAvailabilityModel> originalDayRows = theEntireListInOrder.Where(l => l.DOW == day).ToList();
                            if (availabilityGroupCheck != null && availabilityGroupCheck.Count > 0 && originalDayRows != null && originalDayRows.Count > 0)
                            {
                                // Different counts mean a range was added, merged or deleted.
                                // Equal counts are compared pair by pair, and the first difference
                                // sets the flag. A day that matches throughout leaves the flag as
                                // it was.
                                if (availabilityGroupCheck.Count == originalDayRows.Count)
                                {
                                    for (int i = 0; i < availabilityGroupCheck.Count; i++)
                                    {
                                        // Track Changes
                                        EmployeeAvailabilityModel changedModel = availabilityGroupCheck[i];
                                        EmployeeAvailabilityModel originalModel = originalDayRows[i];
                                        if (changedModel.Available != originalModel.Available || changedModel.StartTime != originalModel.StartTime || changedModel.EndTime != originalModel.EndTime)
                                        {
                                            isTimeChanged = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    isTimeChanged = true;
                                }
                            }
                        }
                        else
                            isTimeChanged = false;
                    }
                }
            }

        }

        /// <summary>
        /// Same flow as BtnPrevious_Clicked, but steps forward and wraps from the last employee to
        /// the first: with five names, index 4 goes to 0.
        /// </summary>
        private void BtnNext_Clicked(object sender, EventArgs e)
        {
            CheckChanges();
            if (isTimeChanged == true)
            {
                CustomDisplayAlert noSave = new CustomDisplayAlert(this, "Save Changes?", "Changes have been made. Do you want to save the changes?", "No", async () =>
                {
                    isTimeChanged = false;
                    if (currentIndex < pickerEmployee.Items.Count - 1)
                        currentIndex = currentIndex + 1;
                    else
                        currentIndex = 0;
                    SetEmployee();
                }, "Yes", async () =>
                {
                    if (await SaveChanges() == true)
                    {
                        if (currentIndex < pickerEmployee.Items.Count - 1)
                            currentIndex = currentIndex + 1;
                        else
                            currentIndex = 0;
                        SetEmployee();
                    }
                });
                noSave.Show();
                return;
            }
            else
            {
                if (currentIndex < pickerEmployee.Items.Count - 1)
                    currentIndex = currentIndex + 1;
                else
                    currentIndex = 0;
                SetEmployee();
            }
        }

        /// <summary>
        /// Shows the employee at currentIndex, and does nothing for an index of -1. Rows are looked
        /// up by full name. An employee with no stored row gets seven placeholders carrying the
        /// EmployeeID from the employee list.
        /// </summary>
        private void SetEmployee()
        {
            if (currentIndex >= 0 && currentIndex <= pickerEmployee.Items.Count - 1)
            {
                pickerEmployee.SelectedItem = pickerEmployee.Items[currentIndex];
                btnEmployee.Text = pickerEmployee.SelectedItem.ToString();
                // If the name is found among the stored rows, the EmployeeID comes from the first
                // stored row. If not, it comes from listEmployee at the same index, which works
                // because the picker's items are built from listEmployee in the same order.
                var listEmployeeAvailabilityByID = listEmployeeAvailability.Where(i => i.FullName == pickerEmployee.SelectedItem.ToString()).ToList();
                if (listEmployeeAvailabilityByID != null && listEmployeeAvailabilityByID.Count() > 0)
                    UpdateAvailabilityGroup(listEmployeeAvailability, listEmployeeAvailabilityByID[0].EmployeeID, listEmployeeAvailabilityByID[0].FullName, true);
                else
                    UpdateAvailabilityGroup(listEmployeeAvailability, listEmployee[currentIndex].EmployeeID, pickerEmployee.SelectedItem.ToString(), true);
            }
        }

        #endregion

        #region Reject & Approve

        /// <summary>
        /// Opens a fresh rejection popup and wires its own Reject and Cancel buttons to the
        /// handlers below, which reach it through popupReason.
        /// </summary>
        async void BtnReject_Clicked(object sender, EventArgs e)
        {
            popupReason = new PopupDenyAvailabilityPage();
            popupReason.btnReject.Clicked += BtnRejectOK_Clicked;
            popupReason.btnCancel.Clicked += BtnRejectCancel_Clicked;
            if (!navPopup.PopupStack.Contains(popupReason))
            {
                await navPopup.PushAsync(popupReason, true);
            }
        }

        private async void BtnRejectCancel_Clicked(object sender, EventArgs e)
        {
            await navPopup.RemovePageAsync(popupReason, true);
        }

        private async void BtnRejectOK_Clicked(object sender, EventArgs e)
        {
            // The marker text that manager saves send as their comment is blanked rather than sent
            // as a rejection reason.
            if (popupReason.editorReason.Text == "~Manager made this change~")
            {
                popupReason.editorReason.Text = "";
            }

            // Approved false together with the reason makes the request a rejection. Both IsOK and
            // Result must be true before the popup and then the page close; otherwise both stay
            // open.
            managerModel.ManagerComment = popupReason.editorReason.Text;
            managerModel.Approved = false;
            ServiceResult<bool> result = await ServiceController.ManageEmployeeAvailability<bool>(this, managerModel);
            if (result.IsOK && result.Result)
            {
                await navPopup.RemovePageAsync(popupReason, true);
                await this.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends the request back with Approved true and leaves the
        /// page when the service reports success. No does nothing, and a failed call leaves the
        /// page open.
        /// </summary>
        private void BtnApprove_Clicked(object sender, EventArgs e)
        {
            CustomDisplayAlert confirm = new CustomDisplayAlert(this, "Confirm", "Are you sure you want to approve this employee's availability?", "No", async () =>
              {
                  return;
              }, "Yes", async () =>
              {
                  managerModel.Approved = true;
                  ServiceResult<bool> result = await ServiceController.ManageEmployeeAvailability<bool>(this, managerModel);
                  if (result.IsOK == true && result.Result == true)
                  {
                      await this.Navigation.PopAsync();
                  }
              });
            confirm.Show();
        }

        #endregion

        #region btnSave & btnCancel

        /// <summary>
        /// Saves only when CheckChanges finds a difference; otherwise it tells the user there is
        /// nothing to save. The button is disabled while the request runs, so a second tap cannot
        /// send it again. It is enabled again whatever the outcome.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            CheckChanges();
            if (isTimeChanged == true)
            {
                btnSave.IsEnabled = false;
                #region Fill EmployeeAvailabilityManagerModel
                int employeeID = 0;
                string firstName = "";
                string lastName = "";
                // The employee is looked up by the name on btnEmployee, first among the stored
                // rows and then in the employee list. If neither matches, the ID stays 0 and both
                // names stay empty.
                var getByEmployeeName = listEmployeeAvailability.Where(i => i.FullName == btnEmployee.Text);
                if (getByEmployeeName.Count() > 0)
                {
                    employeeID = getByEmployeeName.First().EmployeeID;
                    firstName = getByEmployeeName.First().FirstName;
                    lastName = getByEmployeeName.First().LastName;
                }
                else
                {
                    var checkEmployee = listEmployee.FirstOrDefault(i => i.EmployeeFullName == btnEmployee.Text);
                    if (checkEmployee != null)
                    {
                        employeeID = checkEmployee.EmployeeID;
                        firstName = checkEmployee.FirstName;
                        lastName = checkEmployee.LastName;
                    }
                }

                // Manager edits are sent as an already approved change that carries the marker
                // comment and every row currently on screen.
                EmployeeAvailabilityManagerModel employeeAvailabilityManagerModel = new EmployeeAvailabilityManagerModel()
                {
                    Approved = true,
                    ManagerComment = "~Manager made this change~",
                    AvailabilityListModel = availabilityGroup.ToList(),
                    EmployeeName = string.Format("{0} {1}", firstName, lastName),
                };

                // Rows displayed as All Day are rewritten to 04:00 to 03:59, a span that wraps
                // past midnight and ends one minute before it starts. ToList copies only
                // references, so these are the same objects as in availabilityGroup, and the rows
                // on screen change too.
                var showAllDay = employeeAvailabilityManagerModel.AvailabilityListModel.Where(i => i.DisplayTime == "All Day").ToList();
                if (showAllDay != null && showAllDay.Count > 0)
                {
                    foreach (var myItem in showAllDay)
                    {
                        myItem.StartTime = new TimeSpan(4, 0, 0);

                        myItem.EndTime = new TimeSpan(3, 59, 0); // 03:59
                    }
                }
                #endregion Fill EmployeeAvailabilityManagerModel

                ServiceResult<bool> result = await ServiceController.ManageEmployeeAvailability<bool>(this, employeeAvailabilityManagerModel);

                if (result.IsOK == true && result.Result == true)
                {                                        
                    isTimeChanged = false;
                    // Success
                    CustomDisplayAlert success = new CustomDisplayAlert(this, "Success", "The employee availability has been updated successfully.", "OK", async () =>
                    {
                        // After the user dismisses the success alert, stored availability is
                        // reloaded and the saved employee is shown again by ID and name.
                        await getEmployeeAvailability(employeeID, string.Format("{0} {1}", firstName, lastName));
                    }, "", null);
                    success.Show();
                }
                btnSave.IsEnabled = true;
            }
            else
            {
                CustomDisplayAlert noChange = new CustomDisplayAlert(this, "Notice", "There are no changes to save.", "OK", null, "", null);
                noChange.Show();
            }
        }

        /// <summary>
        /// Save path used by the prompts. It builds the same request as BtnSave_Clicked, without
        /// its change check, button lock or alerts, and returns true only when the service reports
        /// success. On success it reloads stored availability for the page's own employee. Callers
        /// that switch employees then overwrite that view.
        /// </summary>
        async Task<Boolean> SaveChanges()
        {
            string firstName = "";
            string lastName = "";
            var getByEmployeeName = listEmployeeAvailability.Where(i => i.FullName == btnEmployee.Text);
            if (getByEmployeeName.Count() > 0)
            {
                firstName = getByEmployeeName.First().FirstName;
                lastName = getByEmployeeName.First().LastName;
            }
            else
            {
                var checkEmployee = listEmployee.FirstOrDefault(i => i.EmployeeFullName == btnEmployee.Text);
                if (checkEmployee != null)
                {
                    firstName = checkEmployee.FirstName;
                    lastName = checkEmployee.LastName;
                }
            }

            EmployeeAvailabilityManagerModel employeeAvailabilityManagerModel = new EmployeeAvailabilityManagerModel()
            {
                Approved = true,
                ManagerComment = "~Manager made this change~",
                AvailabilityListModel = availabilityGroup.ToList(),
                EmployeeName = string.Format("{0} {1}", firstName, lastName),
            };

            var showAllDay = employeeAvailabilityManagerModel.AvailabilityListModel.Where(i => i.DisplayTime == "All Day").ToList();
            if (showAllDay != null && showAllDay.Count > 0)
            {
                foreach (var item in showAllDay)
                {
                    item.StartTime = new TimeSpan(4, 0, 0);

                    item.EndTime = new TimeSpan(3, 59, 0); // 03:59
                }
            }

            ServiceResult<bool> result = await ServiceController.ManageEmployeeAvailability<bool>(this, employeeAvailabilityManagerModel);

            if (result.IsOK == true && result.Result == true)
            {
                isTimeChanged = false;
                await getEmployeeAvailability();
                return true;
            }
            return false;
        }

        #endregion

        #region Time Picker Events

        /// <summary>
        /// Subscribes the capture-before and compare-after handlers to the start and end pickers.
        /// Delegates stack, so each subscription needs a matching removal in RemoveTimePickerEvent
        /// before the handler stops running.
        /// </summary>
        void AssignTimePickerEvent()
        {
            tpMonStartHr.PropertyChanging += TpStartHr_PropertyChanging;
            tpTueStartHr.PropertyChanging += TpStartHr_PropertyChanging;
            tpWedStartHr.PropertyChanging += TpStartHr_PropertyChanging;
            tpThuStartHr.PropertyChanging += TpStartHr_PropertyChanging;
            tpFriStartHr.PropertyChanging += TpStartHr_PropertyChanging;
            tpMonStartHr.PropertyChanging += TpStartHr_PropertyChanging;
            tpSatStartHr.PropertyChanging += TpStartHr_PropertyChanging;

            tpMonStartHr.PropertyChanged += TpStartHr_PropertyChanged;
            tpTueStartHr.PropertyChanged += TpStartHr_PropertyChanged;
            tpWedStartHr.PropertyChanged += TpStartHr_PropertyChanged;
            tpThuStartHr.PropertyChanged += TpStartHr_PropertyChanged;
            tpFriStartHr.PropertyChanged += TpStartHr_PropertyChanged;
            tpSatStartHr.PropertyChanged += TpStartHr_PropertyChanged;
            tpSunStartHr.PropertyChanged += TpStartHr_PropertyChanged;

            tpMonEndHr.PropertyChanging += TpEndHr_PropertyChanging;
            tpTueEndHr.PropertyChanging += TpEndHr_PropertyChanging;
            tpWedEndHr.PropertyChanging += TpEndHr_PropertyChanging;
            tpThuEndHr.PropertyChanging += TpEndHr_PropertyChanging;
            tpFriEndHr.PropertyChanging += TpEndHr_PropertyChanging;
            tpMonEndHr.PropertyChanging += TpEndHr_PropertyChanging;
            tpSatEndHr.PropertyChanging += TpEndHr_PropertyChanging;

            tpMonEndHr.PropertyChanged += TpEndHr_PropertyChanged;
            tpTueEndHr.PropertyChanged += TpEndHr_PropertyChanged;
            tpWedEndHr.PropertyChanged += TpEndHr_PropertyChanged;
            tpThuEndHr.PropertyChanged += TpEndHr_PropertyChanged;
            tpFriEndHr.PropertyChanged += TpEndHr_PropertyChanged;
            tpMonEndHr.PropertyChanged += TpEndHr_PropertyChanged;
            tpSatEndHr.PropertyChanged += TpEndHr_PropertyChanged;
        }

        /// <summary>
        /// Undoes AssignTimePickerEvent subscription for subscription; removing a handler that is
        /// not subscribed does nothing.
        /// </summary>
        void RemoveTimePickerEvent()
        {
            tpMonStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
            tpTueStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
            tpWedStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
            tpThuStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
            tpFriStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
            tpMonStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
            tpSatStartHr.PropertyChanging -= TpStartHr_PropertyChanging;

            tpMonStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
            tpTueStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
            tpWedStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
            tpThuStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
            tpFriStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
            tpSatStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
            tpSunStartHr.PropertyChanged -= TpStartHr_PropertyChanged;

            tpMonEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
            tpTueEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
            tpWedEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
            tpThuEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
            tpFriEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
            tpMonEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
            tpSatEndHr.PropertyChanging -= TpEndHr_PropertyChanging;

            tpMonEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
            tpTueEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
            tpWedEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
            tpThuEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
            tpFriEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
            tpMonEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
            tpSatEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
        }

        /// <summary>
        /// PropertyChanging fires before any property of the picker changes, not only Time. For a
        /// Time change, the captured value is therefore the time just before it.
        /// </summary>
        private void TpStartHr_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            tsStartTime = ((TimePicker)sender).Time;
        }
        private void TpEndHr_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            tsEndTime = ((TimePicker)sender).Time;
        }
        /// <summary>
        /// Gaining focus arms timePickerSelected. The next Time change compares the new time with
        /// the one captured just before it and marks the page changed if they differ. It then
        /// disarms the flag and keeps that day's end at or after its start.
        /// </summary>
        private void TpStartHr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TimePicker tp = (TimePicker)sender;

            // If Time Picker got focus, mark it as selected
            if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                if (tp.IsFocused == true)
                {
                    timePickerSelected = true;
                }

            }
            // If there is some changes
            else if (e.PropertyName == TimePicker.TimeProperty.PropertyName && timePickerSelected == true)
            {
                if (tsStartTime != tp.Time)
                {
                    isTimeChanged = true;
                }
                timePickerSelected = false;

                switch (tp.ClassId)
                {
                    case "Monday":
                        CheckStartTime(tpMonStartHr, tpMonEndHr);
                        break;
                    case "Tuesday":
                        CheckStartTime(tpTueStartHr, tpTueEndHr);
                        break;
                    case "Wednesday":
                        CheckStartTime(tpWedStartHr, tpWedEndHr);
                        break;
                    case "Thursday":
                        CheckStartTime(tpThuStartHr, tpThuEndHr);
                        break;
                    case "Friday":
                        CheckStartTime(tpFriStartHr, tpFriEndHr);
                        break;
                    case "Saturday":
                        CheckStartTime(tpSatStartHr, tpSatEndHr);
                        break;
                    case "Sunday":
                        CheckStartTime(tpSunStartHr, tpSunEndHr);
                        break;
                }

            }
        }

        /// <summary>
        /// Same flow as TpStartHr_PropertyChanged but for end pickers, keeping the start at or
        /// before the end.
        /// </summary>
        private void TpEndHr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TimePicker tp = (TimePicker)sender;

            // If Time Picker got focus, mark it as selected
            if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                if (tp.IsFocused == true)
                {
                    timePickerSelected = true;
                }

            }
            // If there is some changes
            else if (e.PropertyName == TimePicker.TimeProperty.PropertyName && timePickerSelected == true)
            {
                if (tsEndTime != tp.Time)
                {
                    isTimeChanged = true;
                }
                timePickerSelected = false;

                switch (tp.ClassId)
                {
                    case "Monday":
                        CheckEndTime(tpMonStartHr, tpMonEndHr);
                        break;
                    case "Tuesday":
                        CheckEndTime(tpTueStartHr, tpTueEndHr);
                        break;
                    case "Wednesday":
                        CheckEndTime(tpWedStartHr, tpWedEndHr);
                        break;
                    case "Thursday":
                        CheckEndTime(tpThuStartHr, tpThuEndHr);
                        break;
                    case "Friday":
                        CheckEndTime(tpFriStartHr, tpFriEndHr);
                        break;
                    case "Saturday":
                        CheckEndTime(tpSatStartHr, tpSatEndHr);
                        break;
                    case "Sunday":
                        CheckEndTime(tpSunStartHr, tpSunEndHr);
                        break;
                }
            }
        }

        /// <summary>
        /// Pulls the end up to the start when a new start passes it. Example: the end is 09:00 and
        /// the start is set to 10:00, so the end becomes 10:00.
        /// </summary>
        private void CheckStartTime(TimePicker tpStartHr, TimePicker tpEndHr)
        {
            if (tpEndHr.Time < tpStartHr.Time)
            {
                tpEndHr.Time = tpStartHr.Time;
            }
        }
        /// <summary>
        /// Pulls the start down to the end when a new end falls before it. Example: the start is
        /// 09:00 and the end is set to 08:00, so the start becomes 08:00.
        /// </summary>
        private void CheckEndTime(TimePicker tpStartHr, TimePicker tpEndHr)
        {
            if (tpEndHr.Time < tpStartHr.Time)
            {
                tpStartHr.Time = tpEndHr.Time;
            }
        }

        #endregion

        /// <summary>
        /// Maps the picker's selected item text to the row's flag: exactly Unavailable gives N, and
        /// anything else gives Y. It needs a selection, since an index of -1 cannot index Items.
        /// </summary>
        private void SetAvailableValue(CustomPicker picker, EmployeeAvailabilityModel selectedDay)
        {
            if (picker.Items[picker.SelectedIndex] == "Unavailable")
            {
                selectedDay.Available = "N";
            }
            else
            {
                selectedDay.Available = "Y";
            }
        }

        /// <summary>
        /// Highlights in lime the grid controls of each day where the request differs from the
        /// stored availability. Rows are paired by position, so the current list needs at least as
        /// many entries as the request list. When there are no stored rows, seven defaults stand
        /// in: available from 00:00 to 23:59 and keyed by full day names.
        /// </summary>
        private void SetBackGroundColor()
        {
            List<EmployeeAvailabilityModel> listCurrent = listEmployeeCurrentAvailability.FindAll(i => i.FullName == model.EmployeeFullName);
            if (listCurrent != null && listCurrent.Count == 0)
            {
                foreach (var day in listWeekDays)
                {
                    EmployeeAvailabilityModel current = new EmployeeAvailabilityModel()
                    {
                        DOW = day,
                        Available = "Y",
                        StartHour = 0,
                        StartMinute = 0,
                        EndHour = 23,
                        EndMinute = 59
                    };
                    listCurrent.Add(current);
                }
            }
            var listChanged = managerModel.AvailabilityListModel;
            List<EmployeeAvailabilityModel> listIsChanged = new List<EmployeeAvailabilityModel>();
            for (int i = 0; i < listChanged.ToList().Count; i++)
            {
                EmployeeAvailabilityModel current = listCurrent[i];
                EmployeeAvailabilityModel changed = listChanged[i];
                // A row counts as changed when its availability or any hour or minute differs from
                // the current row at the same position.
                if (changed.Available != current.Available ||
                    changed.StartHour != current.StartHour ||
                    changed.StartMinute != current.StartMinute ||
                    changed.EndHour != current.EndHour ||
                    changed.EndMinute != current.EndMinute)
                {
                    listIsChanged.Add(changed);
                }
            }
            if (listIsChanged != null)
            {
                foreach (EmployeeAvailabilityModel item in listIsChanged)
                {
                    // For each changed row, the current row is found by the first three letters of
                    // the day, ignoring case, so a full name like Monday matches a code like MON.
                    // Only the availability, hour and minute names are kept.
                    List<string> changedProperties = Utility.GetChangedProperties<EmployeeAvailabilityModel>(listCurrent.FirstOrDefault(i => i.DOW.Substring(0, 3).ToLower() == item.DOW.Substring(0, 3).ToLower()), item)
                        .FindAll(i => i == "Available" || i == "StartHour" || i == "StartMinute" || i == "EndHour" || i == "EndMinute");
                    // Hour and minute on one side collapse into the hour name, so each time picker
                    // appears once. Example: StartHour and StartMinute both change, giving
                    // StartHour twice. Distinct reduces that to one entry, which maps to the start
                    // picker's type name and turns that day's start picker lime.
                    if (changedProperties.Contains("StartHour") && changedProperties.Contains("StartMinute"))
                    {
                        changedProperties[changedProperties.FindIndex(ind => ind.Equals("StartMinute"))] = "StartHour";
                    }
                    if (changedProperties.Contains("EndHour") && changedProperties.Contains("EndMinute"))
                    {
                        changedProperties[changedProperties.FindIndex(ind => ind.Equals("EndMinute"))] = "EndHour";
                    }
                    var changedControlTypes = changedProperties.Distinct().ToList();
                    if (changedControlTypes.Contains("Available"))
                    {
                        changedControlTypes[changedControlTypes.FindIndex(ind => ind.Equals("Available"))] = "DalviTec.Controls.CustomLabel";
                    }
                    if (changedControlTypes.Contains("StartHour"))
                    {
                        changedControlTypes[changedControlTypes.FindIndex(ind => ind.Equals("StartHour"))] = "DalviTec.Controls.CustomTimePicker";
                    }
                    if (changedControlTypes.Contains("EndHour"))
                    {
                        changedControlTypes[changedControlTypes.FindIndex(ind => ind.Equals("EndHour"))] = "DalviTec.Controls.CustomEndTimePicker";
                    }

                    for (int ii = 0; ii < gridAvailable.Children.Count; ii++)
                    {
                        View view = gridAvailable.Children[ii];
                        // A control belongs to the day when the first three letters of its
                        // ClassId, lower-cased, equal the row's DOW lower-cased. Controls without
                        // a ClassId are skipped.
                        if (!String.IsNullOrEmpty(view.ClassId) && view.ClassId.Substring(0, 3).ToLower() == item.DOW.ToLower())
                        {
                            string viewType = view.GetType().ToString();
                            if (changedControlTypes.Contains(viewType))
                            {
                                switch (viewType)
                                {
                                    case "DalviTec.Controls.CustomLabel":
                                        ((CustomLabel)gridAvailable.Children.ElementAt(ii)).BackgroundColor = CustomColor.lime_300.ToFormsColor();
                                        break;
                                    case "DalviTec.Controls.CustomTimePicker":
                                        if (changedProperties.Contains("StartHour"))
                                            gridAvailable.Children.ElementAt(ii).BackgroundColor = CustomColor.lime_300.ToFormsColor();
                                        break;
                                    case "DalviTec.Controls.CustomEndTimePicker":
                                        if (changedProperties.Contains("EndHour"))
                                            gridAvailable.Children.ElementAt(ii).BackgroundColor = CustomColor.lime_300.ToFormsColor();
                                        break;
                                }

                            }

                        }
                    }
                }
            }

        }

        #region OnAppering
        /// <summary>
        /// Runs on every appearance. The employee list loads first because currentIndex and
        /// SetEmployee depend on the picker's items, and the first business hour loads next because
        /// placeholders use it. Review mode shows the request rows read-only and then fetches
        /// stored availability for the Current button. Edit mode loads stored availability for the
        /// page's employee. Finally, currentIndex is the page employee's position among the names,
        /// or -1 when it is absent.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await getEmployeeList();
            await getFirstHourOfDay();

            if (managerModel != null)
            {
                listEmployeeAvailability = managerModel.AvailabilityListModel;
                UpdateAvailabilityGroup(listEmployeeAvailability, managerModel.AvailabilityListModel[0].EmployeeID, managerModel.AvailabilityListModel[0].FullName, false);

                var scAllAvailabilities = await ServiceController.GetEmployeeAvailability<List<EmployeeAvailabilityModel>>(this, App.CurrentUnit.MemberID);
                if (scAllAvailabilities.IsOK)
                {
                    listEmployeeCurrentAvailability = scAllAvailabilities.Result;
                }
            }
            else
            {
                await getEmployeeAvailability();
            }
            currentIndex = pickerEmployee.Items.IndexOf(model.EmployeeFullName);
        }

        /// <summary>
        /// Replaces the default of 4 only when the call succeeds.
        /// </summary>
        private async Task getFirstHourOfDay()
        {
            ServiceResult<Int16> firstHourOfDay = await ServiceController.GetFirstHourOfBusinessDay<Int16>(this);
            if (firstHourOfDay.IsOK)
            {
                firstHourOfBusinessDay = firstHourOfDay.Result;
            }
        }

        /// <summary>
        /// Reloads the unit's stored availability and rebuilds the list for one employee; -1 and an
        /// empty name default to the page's employee. Without a current unit it does nothing. On
        /// failure the rows on screen stay as they were.
        /// </summary>
        private async Task getEmployeeAvailability(int employeeID = -1, string employeeFullName = "")
        {
            if (App.CurrentUnit != null)
            {
                ServiceResult<List<EmployeeAvailabilityModel>> result = await ServiceController.GetEmployeeAvailability<List<EmployeeAvailabilityModel>>(this, App.CurrentUnit.MemberID);
                if (result.IsOK)
                {
                    listEmployeeAvailability = result.Result;
                    if (employeeID == -1)
                    {
                        employeeID = this.model.EmployeeID;
                    }
                    if (string.IsNullOrEmpty(employeeFullName))
                    {
                        employeeFullName = this.model.EmployeeFullName;
                    }

                    UpdateAvailabilityGroup(listEmployeeAvailability, employeeID, employeeFullName, true);
                }
                else
                {
                    IsBusy = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Fills the weekday grid controls for one employee from listEmployeeAvailability. The day
        /// pickers' change handler is detached while values are set in code, so loading does not
        /// mark the page changed. The handler is attached once again at the end.
        /// </summary>
        private void SetDisplayValues(string employeeName)
        {
            pickerMon.SelectedIndexChanged -= Picker_SelectedIndexChanged;
            pickerTue.SelectedIndexChanged -= Picker_SelectedIndexChanged;
            pickerWed.SelectedIndexChanged -= Picker_SelectedIndexChanged;
            pickerThu.SelectedIndexChanged -= Picker_SelectedIndexChanged;
            pickerFri.SelectedIndexChanged -= Picker_SelectedIndexChanged;
            pickerSat.SelectedIndexChanged -= Picker_SelectedIndexChanged;
            pickerSun.SelectedIndexChanged -= Picker_SelectedIndexChanged;

            var availabilityByID = listEmployeeAvailability.Where(i => i.FullName == employeeName);
            if (availabilityByID.Count() > 0)
            {
                foreach (var day in listWeekDays)
                {
                    // A stored row matches a day when the lower-cased full name contains its DOW,
                    // so MON matches monday. A day with no row shows Available from 00:00 to
                    // 23:59.
                    var selectedDay = availabilityByID.FirstOrDefault(e => day.ToLower().Contains(e.DOW.ToLower()));
                    Label currentLbl = null;
                    CustomPicker currentPicker = null;
                    TimePicker currentStartTP = null;
                    TimePicker currentEndTP = null;
                    switch (day)
                    {
                        case "Monday":
                            currentLbl = lblMon;
                            currentPicker = pickerMon;
                            currentStartTP = tpMonStartHr;
                            currentEndTP = tpMonEndHr;
                            break;
                        case "Tuesday":
                            currentLbl = lblTue;
                            currentPicker = pickerTue;
                            currentStartTP = tpTueStartHr;
                            currentEndTP = tpTueEndHr;
                            break;
                        case "Wednesday":
                            currentLbl = lblWed;
                            currentPicker = pickerWed;
                            currentStartTP = tpWedStartHr;
                            currentEndTP = tpWedEndHr;
                            break;
                        case "Thursday":
                            currentLbl = lblThu;
                            currentPicker = pickerThu;
                            currentStartTP = tpThuStartHr;
                            currentEndTP = tpThuEndHr;
                            break;
                        case "Friday":
                            currentLbl = lblFri;
                            currentPicker = pickerFri;
                            currentStartTP = tpFriStartHr;
                            currentEndTP = tpFriEndHr;
                            break;
                        case "Saturday":
                            currentLbl = lblSat;
                            currentPicker = pickerSat;
                            currentStartTP = tpSatStartHr;
                            currentEndTP = tpSatEndHr;
                            break;
                        case "Sunday":
                            currentLbl = lblSun;
                            currentPicker = pickerSun;
                            currentStartTP = tpSunStartHr;
                            currentEndTP = tpSunEndHr;
                            break;
                    }

                    if (selectedDay != null)
                    {

                        TimeSpan startTime = new TimeSpan(selectedDay.StartHour, selectedDay.StartMinute, 0);
                        TimeSpan endTime = new TimeSpan(selectedDay.EndHour, selectedDay.EndMinute, 0);
                        // Availability other than N or Y leaves that day's controls as they were.
                        if (selectedDay.Available == "N")
                        {
                            SetNotAvailableTime(currentLbl, currentPicker, currentStartTP, currentEndTP, startTime, endTime);
                        }
                        else if (selectedDay.Available == "Y")
                        {
                            SetAvailableTime(currentLbl, currentPicker, currentStartTP, currentEndTP, startTime, endTime);
                        }
                    }
                    else
                    {
                        currentPicker.SelectedItem = "Available";
                        currentPicker.SelectedIndex = currentPicker.Items.IndexOf("Available");
                        currentLbl.Text = "Available";
                        currentStartTP.Time = new TimeSpan(0, 0, 0);
                        currentEndTP.Time = new TimeSpan(23, 59, 0);
                    }
                }
            }
            else
            {
                // When the employee has no rows, every day shows Available from 00:00 to 23:59.
                // IndexOf yields -1 if a picker has no such item.
                pickerMon.SelectedIndex = pickerMon.Items.IndexOf("Available");
                pickerTue.SelectedIndex = pickerTue.Items.IndexOf("Available");
                pickerWed.SelectedIndex = pickerWed.Items.IndexOf("Available");
                pickerThu.SelectedIndex = pickerThu.Items.IndexOf("Available");
                pickerFri.SelectedIndex = pickerFri.Items.IndexOf("Available");
                pickerSat.SelectedIndex = pickerSat.Items.IndexOf("Available");
                pickerSun.SelectedIndex = pickerSun.Items.IndexOf("Available");
                lblMon.Text = lblTue.Text = lblWed.Text = lblThu.Text = lblFri.Text = lblSat.Text = lblSun.Text = "Available";

                tpMonStartHr.Time = tpTueStartHr.Time = tpWedStartHr.Time = tpThuStartHr.Time = tpFriStartHr.Time = tpSatStartHr.Time = tpSunStartHr.Time = new TimeSpan(0, 0, 0);
                tpMonEndHr.Time = tpTueEndHr.Time = tpWedEndHr.Time = tpThuEndHr.Time = tpFriEndHr.Time = tpSatEndHr.Time = tpSunEndHr.Time = new TimeSpan(23, 59, 0);
            }

            pickerMon.SelectedIndexChanged += Picker_SelectedIndexChanged;
            pickerTue.SelectedIndexChanged += Picker_SelectedIndexChanged;
            pickerWed.SelectedIndexChanged += Picker_SelectedIndexChanged;
            pickerThu.SelectedIndexChanged += Picker_SelectedIndexChanged;
            pickerFri.SelectedIndexChanged += Picker_SelectedIndexChanged;
            pickerSat.SelectedIndexChanged += Picker_SelectedIndexChanged;
            pickerSun.SelectedIndexChanged += Picker_SelectedIndexChanged;
        }

        /// <summary>
        /// Puts the stored times on the pickers and selects the Unavailable preset; IndexOf gives
        /// -1 if the picker has no such item.
        /// </summary>
        private void SetNotAvailableTime(Label lbl, CustomPicker picker, TimePicker tpStartHr, TimePicker tpEndHr, TimeSpan startTime, TimeSpan endTime)
        {

            tpStartHr.Time = startTime;
            tpEndHr.Time = endTime;

            picker.SelectedItem = "Unavailable";
            picker.SelectedIndex = picker.Items.IndexOf("Unavailable");
            lbl.Text = "Unavailable";
        }
        /// <summary>
        /// A day that starts at midnight and ends at 23:59 or at midnight is shown as plain
        /// Available. Otherwise the first preset whose Description and hh:mm:ss times match is
        /// selected, or plain Available if none match. The stored times are put on the pickers in
        /// every case.
        /// </summary>
        private void SetAvailableTime(Label lbl, Picker picker, TimePicker tpStart, TimePicker tpEnd, TimeSpan startTime, TimeSpan endTime)
        {
            if (startTime.ToString(@"hh\:mm\:ss") == "00:00:00" && (endTime.ToString(@"hh\:mm\:ss") == "23:59:00" || endTime.ToString(@"hh\:mm\:ss") == "00:00:00"))
            {
                picker.SelectedItem = "Available";
                picker.SelectedIndex = picker.Items.IndexOf("Available");
                lbl.Text = "Available";
            }
            else
            {
                int availableIndex = -1;

                for (int i = 0; i < picker.Items.Count; i++)
                {
                    if (picker.Items[i] != "Unavailable")
                    {
                        var fill = listAvailabilityFill.FirstOrDefault(k => k.Description == picker.Items[i]);
                        // Example: 09:00 to 17:00 is compared as 09:00:00 and 17:00:00 against
                        // each preset's StartTime and EndTime strings.
                        if (fill != null && startTime.ToString(@"hh\:mm\:ss") == fill.StartTime && endTime.ToString(@"hh\:mm\:ss") == fill.EndTime)
                        {
                            availableIndex = i;
                        }
                    }
                    if (availableIndex > -1)
                        break;
                }

                if (availableIndex > -1)
                {
                    picker.SelectedIndex = availableIndex;
                    lbl.Text = "Available";
                }
                else
                {
                    picker.SelectedItem = "Available";
                    picker.SelectedIndex = picker.Items.IndexOf("Available");
                    lbl.Text = "Available";
                }
            }

            tpStart.Time = startTime;
            tpEnd.Time = endTime;


        }

        /// <summary>
        /// Loads the presets, gives one shared list to all seven day pickers as items, then binds
        /// each day's time pickers. On failure the pickers keep their items and IsBusy is cleared.
        /// </summary>
        private async Task getAvailabilityFillList()
        {
            ServiceResult<List<AvailabilityFillModel>> result = await ServiceController.GetAvailabilityFillList<List<AvailabilityFillModel>>(this, App.CurrentUnit.MemberID);

            if (result.IsOK)
            {
                listAvailabilityFill = result.Result;
                pickerMon.ItemsSource = pickerTue.ItemsSource = pickerWed.ItemsSource = pickerThu.ItemsSource = pickerFri.ItemsSource = pickerSat.ItemsSource = pickerSun.ItemsSource = listAvailabilityFill;
                SetTime(pickerMon, tpMonStartHr, tpMonEndHr);
                SetTime(pickerTue, tpTueStartHr, tpTueEndHr);
                SetTime(pickerWed, tpWedStartHr, tpWedEndHr);
                SetTime(pickerThu, tpThuStartHr, tpThuEndHr);
                SetTime(pickerFri, tpFriStartHr, tpFriEndHr);
                SetTime(pickerSat, tpSatStartHr, tpSatEndHr);
                SetTime(pickerSun, tpSunStartHr, tpSunEndHr);
            }
            else
                IsBusy = false;
        }

        /// <summary>
        /// The picker shows each preset's Description. The time pickers get the preset list as
        /// their BindingContext, with bindings to StartTime and EndTime.
        /// </summary>
        private void SetTime(Picker picker, TimePicker tpStart, TimePicker tpEnd)
        {
            picker.ItemDisplayBinding = new Binding("Description");
            tpStart.BindingContext = picker.ItemsSource;

            tpStart.SetBinding(TimePicker.TimeProperty, "StartTime");
            tpEnd.BindingContext = picker.ItemsSource;
            tpEnd.SetBinding(TimePicker.TimeProperty, "EndTime");
        }

        /// <summary>
        /// Choosing a preset on a day picker updates that day's label and times and marks the page
        /// changed; the picker's Title gives the day. A description containing Unavailable makes
        /// the label read Unavailable on red; any other makes it read Available on light green.
        /// Times are parsed from the preset strings, so 09:30:00 becomes 9 hours 30 minutes, and
        /// text that does not parse throws.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            // A SelectedIndex of -1, as when the selection is cleared, is ignored.
            if (picker.SelectedIndex > -1)
            {

                var selectedDay = picker.ItemsSource[picker.SelectedIndex] as AvailabilityFillModel;
                if (selectedDay != null)
                {
                    switch (picker.Title)
                    {
                        case "Monday":
                            if (selectedDay.Description.Contains("Unavailable"))
                            {
                                lblMon.Text = "Unavailable";
                                lblMon.BackgroundColor = CustomColor.red_300.ToFormsColor();
                            }
                            else
                            {
                                lblMon.Text = "Available";
                                lblMon.BackgroundColor = Color.LightGreen;
                            }

                            tpMonStartHr.Time = TimeSpan.Parse(selectedDay.StartTime);
                            tpMonEndHr.Time = TimeSpan.Parse(selectedDay.EndTime);
                            break;
                        case "Tuesday":
                            if (selectedDay.Description.Contains("Unavailable"))
                            {
                                lblTue.Text = "Unavailable";
                                lblTue.BackgroundColor = CustomColor.red_300.ToFormsColor();
                            }
                            else
                            {
                                lblTue.Text = "Available";
                                lblTue.BackgroundColor = Color.LightGreen;
                            }

                            tpTueStartHr.Time = TimeSpan.Parse(selectedDay.StartTime);
                            tpTueEndHr.Time = TimeSpan.Parse(selectedDay.EndTime);
                            break;
                        case "Wednesday":
                            if (selectedDay.Description.Contains("Unavailable"))
                            {
                                lblWed.Text = "Unavailable";
                                lblWed.BackgroundColor = CustomColor.red_300.ToFormsColor();
                            }
                            else
                            {
                                lblWed.Text = "Available";
                                lblWed.BackgroundColor = Color.LightGreen;
                            }

                            tpWedStartHr.Time = TimeSpan.Parse(selectedDay.StartTime);
                            tpWedEndHr.Time = TimeSpan.Parse(selectedDay.EndTime);
                            break;
                        case "Thursday":
                            if (selectedDay.Description.Contains("Unavailable"))
                            {
                                lblThu.Text = "Unavailable";
                                lblThu.BackgroundColor = CustomColor.red_300.ToFormsColor();
                            }
                            else
                            {
                                lblThu.Text = "Available";
                                lblThu.BackgroundColor = Color.LightGreen;
                            }

                            tpThuStartHr.Time = TimeSpan.Parse(selectedDay.StartTime);
                            tpThuEndHr.Time = TimeSpan.Parse(selectedDay.EndTime);
                            break;
                        case "Friday":
                            if (selectedDay.Description.Contains("Unavailable"))
                            {
                                lblFri.Text = "Unavailable";
                                lblFri.BackgroundColor = CustomColor.red_300.ToFormsColor();
                            }
                            else
                            {
                                lblFri.Text = "Available";
                                lblFri.BackgroundColor = Color.LightGreen;
                            }

                            tpFriStartHr.Time = TimeSpan.Parse(selectedDay.StartTime);
                            tpFriEndHr.Time = TimeSpan.Parse(selectedDay.EndTime);
                            break;
                        case "Saturday":
                            if (selectedDay.Description.Contains("Unavailable"))
                            {
                                lblSat.Text = "Unavailable";
                                lblSat.BackgroundColor = CustomColor.red_300.ToFormsColor();
                            }
                            else
                            {
                                lblSat.Text = "Available";
                                lblSat.BackgroundColor = Color.LightGreen;
                            }

                            tpSatStartHr.Time = TimeSpan.Parse(selectedDay.StartTime);
                            tpSatEndHr.Time = TimeSpan.Parse(selectedDay.EndTime);
                            break;
                        case "Sunday":
                            if (selectedDay.Description.Contains("Unavailable"))
                            {
                                lblSun.Text = "Unavailable";
                                lblSun.BackgroundColor = CustomColor.red_300.ToFormsColor();
                            }
                            else
                            {
                                lblSun.Text = "Available";
                                lblSun.BackgroundColor = Color.LightGreen;
                            }

                            tpSunStartHr.Time = TimeSpan.Parse(selectedDay.StartTime);
                            tpSunEndHr.Time = TimeSpan.Parse(selectedDay.EndTime);
                            break;
                    }
                    isTimeChanged = true;
                }
            }
        }

        /// <summary>
        /// Builds a row from one day's start and end pickers and appends it to listChanges. DOW is
        /// the upper-cased full day name, such as MONDAY, and the availability comes from that
        /// day's picker through SetAvailableValue.
        /// </summary>
        private void AddChanges(TimePicker tpStartHr, TimePicker tpEndHr, int employeeID, string firstName, string lastName)
        {
            EmployeeAvailabilityModel model = new EmployeeAvailabilityModel
            {
                UnitID = (short)App.CurrentUnit.MemberID,
                EmployeeID = employeeID,
                FirstName = firstName,
                LastName = lastName,
                StartHour = tpStartHr.Time.Hours,
                StartMinute = tpStartHr.Time.Minutes,
                EndHour = tpEndHr.Time.Hours,
                EndMinute = tpEndHr.Time.Minutes,
                DOW = tpStartHr.ClassId.ToUpper(),
                Comments = ""
            };
            switch (tpStartHr.ClassId)
            {
                case "Monday":
                    SetAvailableValue(pickerMon, model);
                    break;
                case "Tuesday":
                    SetAvailableValue(pickerTue, model);
                    break;
                case "Wednesday":
                    SetAvailableValue(pickerWed, model);
                    break;
                case "Thursday":
                    SetAvailableValue(pickerThu, model);
                    break;
                case "Friday":
                    SetAvailableValue(pickerFri, model);
                    break;
                case "Saturday":
                    SetAvailableValue(pickerSat, model);
                    break;
                case "Sunday":
                    SetAvailableValue(pickerSun, model);
                    break;
            }

            listChanges.Add(model);
        }

        #region btnEmployee

        /// <summary>
        /// Clears the search box, which restores the full list through SbEmployee_TextChanged when
        /// the box held text, then checks for unsaved changes. The picked employee is captured
        /// first so both prompt actions use it. SelectEmployee switches back to the availability
        /// list when there are no changes, after No, or after a successful Yes.
        /// </summary>
        void LvEmployee_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            sbEmployee.ClearValue(SearchBar.TextProperty);
            sbEmployee.Unfocus();
            CheckChanges();
            ManagerEmployeeModel currentEmployee = e.SelectedItem as ManagerEmployeeModel;
            if (isTimeChanged == true)
            {
                CustomDisplayAlert noSave = new CustomDisplayAlert(this, "Save Changes?", "Changes have been made. Do you want to save the changes?", "No", async () =>
                {
                    isTimeChanged = false;
                    SelectEmployee(currentEmployee);
                }, "Yes", async () =>
                {
                    if (await SaveChanges() == true)
                        SelectEmployee(currentEmployee);
                });
                noSave.Show();
                return;
            }
            else
            {
                SelectEmployee(currentEmployee);
            }
        }

        /// <summary>
        /// Shows the picked employee: its name goes on the button and its index is set for previous
        /// and next. SetVisible then hides the employee list, and the rows are rebuilt from
        /// listEmployeeAvailability.
        /// </summary>
        private void SelectEmployee(ManagerEmployeeModel currentEmployee)
        {
            btnEmployee.Text = currentEmployee.EmployeeFullName;
            currentIndex = pickerEmployee.Items.IndexOf(currentEmployee.EmployeeFullName);
            SetVisible();
            UpdateAvailabilityGroup(listEmployeeAvailability, currentEmployee.EmployeeID, currentEmployee.EmployeeFullName, true);
        }

        /// <summary>
        /// Each call flips all three views, so a second call restores the first layout, and the
        /// employee list and the availability list are never visible together.
        /// </summary>
        private void SetVisible()
        {
            layoutEmployeeList.IsVisible = !layoutEmployeeList.IsVisible;
            availabilityListView.IsVisible = !availabilityListView.IsVisible;
            layoutSave.IsVisible = !layoutSave.IsVisible;
        }

        /// <summary>
        /// Blank text restores the full list. Otherwise names are matched by substring without
        /// regard to case, so typing AN keeps every name that contains an.
        /// </summary>
        private void SbEmployee_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                lvEmployee.ItemsSource = listEmployee;
            }
            else
            {
                lvEmployee.ItemsSource = listEmployee.Where(x => x.EmployeeFullName.ToLower().Contains(e.NewTextValue.ToLower()));
            }

        }

        /// <summary>
        /// Opens the employee list with the current employee selected and scrolled to the start.
        /// ItemSelected is detached while that selection is set, so preselecting does not run
        /// LvEmployee_ItemSelected, which would prompt and switch back.
        /// </summary>
        private void BtnEmployee_Clicked(object sender, EventArgs e)
        {
            SetVisible();
            lvEmployee.ItemsSource = listEmployee;
            var selectedEmployee = listEmployee.FirstOrDefault(i => i.EmployeeFullName == btnEmployee.Text);
            if (selectedEmployee != null)
            {

                lvEmployee.ItemSelected -= LvEmployee_ItemSelected;
                lvEmployee.SelectedItem = selectedEmployee;
                lvEmployee.ItemSelected += LvEmployee_ItemSelected;
                lvEmployee.ScrollTo(listEmployee[listEmployee.IndexOf(selectedEmployee)], ScrollToPosition.Start, true);

            }
        }

        #region getEmployeeList & SelectEmployee

        /// <summary>
        /// Fetches the unit's employees when App.listEmployee is empty and caches them there,
        /// sorted; when the cache is set, it is reused. The selection is set before ItemSelected is
        /// subscribed, so it does not fire LvEmployee_ItemSelected. Binding the picker to
        /// listEmployee by EmployeeFullName makes its Items the name list that currentIndex
        /// indexes. On failure it returns before any of this, leaving the picker empty.
        /// </summary>
        private async Task getEmployeeList()
        {
            if (App.listEmployee == null)
            {
                ServiceResult<List<ManagerEmployeeModel>> result = await ServiceController.GetEmployeeList<List<ManagerEmployeeModel>>(this, App.CurrentUnit.MemberID);
                if (result.IsOK)
                {
                    listEmployee = result.Result.OrderBy(e => e.EmployeeFullName).ToList();
                    App.listEmployee = listEmployee;
                }
                else
                {
                    IsBusy = false;
                    return;
                }
            }
            else
            {
                listEmployee = App.listEmployee;
            }
            listEmployee = listEmployee.OrderBy(e => e.EmployeeFullName).ToList();

            lvEmployee.SelectedItem = listEmployee.FirstOrDefault(i => i.EmployeeFullName == btnEmployee.Text);
            lvEmployee.ItemSelected += LvEmployee_ItemSelected;

            pickerEmployee.ItemsSource = listEmployee;
            pickerEmployee.ItemDisplayBinding = new Binding("EmployeeFullName");
        }

        #endregion

        #endregion

        /// <summary>
        /// Same save prompt as the Cancel button: No leaves, and Yes leaves after a successful
        /// save. With no changes the page is popped directly.
        /// </summary>
        void BtnBack_Clicked(Object s, EventArgs e)
        {
            CheckChanges();
            if (isTimeChanged)
            {
                CustomDisplayAlert noSave = new CustomDisplayAlert(this, "Save Changes?", "Changes have been made. Do you want to save the changes?", "No", async () =>
                {
                    if (this.Navigation.NavigationStack.Count > 0)
                        await this.Navigation.PopAsync();
                }, "Yes", async () =>
                {
                    if (await SaveChanges() == true && this.Navigation.NavigationStack.Count > 0)
                        await this.Navigation.PopAsync();
                });
                noSave.Show();
            }
            else if (this.Navigation.NavigationStack.Count > 0)
                this.Navigation.PopAsync();
        }


        /// <summary>
        /// With unsaved changes, returning true consumes the back press and the page is popped
        /// only inside the alert handlers. Without, returning false lets the navigation page pop
        /// it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            CheckChanges();
            if (isTimeChanged == true)
            {
                CustomDisplayAlert noSave = new CustomDisplayAlert(this, "Save Changes?", "Changes have been made. Do you want to save the changes?", "No", async () =>
                {
                    if (this.Navigation.NavigationStack.Count > 0)
                        await this.Navigation.PopAsync();
                }, "Yes", async () =>
                {
                    if (await SaveChanges() == true && this.Navigation.NavigationStack.Count > 0)
                        await this.Navigation.PopAsync();
                });
                noSave.Show();
            }

            return isTimeChanged;
        }
    }
}
