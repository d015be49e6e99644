/*
 * Shows a logbook for the current unit as a list grouped by day, newest day first, with a separate
 * paged keyword search over the same entries. loadListLog fetches the seven days before a chosen
 * date. It fills listLog and rebuilds groupLog, which is the list's ItemsSource. Reaching the last
 * item, or pulling to refresh, calls loadMoreLog to add three older or three newer days around
 * what is loaded. Searching swaps ItemsSource to groupedSearchLog, which loadSearchLog and
 * loadMoreSearch fill in pages of 8, and cancelling swaps it back. A popup of date shortcuts and a
 * toolbar toggle for the item template both work by scrolling to or rebuilding groupLog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class LogListPage : ContentPage
    {
        /// <summary>
        /// Cleared when a search page returns fewer items than the page size, which stops
        /// NoteListView_ItemAppearing from asking for further search pages.
        /// </summary>
        bool shouldLoadMoreSearch = true;
        /// <summary>
        /// Page number that the next search request will use. A new search resets it to 1, and each
        /// successful page load adds one.
        /// </summary>
        int CurrentPageNumber = 1;
        /// <summary>
        /// Template name written into each item's Template before grouping. The starting value
        /// matches the starting "switchleft.png" icon of tbiSwitch, which TbiSwitch_Clicked reads
        /// as the toggle state.
        /// </summary>
        string listTemplate = "Expanded View";
        /// <summary>
        /// Last item the user tapped, set in search mode as well. OnAppearing reloads the seven
        /// days ending at its date, and cancelling a search scrolls back to its day.
        /// </summary>
        LogBookModel lastSelectedSearchModel;
        /// <summary>
        /// Receives the first item of the day group that ScrollListNote last scrolled to.
        /// </summary>
        LogBookModel lastScrollingSearchModel;
        LogListView logListView;
        List<string> templates;
        /// <summary>
        /// Flat list of loaded entries behind groupLog. loadListLog replaces it and loadMoreLog
        /// appends to it, and TbiSwitch_Clicked rebuilds groupLog from it.
        /// </summary>
        List<LogBookModel> listLog;
        /// <summary>
        /// Entries of the current search. loadMoreSearch merges each new page with the items
        /// already grouped.
        /// </summary>
        List<LogBookModel> listSearchLog;

        /// <summary>
        /// Day groups keyed by the date text "ddd, MMMM dd, yyyy". ScrollListNote, CheckGroupNote
        /// and loadListLog find a day by building the same text, so the format must match in every
        /// place.
        /// </summary>
        ObservableCollection<Grouping<string, LogBookModel>> groupLog;
        ObservableCollection<Grouping<string, LogBookModel>> groupedSearchLog;

        RelativeLayout layoutRelativeContent;
        StackLayout layoutMain;
        /// <summary>
        /// Popup navigation used to show the jump-to-date popup and to close it after any choice.
        /// </summary>
        Rg.Plugins.Popup.Contracts.IPopupNavigation navDate = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
        CustomActivityIndicator loadingIndicator = new CustomActivityIndicator { IsVisible = false, IsRunning = true, Color = CustomColor.blue_400.ToFormsColor() };
        StackLayout layoutCalendarView = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
        StackLayout layoutListView = new StackLayout { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Content of the jump-to-date popup. The constructor builds it once, and each open wraps
        /// it in a new PopupPage.
        /// </summary>
        StackLayout popupJumpToDate;
        StackLayout layoutSearch;
        /// <summary>
        /// Its Icon string is also the state of the view toggle.
        /// </summary>
        ToolbarItem tbiSwitch = new ToolbarItem { Text = "Switch", Icon = "switchleft.png" };

        /// <summary>
        /// Hint shown when a search is submitted with too little text; focusing the search bar
        /// hides it again.
        /// </summary>
        Label lblInfo = new Label
        {
            Text = "Enter at least 2 characters to search",
            FontAttributes = FontAttributes.Italic,
            TextColor = Color.OrangeRed,
            IsVisible = false
        };
        Label lblSwitch = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
        /// <summary>
        /// Small toast that overlays the list to confirm a view switch. Its HeightRequest of 0
        /// keeps it collapsed, and 40 shows it.
        /// </summary>
        ContentView cvSwitch = new ContentView { BackgroundColor = Color.Gray, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
        /// <summary>
        /// Kept invisible; BtnPickDate_Clicked focuses it to open the platform date dialog, and its
        /// DateSelected event does the loading.
        /// </summary>
        CenteredDatePicker pickerDate = new CenteredDatePicker
        {
            BackgroundColor = Color.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Date = DateTime.Now,
            Format = "MM-dd-yyyy",
            IsVisible = false
        };
        SearchBar searchBar = new SearchBar
        {
            WidthRequest = App.DeviceWidth / 2,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Placeholder = "Search"
        };

        Button btnCancelSearch = new Button { Text = "Cancel", TextColor = Color.White, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, BackgroundColor = CustomColor.blue_400.ToFormsColor() };
        Button btnPickDate = new Button { Text = "Pick a date", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor() };
        Button btnToday = new Button { Text = "Today", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor() };
        Button btnYesterday = new Button { Text = "Yesterday", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor() };
        Button btnLastWeek = new Button { Text = "Last week", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor() };
        Button btnSameWeekdayLastYear = new Button { Text = "Same weekday last year", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor() };
        Button btnSameDateLastYear = new Button { Text = "Same date last year", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor() };
        Button btnCancel = new Button { Text = "Cancel", TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

        /// <summary>
        /// Builds the whole page once: the popup, the search row, the list and the floating toast.
        /// The group collections are created first because the list view is bound to those
        /// instances.
        /// </summary>
        public LogListPage() {
            Title = "LogBook";
            listLog = new List<LogBookModel>();
            listSearchLog = new List<LogBookModel>();
            groupLog = new ObservableCollection<Grouping<string, LogBookModel>>();
            groupedSearchLog = new ObservableCollection<Grouping<string, LogBookModel>>();
            templates = new List<string>
            {
                "Expanded View",
                "Compact View"
            };

            // One auto-sized column and seven auto rows: pick-a-date, five date shortcuts and
            // cancel.
            var g = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            // Today minus seven days is the same weekday as today, so the button reads, for
            // example, "Last Tuesday". The text comes from the English DayOfWeek enum name.
            var lastWeekDay = DateTime.Today.DayOfWeek.ToString();
            btnLastWeek.Text = "Last " + lastWeekDay;
            btnSameWeekdayLastYear.Text = "Same " + lastWeekDay + " last year";

            // Each of these labels shares a grid cell with its button and shows the target date in
            // its lower right corner. InputTransparent passes taps through to the button
            // underneath.
            var lblToday = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Text = DateTime.Today.ToString("ddd, MM/dd/yy"),
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                BackgroundColor = Color.Transparent,
            };

            var lblYesterday = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Text = DateTime.Today.AddDays(-1).ToString("ddd, MM/dd/yy"),
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                BackgroundColor = Color.Transparent,
            };
            var lblLastWeek = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Text = DateTime.Today.AddDays(-7).ToString("ddd, MM/dd/yy"),
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                BackgroundColor = Color.Transparent,
            };

            // 364 days is exactly 52 weeks, so this date falls on today's weekday, unlike
            // AddYears(-1) below.
            var lblLastYear = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Text = DateTime.Today.AddDays(-364).ToString("ddd, MM/dd/yy"),
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                BackgroundColor = Color.Transparent,
            };
            // Same calendar date a year back. DateTime.AddYears turns a February 29 into February
            // 28.
            var lblSameDateLastYear = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Text = DateTime.Today.AddYears(-1).ToString("ddd, MM/dd/yy"),
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                BackgroundColor = Color.Transparent,
            };

            // Rows 1 to 5 each hold a button and its label in the same cell. The cancel button
            // sits alone in the last row.
            g.Children.Add(btnPickDate, 0, 0);
            g.Children.Add(btnToday, 0, 1);
            g.Children.Add(lblToday, 0, 1);
            g.Children.Add(btnYesterday, 0, 2);
            g.Children.Add(lblYesterday, 0, 2);
            g.Children.Add(btnLastWeek, 0, 3);
            g.Children.Add(lblLastWeek, 0, 3);
            g.Children.Add(btnSameWeekdayLastYear, 0, 4);
            g.Children.Add(lblLastYear, 0, 4);
            g.Children.Add(btnSameDateLastYear, 0, 5);
            g.Children.Add(lblSameDateLastYear, 0, 5);
            g.Children.Add(btnCancel, 0, 6);

            // Outer layout gives a half-transparent black backdrop, and the white inner box holds
            // the prompt, the hidden picker and the button grid.
            popupJumpToDate = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Children = {
                    new StackLayout{
                        // Box size is a fraction of the device size: 0.7 width and 0.6 height on
                        // iOS desktop, 0.9 and 0.8 on other iOS idioms, and 0.75 and 0.7
                        // elsewhere. For example, a 400-wide Android screen gives a 300-wide box.
                        WidthRequest = App.DeviceWidth * ((Device.OS == TargetPlatform.iOS) ? (Device.Idiom == TargetIdiom.Desktop ? 0.7 : 0.9) : 0.75),
                        HeightRequest = App.DeviceHeight * ((Device.OS == TargetPlatform.iOS) ? (Device.Idiom == TargetIdiom.Desktop ? 0.6 : 0.8) : 0.7),
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Padding = (Device.OS == TargetPlatform.iOS) ? ((Device.Idiom == TargetIdiom.Desktop) ? 40 : 10) : 20,
                        Spacing = (Device.OS == TargetPlatform.iOS) && (Device.Idiom == TargetIdiom.Desktop) ? 40 : 10,
                        Children =
                        {
                            new Label{ Text = "Please select the date you want to jump to:" },
                            pickerDate,
                            g
                        },
                    }
                }
            };
            // A RelativeLayout lets the switch toast float above layoutMain instead of taking a
            // row in it.
            layoutRelativeContent = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

            };

            layoutMain = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = App.PagePadding,
                Spacing = 5
            };

            ToolbarItem tbiJumpTo = new ToolbarItem { Text = "Jump to date", Icon = "calendar.png" };
            ToolbarItem tbiSearch = new ToolbarItem { Text = "Search", Icon = "search.png" };

            tbiJumpTo.Clicked += BtnJump_Clicked;
            tbiSearch.Clicked += TbiSearch_Clicked;
            tbiSwitch.Clicked += TbiSwitch_Clicked;
            ToolbarItems.Add(tbiJumpTo);
            ToolbarItems.Add(tbiSearch);
            ToolbarItems.Add(tbiSwitch);


            cvSwitch.Content = lblSwitch;
            cvSwitch.HeightRequest = 0;
            // Starts collapsed. The animation drives HeightRequest from the current Height to 0
            // over 1000 ms in 16 ms steps, so the toast stays hidden until a switch sets it.
            cvSwitch.Animate("switch", input => cvSwitch.HeightRequest = input, cvSwitch.Height, 0, 16, 1000, Easing.Linear);

            pickerDate.DateSelected += PickerDate_DateSelected;
            searchBar.CancelButtonColor = Color.Red;
            // A search runs only on the keyboard's search key. Losing focus with blank text closes
            // the search row.
            searchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;
            searchBar.Unfocused += SearchBar_Unfocused;
            btnCancelSearch.Clicked += BtnCancelSearch_Clicked;
            layoutSearch = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children =
                {
                    searchBar,
                    btnCancelSearch
                }
            };

            // Vertical order in layoutMain: search row, hint, then the list.
            layoutMain.Children.Add(layoutSearch);
            layoutMain.Children.Add(lblInfo);

            // LogCollection and ItemsSource are the groupLog instance itself.
            // NoteListView_ItemAppearing tells date mode from search mode by comparing ItemsSource
            // to that reference, so groupLog is cleared and refilled but never replaced.
            logListView = new LogListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                LogCollection = groupLog,
                ItemsSource = groupLog,
                SelectedItem = null,
                HasUnevenRows = true,
                SeparatorVisibility = Device.RuntimePlatform == "iOS" ? SeparatorVisibility.None : SeparatorVisibility.Default
            };

            logListView.ItemTapped += NoteListView_ItemTapped;
            logListView.ItemAppearing += NoteListView_ItemAppearing;
            logListView.IsPullToRefreshEnabled = true;
            logListView.Refreshing += NoteListView_Refreshing;
            // The list's add button passes a day, and a LogPage opens with a new model set to that
            // date. The push is not awaited.
            logListView.BtnAddClicked += date => {
                var model = new LogBookModel() {
                    Date = date
                };
                Navigation.PushAsync(new LogPage(model));
            };
            layoutMain.Children.Add(logListView);

            btnPickDate.Clicked += BtnPickDate_Clicked;
            btnToday.Clicked += BtnToday_Clicked;
            btnYesterday.Clicked += BtnYesterday_Clicked;
            btnLastWeek.Clicked += BtnLastWeek_Clicked;
            btnSameWeekdayLastYear.Clicked += BtnSameWeekdayLastYear_Clicked;
            btnSameDateLastYear.Clicked += BtnSameDateLastYear_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
            layoutRelativeContent.Children.Add(
                layoutMain,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height)
            );

            // The toast is measured against the parent so it can be centred horizontally and at
            // two thirds of the device height. For example, a height of 900 and a toast of 40 give
            // y = 600 - 20 = 580.
            Func<RelativeLayout, double> getCVWidth = parent => cvSwitch.Measure(parent.Width, parent.Height).Request.Width;
            Func<RelativeLayout, double> getCVHeight = parent => cvSwitch.Measure(parent.Width, parent.Height).Request.Height;
            layoutRelativeContent.Children.Add(
                cvSwitch,
                xConstraint: Constraint.RelativeToParent(parent => (App.DeviceWidth / 2) - (getCVWidth(parent) / 2)),
                yConstraint: Constraint.RelativeToParent(parent => ((App.DeviceHeight*2/3)- (getCVHeight(parent) / 2)))
            );

            this.Content = layoutRelativeContent;
        }

        /// <summary>
        /// Flips between the two templates using the icon as the state. It shows the toast at
        /// height 40, and a one-shot timer (the callback returns false) collapses it after a
        /// second. Only the date list is rebuilt here; groupedSearchLog is left as it is.
        /// </summary>
        void TbiSwitch_Clicked(object sender, EventArgs e) {

            cvSwitch.IsVisible = true;
            if ((string)tbiSwitch.Icon == "switchleft.png") {
                tbiSwitch.Icon = "switchright.png";
                listTemplate = "Compact View";
                lblSwitch.Text = "Switched to compact view";
                cvSwitch.HeightRequest = 40;

                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    cvSwitch.HeightRequest = 0;
                    lblSwitch.Text = "";
                    return false;
                });

            }
            else {
                tbiSwitch.Icon = "switchleft.png";
                listTemplate = "Expanded View";
                lblSwitch.Text = "Switched to expanded view";
                cvSwitch.HeightRequest = 40;

                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    cvSwitch.HeightRequest = 0;
                    lblSwitch.Text = "";
                    return false;
                });

            }

            // New Template values reach the list by refilling groupLog with fresh groups built
            // from listLog.
            foreach (var item in listLog) {
                item.Template = listTemplate;
            }

            // GroupBy keeps the order in which each key first appears, so sorting by Date first
            // yields groups newest day first. Inside each day, entries are ordered newest
            // CreatedOn first.
            var days = listLog.OrderByDescending(i => i.Date).GroupBy(i => i.Date.ToString("ddd, MMMM dd, yyyy"));

            groupLog.Clear();
            foreach (var item in days) {
                groupLog.Add(new Grouping<string, LogBookModel>(item.Key, item.OrderByDescending(i => i.CreatedOn)));
            }
        }

        /// <summary>
        /// Leaves search mode by clearing the text and putting groupLog back as ItemsSource. If an
        /// item was tapped earlier, the list returns to its day, which reloads that week when the
        /// day is not loaded.
        /// </summary>
        void BtnCancelSearch_Clicked(object sender, EventArgs e) {
            searchBar.ClearValue(SearchBar.TextProperty);
            layoutSearch.IsVisible = false;
            logListView.ItemsSource = groupLog;
            logListView.IsVisible = true;
            if (lastSelectedSearchModel != null)
                ScrollListNote(lastSelectedSearchModel.Date, ScrollToPosition.Center);
        }

        /// <summary>
        /// Rejects null, empty or one-character text; for example "a" only shows the hint.
        /// Otherwise it starts a new search at page 1 with a page size of 8.
        /// </summary>
        private void SearchBar_SearchButtonPressed(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(searchBar.Text) || searchBar.Text.Length < 2) {
                lblInfo.IsVisible = true;
                return;
            }

            CurrentPageNumber = 1;
            loadSearchLog(searchBar.Text, 8, CurrentPageNumber);
        }

        /// <summary>
        /// Also reached with whitespace-only text, which closes the search row as if cancelled.
        /// </summary>
        void SearchBar_Unfocused(object sender, FocusEventArgs e) {
            if (string.IsNullOrWhiteSpace(searchBar.Text))
                BtnCancelSearch_Clicked(null, null);
        }
        /// <summary>
        /// The list is hidden while typing and reappears once a search page has loaded.
        /// </summary>
        void SearchBar_Focused(object sender, FocusEventArgs e) {
            logListView.IsVisible = false;
            lblInfo.IsVisible = false;
        }

        /// <summary>
        /// The toolbar search button toggles the row. Opening attaches the Focused handler before
        /// calling Focus, so the list hides right away; closing goes through the cancel logic.
        /// </summary>
        void TbiSearch_Clicked(object sender, EventArgs e) {
            if (!layoutSearch.IsVisible) {
                layoutSearch.IsVisible = true;
                searchBar.Focused += SearchBar_Focused;
                searchBar.Focus();
            }
            else {
                BtnCancelSearch_Clicked(null, null);
            }
        }

        /// <summary>
        /// Runs on first display and again on return from LogPage. If no unit is set it asks App to
        /// update the unit list, and loads nothing if there is still none. It then reloads the week
        /// ending at the last tapped item's date, or at now.
        /// </summary>
        protected override async void OnAppearing() {
            base.OnAppearing();
            if (App.CurrentUnit == null)
                await App.UpdateUnitList();

            if (App.CurrentUnit != null) {
                if (lastSelectedSearchModel != null) {
                    loadListLog(lastSelectedSearchModel.Date);
                }
                else
                    loadListLog(DateTime.Now);


                if (App.AllowChat) {
                    await App.UpdateMenuIcon();
                }
            }
        }

        /// <summary>
        /// Fetches one page and replaces the search results with it. More pages are expected only
        /// when the page was full: with pageSize 8, 5 results stop paging while 8 allow page 2.
        /// Days are grouped newest first, but entries within a day keep the service order. On
        /// failure only IsBusy is reset and the list is left unchanged.
        /// </summary>
        async void loadSearchLog(string keyWord, int pageSize, int pageNumber) {
            var result = await ServiceController.GetLogBookSearch<List<LogBookModel>>(this, (Int16)App.CurrentUnit.MemberID, keyWord, pageSize, pageNumber);

            if (result.IsOK) {
                listSearchLog = result.Result != null ? result.Result : new List<LogBookModel>();

                // A null result becomes an empty list, so a count of 0 is compared here and paging
                // stops.
                shouldLoadMoreSearch = (listSearchLog.Count < pageSize) ? false : true;

                foreach (var item in listSearchLog)
                    item.Template = listTemplate;

                var days = listSearchLog.OrderByDescending(i => i.Date).GroupBy(i => i.Date.ToString("ddd, MMMM dd, yyyy"));
                groupedSearchLog.Clear();
                foreach (var item in days) {
                    groupedSearchLog.Add(new Grouping<string, LogBookModel>(item.Key, item));
                }

                logListView.ItemsSource = groupedSearchLog;
                logListView.IsVisible = true;

                CurrentPageNumber++;
            }
            else {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same request as loadSearchLog, for a later page. The new page's items plus every item
        /// already shown are regrouped into the same groupedSearchLog instance, which the list
        /// still shows, so ItemsSource is not set again.
        /// </summary>
        async void loadMoreSearch(string keyWord, int pageSize, int pageNumber) {
            var result = await ServiceController.GetLogBookSearch<List<LogBookModel>>(this, (Int16)App.CurrentUnit.MemberID, keyWord, pageSize, pageNumber);

            if (result.IsOK) {
                listSearchLog = result.Result != null ? result.Result : new List<LogBookModel>();

                shouldLoadMoreSearch = (listSearchLog.Count < pageSize) ? false : true;

                // Old items are appended after the new page, but the Date sort below puts every
                // item back in day order.
                foreach (var group in groupedSearchLog) {
                    foreach (var item in group) {
                        listSearchLog.Add(item);
                    }
                }
                var tempDate = Convert.ToDateTime(groupedSearchLog[groupedSearchLog.Count - 1].Key);
                groupedSearchLog.Clear();

                foreach (var item in listSearchLog)
                    item.Template = listTemplate;

                var days = listSearchLog.OrderByDescending(i => i.Date).GroupBy(i => i.Date.ToString("ddd, MMMM dd, yyyy"));

                foreach (var item in days) {
                    groupedSearchLog.Add(new Grouping<string, LogBookModel>(item.Key, item));
                }

                CurrentPageNumber++;
            }
            else {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the seven days before inputDate, up to inputDate itself. Both bounds are sent as
        /// MM-dd-yyyy text, so the time of day is dropped; for an input on the 10th the request
        /// runs from the 3rd to the 10th. When the answer is empty, the current groups and list
        /// stay as they were.
        /// </summary>
        async void loadListLog(DateTime inputDate) {
            var fromDate = inputDate.AddDays(-7);
            var toDate = inputDate;
            var result = await ServiceController.GetLogBook<List<LogBookModel>>(this, (Int16)App.CurrentUnit.MemberID, fromDate.ToString("MM-dd-yyyy"), toDate.ToString("MM-dd-yyyy"));
            if (result.IsOK) {
                listLog = result.Result != null ? result.Result : new List<LogBookModel>();
                if (listLog.Count > 0) {

                    foreach (var item in listLog)
                        item.Template = listTemplate;

                    var days = listLog.OrderByDescending(i => i.Date).GroupBy(i => i.Date.ToString("ddd, MMMM dd, yyyy"));

                    groupLog.Clear();
                    foreach (var item in days) {
                        groupLog.Add(new Grouping<string, LogBookModel>(item.Key, item.OrderByDescending(i => i.CreatedOn)));
                    }

                    // A date that has no day in the answer is not scrolled to, as ScrollListNote would
                    // load this same window again.
                    if (groupLog.Any(x => x.Key == inputDate.ToString("ddd, MMMM dd, yyyy")))
                        ScrollListNote(inputDate, ScrollToPosition.Center);
                }
            }
            else {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Adds a range of days to the groups already shown, older or newer depending on where the
        /// range lies. fromDate before ScrollToDate means older days from infinite scroll; fromDate
        /// after it means newer days from pull to refresh.
        /// </summary>
        async void loadMoreLog(DateTime fromDate, DateTime toDate, DateTime ScrollToDate) {
            var result = await ServiceController.GetLogBook<List<LogBookModel>>(this, (Int16)App.CurrentUnit.MemberID, fromDate.ToString("MM-dd-yyyy"), toDate.ToString("MM-dd-yyyy"));
            if (result.IsOK) {
                // This local list shadows the field; its days are added to the field listLog too, so
                // that the view switch, which rebuilds from the field, keeps them.
                List<LogBookModel> listLog = result.Result != null ? result.Result : new List<LogBookModel>();
                this.listLog.AddRange(listLog);

                foreach (var item in listLog)
                    item.Template = listTemplate;

                IEnumerable<IGrouping<string, LogBookModel>> days;

                days = null;
                // Older days come newest first and are appended, which keeps descending order at
                // the bottom. Newer days come oldest first and are each inserted at index 0, so
                // +1, +2, +3 end up as +3, +2, +1 at the top.
                if (ScrollToDate > fromDate) {
                    days = listLog.OrderByDescending(i => i.Date).GroupBy(i => i.Date.ToString("ddd, MMMM dd, yyyy"));
                }
                else
                    days = listLog.OrderBy(i => i.Date).GroupBy(i => i.Date.ToString("ddd, MMMM dd, yyyy"));


                try {
                    foreach (var item in days) {
                        var date = item.Key;
                        // Each new day key is compared, as a date, with the key of the first group
                        // currently shown. If groupLog is empty, First throws and the catch below
                        // handles it.
                        if (date.SafeDateTime(DateTime.MinValue) < groupLog.First().Key.SafeDateTime(DateTime.MinValue)) {
                            groupLog.Add(new Grouping<string, LogBookModel>(item.Key, item));
                        }
                        else
                            groupLog.Insert(0, new Grouping<string, LogBookModel>(item.Key, item));
                    }
                }
                catch (Exception ex) {
                    // Reports the failure to App Center Crashes with the user, device and date
                    // range as context. The method then continues normally.
                    var dict = new Dictionary<string, string>();
                    dict.Add("Location", "loadMoreLog in LogList page");
                    dict.Add("UnitID", App.CurrentUnit.MemberID.ToString());
                    dict.Add("Username", Settings.Username);
                    dict.Add("DeviceID", App.DeviceID);
                    dict.Add("Device model", App.DeviceModel);
                    dict.Add("fromDate", fromDate.ToString());
                    dict.Add("toDate", toDate.ToString());
                    dict.Add("ScrollToDate", ScrollToDate.ToString());
                    dict.Add("StackTrace", ex.StackTrace);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dict);
                }
                // Clearing the local list does not empty the field, since AddRange copied its
                // items. It does not empty the new groups either, because GroupBy buffered their
                // items when it was enumerated.
                listLog.Clear();
            }
            else {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Infinite scroll. When the last entry of the last group appears, the date list asks for
        /// the three days before it; for an entry on the 10th, that is the 7th to the 9th. The
        /// search list asks for the next page only while shouldLoadMoreSearch is set.
        /// </summary>
        void NoteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
            var note = e.Item as LogBookModel;
            var lastIndex = 0;

            if (logListView.ItemsSource == groupLog) {
                lastIndex = groupLog.Count - 1;
                var lastGroup = groupLog[lastIndex];
                if (lastGroup.Count > 0) {
                    if (note == lastGroup[lastGroup.Count - 1]) {
                        loadMoreLog(note.Date.AddDays(-3), note.Date.AddDays(-1), note.Date);
                    }
                }
            }
            else if (logListView.ItemsSource == groupedSearchLog) {
                lastIndex = groupedSearchLog.Count - 1;
                var lastGroup = groupedSearchLog[lastIndex];
                if (lastGroup.Count > 0) {
                    if (note == lastGroup[lastGroup.Count - 1] && shouldLoadMoreSearch)
                        loadMoreSearch(searchBar.Text, 8, CurrentPageNumber);
                }
            }
        }

        /// <summary>
        /// Pull to refresh asks for the three days after the first shown entry, passing that
        /// entry's date as ScrollToDate so loadMoreLog takes its insert-at-top path. The refresh
        /// spinner is stopped at once, without waiting for the asynchronous load.
        /// </summary>
        void NoteListView_Refreshing(object sender, EventArgs e) {
            if (groupLog != null && groupLog.Count > 0) {
                var firstItem = groupLog[0];
                loadMoreLog(firstItem[0].Date.AddDays(1), firstItem[0].Date.AddDays(3), firstItem[0].Date);
            }
            logListView.IsRefreshing = false;
            logListView.EndRefresh();
        }

        /// <summary>
        /// Loads the week ending at the picked date, then closes the popup if it is still open.
        /// </summary>
        async void PickerDate_DateSelected(object sender, DateChangedEventArgs e) {

            if (e.NewDate != DateTime.MinValue) {
                loadListLog(e.NewDate);
            }
            if (navDate.PopupStack.Any())
                await navDate.PopAsync();
        }

        /// <summary>
        /// Finds the day group by its date text and animates the list to that day's first entry. A
        /// date with no loaded group falls back to loading the week ending at it.
        /// </summary>
        void ScrollListNote(DateTime inputDate, ScrollToPosition position) {
            var result = groupLog.FirstOrDefault(x => x.Key == inputDate.ToString("ddd, MMMM dd, yyyy"));
            if (result != null) {
                var index = groupLog.IndexOf(result);
                lastScrollingSearchModel = groupLog[index][0];
                logListView.ScrollTo(groupLog[index][0], groupLog[index], position, true);
            }
            else
                loadListLog(inputDate);
        }

        /// <summary>
        /// Remembers the tapped entry so OnAppearing and search cancel can return to its day, then
        /// opens it in LogPage.
        /// </summary>
        void NoteListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            var note = e.Item as LogBookModel;
            if (note == null) return;
            lastSelectedSearchModel = note;
            Navigation.PushAsync(new LogPage(note));
        }

        async void BtnCancel_Clicked(object sender, EventArgs e) {
            if (navDate.PopupStack.Any())
                await navDate.PopAsync();
        }

        /// <summary>
        /// The shortcut buttons below all follow the same path: CheckGroupNote for the target date,
        /// then close the popup if one is open.
        /// </summary>
        async void BtnSameDateLastYear_Clicked(object sender, EventArgs e) {
            CheckGroupNote(DateTime.Now.AddYears(-1));

            if (navDate.PopupStack.Any())
                await navDate.PopAsync();
        }

        async void BtnSameWeekdayLastYear_Clicked(object sender, EventArgs e) {
            CheckGroupNote(DateTime.Now.AddDays(-364));

            if (navDate.PopupStack.Any())
                await navDate.PopAsync();
        }

        async void BtnLastWeek_Clicked(object sender, EventArgs e) {
            CheckGroupNote(DateTime.Now.AddDays(-7));

            if (navDate.PopupStack.Any())
                await navDate.PopAsync();
        }

        async void BtnYesterday_Clicked(object sender, EventArgs e) {
            CheckGroupNote(DateTime.Now.AddDays(-1));

            if (navDate.PopupStack.Any())
                await navDate.PopAsync();
        }

        async void BtnToday_Clicked(object sender, EventArgs e) {
            CheckGroupNote(DateTime.Now);

            if (navDate.PopupStack.Any())
                await navDate.PopAsync();
        }

        /// <summary>
        /// Only the day part of inputDate matters, because the group key drops the time of
        /// DateTime.Now. A loaded day is scrolled to; otherwise the week ending at that date is
        /// loaded.
        /// </summary>
        void CheckGroupNote(DateTime inputDate) {
            var result = groupLog.FirstOrDefault(g => g.Key == inputDate.ToString("ddd, MMMM dd, yyyy"));
            if (result == null) {
                loadListLog(inputDate);
            }
            else
                ScrollListNote(inputDate, ScrollToPosition.Center);
        }

        /// <summary>
        /// Focusing the hidden picker opens its native date dialog; the result arrives through
        /// PickerDate_DateSelected.
        /// </summary>
        void BtnPickDate_Clicked(object sender, EventArgs e) {
            pickerDate.Focus();
        }

        /// <summary>
        /// Wraps the shared popupJumpToDate layout in a new PopupPage that closes on a background
        /// tap, and pushes it with animation.
        /// </summary>
        async void BtnJump_Clicked(object sender, EventArgs e) {

            var p = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = popupJumpToDate,
                CloseWhenBackgroundIsClicked = true
            };
            if (!navDate.PopupStack.Contains(p)) {
                await navDate.PushAsync(p, true);
            }
        }
    }
}
