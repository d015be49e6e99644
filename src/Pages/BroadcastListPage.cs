/*
 * Shows the current unit's broadcast messages, grouped under day titles, in a list that loads
 * further pages as the user scrolls to its end, with a search form and a button that opens a page
 * for a new broadcast. OnAppearing loads the first page into groupMessage and fills the employee
 * picker. MessageListView_ItemAppearing then calls loadMoreMessage or loadMoreSearch, depending on
 * which of the two grouped collections is the list's ItemsSource. The search form, opened from the
 * toolbar, hides the button and the list; loadSearchMessage fills groupSearchMessage and swaps it
 * in, and BtnCancelSearch_Clicked swaps groupMessage back and restores the layout. Paging state
 * lives in page fields: one flag and one page counter for each list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// A page that lays out its own views in code and talks to ServiceController for messages and
    /// employees. All paging state is held in the fields below and changed by the event handlers
    /// and loaders.
    /// </summary>
    public class BroadcastListPage : ContentPage
    {
        /// <summary>
        /// Gate for paging the main list. It is cleared while a request is pending and after a page
        /// with fewer than pageSize messages, and set again by a full page or a failed request.
        /// </summary>
        bool shouldLoadMoreMessage = true;
        /// <summary>
        /// Gate for paging search results, with the same rules as shouldLoadMoreMessage.
        /// </summary>
        bool shouldLoadMoreSearch = true;
        /// <summary>
        /// Number of the last page loaded into the main list. OnAppearing sets it to 1 and
        /// loadMoreMessage raises it before each request, so after three scrolls to the end it is
        /// 4.
        /// </summary>
        int CurrentPageNumber;
        /// <summary>
        /// Number of the next search page to request. A search starts at 1, and each full page of
        /// results advances it, so after a full first page the next scroll asks for page 2.
        /// </summary>
        int CurrentSearchPageNumber = 1;
        /// <summary>
        /// The text and employee of the last search; its later pages are asked with these.
        /// </summary>
        string searchText;
        ManagerEmployeeModel searchEmployee;
        /// <summary>
        /// Messages asked for per request. It is also the threshold for deciding whether more pages
        /// exist: a page summing to fewer than 10 messages ends paging.
        /// </summary>
        int pageSize = 10;
        /// <summary>
        /// Measure the broadcast button against the RelativeLayout on each layout pass. The
        /// button's position and the height left for layoutMain are both computed from these.
        /// </summary>
        Func<RelativeLayout, double> getBtnWidth, getBtnHeight;

        /// <summary>
        /// Employees for the picker, sorted by full name in OnAppearing.
        /// </summary>
        List<ManagerEmployeeModel> listEmployee;
        /// <summary>
        /// Two separate collections, one for the main list and one for search results. The list's
        /// ItemsSource is switched between them, and MessageListView_ItemAppearing compares the
        /// source by reference to tell which one is shown.
        /// </summary>
        ObservableCollection<Grouping<string, BroadcastMessageModel>> groupMessage, groupSearchMessage;

        MessageListView messageListView;

        RelativeLayout layoutRelativeContent;
        StackLayout layoutMain, layoutSearch;

        SearchBar searchBar = new SearchBar
        {
            Placeholder = "Search",
            WidthRequest = App.DeviceWidth / 2,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center
        };

        /// <summary>
        /// Shown when a search is started with fewer than 2 characters. It is hidden again when the
        /// search form opens or the text entry gains focus.
        /// </summary>
        Label lblInfo = new Label
        {
            Text = "Enter at least 2 characters to search",
            FontAttributes = FontAttributes.Italic,
            TextColor = Color.OrangeRed,
            IsVisible = false
        };

        /// <summary>
        /// Overlay shown while OnAppearing loads. It is placed in the RelativeLayout by the
        /// constructor.
        /// </summary>
        CustomActivityIndicator loadingIndicator = new CustomActivityIndicator
        {
            IsVisible = false,
            IsRunning = true,
            Color = CustomColor.blue_400.ToFormsColor()
        };

        /// <summary>
        /// Shown when a first page, either of messages or of search results, comes back empty.
        /// </summary>
        Label lblNotAvailable = new Label
        {
            TextColor = Color.Black,
            Text = "No broadcast messages",
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            IsVisible = false
        };

        Button btnSearch = new Button
        {
            Text = "Search",
            TextColor = Color.White,
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.Center
        };

        Button btnCancelSearch = new Button
        {
            Text = "Cancel",
            TextColor = Color.Black,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.Center
        };

        Button btnBroadCast = new Button
        {
            Text = "New Broadcast Message",
            TextColor = Color.White,
            BackgroundColor = CustomColor.lime_600.ToFormsColor(),
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };

        CustomEntry entryContaining = new CustomEntry
        {
            BackgroundColor = CustomColor.gray_300.ToFormsColor(),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Placeholder = "anything"
        };

        Label lblEmployee = new Label
        {
            BackgroundColor = CustomColor.gray_300.ToFormsColor(),
            VerticalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.FillAndExpand,
            TextColor = Color.Gray,
            Text = " any employee",
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
        };

        /// <summary>
        /// Kept invisible. It is opened through TapGestureEmployee_Tapped, and its SelectedItem
        /// decides the employee filter for a search.
        /// </summary>
        Picker pickerEmployee = new Picker
        {
            Title = "Select an Employee",
            BackgroundColor = Color.Blue,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            IsVisible = false
        };


        /// <summary>
        /// Builds the view tree. layoutMain holds the hidden search form, the info label and the
        /// list; the RelativeLayout stacks layoutMain, the loading indicator, the empty label and
        /// the broadcast button.
        /// </summary>
        public BroadcastListPage()
        {
            this.Title = "Broadcast Messages";
            // The RelativeLayout is the page's content, so every child here is placed by
            // constraints and not by stacking.
            layoutRelativeContent = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            // Thêm toolbar item (icon search)
            var tbiSearch = new ToolbarItem { Text = "Search", Icon = "search.png" };
            // The toolbar icon is the only way to open the search form.
            tbiSearch.Clicked += TbiSearch_Clicked;
            this.ToolbarItems.Add(tbiSearch);

            //  |
            //  |——layoutMain
            layoutMain = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Padding = App.PagePadding };

            //      |
            //      |——layoutSearch
            Grid gridSearchFrame = new Grid { Padding = new Thickness(0, 0, 0, 5), VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };
            // One 50-unit row with two equal columns, so Search and Cancel share the width
            // equally.
            gridSearchFrame.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            gridSearchFrame.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridSearchFrame.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Search goes in the left cell and Cancel in the right cell.
            gridSearchFrame.Children.Add(btnSearch, 0, 0);
            gridSearchFrame.Children.Add(btnCancelSearch, 1, 0);

            // Tapping the employee label is what opens the picker, since the picker itself is
            // never visible.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureEmployee_Tapped;
            lblEmployee.GestureRecognizers.Add(tapGestureRecognizer);

            Grid grid = new Grid { VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };


            // Two fixed rows of 45 units: the text filter and the employee filter.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });

            // Star widths of 3 and 7 give the captions 30% of the width and the inputs 70%.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }); // For label
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) }); // For entry

            grid.Children.Add(new Label
            {
                Text = "  containing",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 0, 0);

            grid.Children.Add(entryContaining, 1, 0);

            grid.Children.Add(new Label
            {
                Text = "  sent to",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 0, 1);

            // The label and the picker share cell (1,1); only the label is visible, and it shows
            // the picker's choice.
            grid.Children.Add(lblEmployee, 1, 1);
            grid.Children.Add(pickerEmployee, 1, 1);

            // This handler copies the chosen employee's name into the visible label.
            pickerEmployee.SelectedIndexChanged += PickerEmployee_SelectedIndexChanged;

            // Tạo layout search
            layoutSearch = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false  };
            // The form stacks a heading, the two filter rows and the button row, and starts
            // hidden.
            layoutSearch.Children.Add(new Label { Text = "Search for messages", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.Black });
            layoutSearch.Children.Add(grid);
            layoutSearch.Children.Add(gridSearchFrame);

            // layoutSearch is added first, so when visible it sits above the info label and the
            // list.
            layoutMain.Children.Add(layoutSearch);

            // searchBar is wired to the same search and cancel logic as the form. Its text is what
            // SearchBar_SearchButtonPressed checks.
            searchBar.CancelButtonColor = Color.Red;
            searchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;
            searchBar.Unfocused += SearchBar_Unfocused;
            btnSearch.Clicked += BtnSearch_Clicked;
            btnCancelSearch.Clicked += BtnCancelSearch_Clicked;

            // lblInfo sits between the search form and the list.
            layoutMain.Children.Add(lblInfo);

            // Both collections are made once and then only cleared and refilled, so the list can
            // keep a reference to either one.
            groupMessage = new ObservableCollection<Grouping<string, BroadcastMessageModel>>();
            groupSearchMessage = new ObservableCollection<Grouping<string, BroadcastMessageModel>>();
            // Starts bound to the main collection. Pull to refresh is off, so reloading the first
            // page happens only in OnAppearing.
            messageListView = new MessageListView
            {
                SeparatorColor = Color.Gray,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemsSource = groupMessage,
                SelectedItem = null,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
            };

            // Tapping opens a detail page; an item appearing may trigger loading the next page.
            messageListView.ItemTapped += messageListView_ItemTapped;
            messageListView.ItemAppearing += MessageListView_ItemAppearing;
            // The list is the last child of layoutMain and takes the space left below the search
            // form and info label.
            layoutMain.Children.Add(messageListView);

            // Tạo nút broadcast
            btnBroadCast.Clicked += BtnBroadCast_Clicked;
            //  Hàm lây Width button
            getBtnWidth = parent => btnBroadCast.Measure(parent.Width, parent.Height).Request.Width;
            // The height lambda is also used to shorten layoutMain by the button's height plus the
            // bottom padding. This leaves a strip at the bottom of the page where the button is
            // placed.
            getBtnHeight = parent => btnBroadCast.Measure(parent.Width, parent.Height).Request.Height;

            // Đặt layoutMain vào layoutRelative
            layoutRelativeContent.Children.Add(layoutMain,
                  Constraint.Constant(0), Constraint.Constant(0),
                  Constraint.RelativeToParent((parent) => { return parent.Width; }),
                  Constraint.RelativeToParent((parent) => { return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom; })
                  );

            // Đặt loadingIndicator vào giữa layoutRelative
            Func<RelativeLayout, double> getAIWidth = parent => loadingIndicator.Measure(parent.Width, parent.Height).Request.Width;
            Func<RelativeLayout, double> getAIHeight = parent => loadingIndicator.Measure(parent.Width, parent.Height).Request.Height;
            // The indicator is centred horizontally on the device width and placed at one third of
            // the device height. The positions use App.DeviceWidth and App.DeviceHeight rather
            // than the parent's size.
            layoutRelativeContent.Children.Add(loadingIndicator, Constraint.RelativeToParent(parent => (App.DeviceWidth / 2) - (getAIWidth(parent) / 2)), Constraint.RelativeToParent(parent => (App.DeviceHeight / 3) - (getAIHeight(parent) / 2)));


            // Đặt lblNotAvailable vào giữa layoutRelative
            Func<RelativeLayout, double> getLabelWidth = parent => lblNotAvailable.Measure(parent.Width, parent.Height).Request.Width;
            // The empty label is centred on both axes of the device size, by half-width and
            // half-height offsets.
            Func<RelativeLayout, double> getLabelHeight = parent => lblNotAvailable.Measure(parent.Width, parent.Height).Request.Height;
            layoutRelativeContent.Children.Add(lblNotAvailable, Constraint.RelativeToParent(parent => (App.DeviceWidth / 2) - (getLabelWidth(parent) / 2)),
                                                               Constraint.RelativeToParent(parent => (App.DeviceHeight / 2) - (getLabelHeight(parent) / 2)));


            // Đặt nút broadcast vào giữa layoutRelative
            layoutRelativeContent.Children.Add(btnBroadCast, Constraint.RelativeToParent((parent) => { return (App.DeviceWidth / 2) - (getBtnWidth(parent) / 2); }), Constraint.RelativeToParent((parent) => { return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom; }));


            // Đặt RelativeLayout vào ContentPage
            Content = layoutRelativeContent;
        }

        /// <summary>
        /// The label is updated only when an employee is chosen. When BtnCancelSearch_Clicked
        /// clears the selection, SelectedItem is null, so that method resets the label text and
        /// colour itself.
        /// </summary>
        void PickerEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            var employee = pickerEmployee.SelectedItem as ManagerEmployeeModel;
            if (employee != null)
            {
                lblEmployee.Text = employee.EmployeeFullName;
                lblEmployee.TextColor = Color.Black;
            }
        }

        /// <summary>
        /// The picker is invisible, so focusing it programmatically is how its list of employees is
        /// brought up.
        /// </summary>
        void TapGestureEmployee_Tapped(object sender, EventArgs e)
        {
            pickerEmployee.Focus();
        }

        /// <summary>
        /// Opens the search form when it is hidden and does nothing when it is already open.
        /// layoutMain is removed and added again because a RelativeLayout child's constraints are
        /// given when it is added.
        /// </summary>
        void TbiSearch_Clicked(object sender, EventArgs e)
        {
            if (!layoutSearch.IsVisible)
            {
                layoutRelativeContent.Children.Remove(btnBroadCast);
                layoutRelativeContent.Children.Remove(layoutMain);
                // The new height no longer subtracts the button height, because the button is
                // taken out of the layout while searching.
                layoutRelativeContent.Children.Add(layoutMain,
                    Constraint.Constant(0), Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height - App.PagePadding.Bottom; })
                    );
                btnBroadCast.IsVisible = false;
                layoutSearch.IsVisible = true;
                // The list stays hidden until a search returns results; loadSearchMessage makes it
                // visible again.
                messageListView.IsVisible = false;
                lblInfo.IsVisible = false;
                // The handler is attached each time the form opens, then the entry is focused so
                // typing can start at once.
                entryContaining.Focused += EntryContaining_Focused;
                entryContaining.Focus();
            }

        }

        /// <summary>
        /// Gaining focus in the text entry hides old results and the too-short warning while a new
        /// query is typed.
        /// </summary>
        void EntryContaining_Focused(object sender, FocusEventArgs e)
        {
            messageListView.IsVisible = false;
            lblInfo.IsVisible = false;
        }

        void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            messageListView.IsVisible = false;
            lblInfo.IsVisible = false;
        }

        /// <summary>
        /// Undoes TbiSearch_Clicked. layoutMain is added back with the shorter height and the
        /// button is re-added at the bottom centre, using the same constraints as the constructor.
        /// </summary>
        void BtnCancelSearch_Clicked(object sender, EventArgs e)
        {
            layoutRelativeContent.Children.Remove(btnBroadCast);
            layoutRelativeContent.Children.Remove(layoutMain);
            layoutRelativeContent.Children.Add(layoutMain,
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom; })
                );
            layoutRelativeContent.Children.Add(btnBroadCast, Constraint.RelativeToParent((parent) => { return (App.DeviceWidth / 2) - (getBtnWidth(parent) / 2); }),
                                                              Constraint.RelativeToParent((parent) => { return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom; })
                                              );
            // Both inputs go back to their property defaults, so the next search starts with no
            // text and no employee.
            entryContaining.ClearValue(Entry.TextProperty);
            pickerEmployee.ClearValue(Picker.SelectedIndexProperty);
            btnBroadCast.IsVisible = true;
            lblNotAvailable.IsVisible = false;
            // Restored by hand, since clearing the picker does not update the label through
            // PickerEmployee_SelectedIndexChanged.
            lblEmployee.Text = " any employee";
            lblEmployee.TextColor = Color.Gray;
            layoutSearch.IsVisible = false;
            // The main collection and its paging state were left untouched during the search, so
            // scrolling continues from the page reached before.
            messageListView.ItemsSource = groupMessage;
            messageListView.IsVisible = true;
        }

        /// <summary>
        /// A query needs at least 2 characters, and null text counts as too short. For example "a"
        /// only shows lblInfo, while "ab" starts a new search from page 1.
        /// </summary>
        void BtnSearch_Clicked(object sender, EventArgs e)
        {
            if (entryContaining.Text != null && entryContaining.Text.Length >= 2)
            {
                CurrentSearchPageNumber = 1;
                loadSearchMessage(entryContaining.Text, CurrentSearchPageNumber);
            }
            else
            {
                lblInfo.IsVisible = true;
            }
        }

        /// <summary>
        /// Same rule as BtnSearch_Clicked, applied to the search bar's text.
        /// </summary>
        void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            if (searchBar.Text.Length >= 2)
            {
                CurrentSearchPageNumber = 1;
                loadSearchMessage(searchBar.Text, CurrentSearchPageNumber);
            }
            else
            {
                lblInfo.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs every time the page appears, including on return from the detail or broadcast page.
        /// Each time it reloads page 1 of the messages and replaces the main collection.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                loadingIndicator.IsVisible = true;
                CurrentPageNumber = 1;

                // Without a current unit nothing is requested, and only the indicator is hidden.
                if (App.CurrentUnit != null)
                {
                    // Employee 0 and the three empty strings request every broadcast of the unit,
                    // with no text or employee filter.
                    ServiceResult<List<BroadcastMessageDayModel>> result = await ServiceController.GetBroadcastMessage<List<BroadcastMessageDayModel>>(
                                                                                        this,
                                                                                        App.CurrentUnit.MemberID,
                                                                                        0,
                                                                                        pageSize,
                                                                                        CurrentPageNumber,
                                                                                        "",
                                                                                        "",
                                                                                        "");
                    if (result.IsOK)
                    {
                        // A null result is treated as an empty list, which shows lblNotAvailable.
                        List<BroadcastMessageDayModel> listBroadcast = result.Result != null ? result.Result : new List<BroadcastMessageDayModel>();
                        if (listBroadcast != null && listBroadcast.Count > 0)
                        {
                            int count = 0; // Đếm trước
                            // The server returns day groups, so the page size is compared against
                            // the total number of messages across all groups. For example, groups
                            // of 6 and 4 sum to 10, which keeps paging on.
                            foreach (var item in listBroadcast)
                            {
                                count += item.messages.Count;
                            }
                            if (count < pageSize)
                            {
                                // Nếu chưa load đủ số thông báo trang cần phải load
                                // Không load nữa
                                shouldLoadMoreMessage = false;
                            }
                            else
                            {
                                // Ngược lại, cho phép load thêm
                                shouldLoadMoreMessage = true;
                            }

                            // Group Message 
                            groupMessage.Clear();
                            // Each day becomes one list group, with the day title as the group
                            // header key.
                            foreach (var group in listBroadcast)
                            {
                                groupMessage.Add(new Grouping<string, BroadcastMessageModel>(group.Title, group.messages));
                            }

                            // Group Employee 
                            var resultEmployee = await ServiceController.GetEmployeeList<List<ManagerEmployeeModel>>(this, App.CurrentUnit.MemberID);
                            // The employee list for the picker is requested only after a first
                            // page that has messages. With an empty page, the picker keeps
                            // whatever it held before.
                            if (resultEmployee.IsOK)
                            {
                                listEmployee = resultEmployee.Result != null ? resultEmployee.Result : new List<ManagerEmployeeModel>();
                                if (listEmployee.Count > 0)
                                {
                                    listEmployee = listEmployee.OrderBy(e => e.EmployeeFullName).ToList();
                                    pickerEmployee.ItemsSource = listEmployee;
                                    // The picker shows EmployeeFullName for each employee, and its
                                    // SelectedItem is the whole model.
                                    pickerEmployee.ItemDisplayBinding = new Binding("EmployeeFullName");
                                }
                            }
                            // Kết thúc GroupEmployee

                            lblNotAvailable.IsVisible = false;
                        }
                        else
                        {
                            lblNotAvailable.IsVisible = true;
                        }
                        // Update Avail Messages trên main Page
                        if (App.AllowChat)
                        {
                            // Runs after a successful reply even if it was empty, but only when
                            // chat is allowed.
                            await App.UpdateMenuIcon();
                        }
                    }
                }

                // This is not reached when an exception is thrown; the catch hides the indicator
                // then.
                loadingIndicator.IsVisible = false;
            }
            catch (Exception e)
            {
                // Context sent with the error to App Center, so the report can be traced to the
                // user, unit and device.
                var properties = new Dictionary<string, string>
                {
                    { "Location", "OnAppearing in BroadcastList page"},
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString()},
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel }
                };
                Crashes.TrackError(e, properties);
                loadingIndicator.IsVisible = false;
                // After the error is reported, the user gets a notice and the list keeps its
                // earlier contents.
                CustomDisplayAlert displayAlert = new CustomDisplayAlert(this, "Notice", "The broadcast messages could not be loaded", "OK");
                displayAlert.Show();
            }

        }


        /// <summary>
        /// Only the last item of the last group can trigger a load, so the next page is requested
        /// when the user reaches the end of the list.
        /// </summary>
        void MessageListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Group header cells do not cast to the model and give null. A null item never equals
            // a real last message, so headers do not trigger a load.
            BroadcastMessageModel item = e.Item as BroadcastMessageModel;
            int indexGroup = 0;

            // Phần tử cuối cùng tại group cuối cùng thì phải lazy load
            if (messageListView.ItemsSource == groupMessage)
            {
                indexGroup = groupMessage.Count - 1;
                Grouping<string, BroadcastMessageModel> group = groupMessage[indexGroup];
                // The Count check guards against an empty last group. The flag stops further
                // requests while a page is loading and once a short or empty page has been seen.
                if (group.Count > 0 && item == group[group.Count - 1] && shouldLoadMoreMessage)
                {
                    loadMoreMessage();
                }
            }
            else if (messageListView.ItemsSource == groupSearchMessage)
            {
                // Uses the text saved by the last search, not the current entry, and the counter
                // of the next page to request.
                indexGroup = groupSearchMessage.Count - 1;
                Grouping<string, BroadcastMessageModel> group = groupSearchMessage[indexGroup];
                if (group.Count > 0 && item == group[group.Count - 1] && shouldLoadMoreSearch)
                {
                    loadMoreSearch(searchText, CurrentSearchPageNumber);
                }
            }
        }

        /// <summary>
        /// Appends the next page to groupMessage. It is fired and not awaited by
        /// MessageListView_ItemAppearing, so the flag is what keeps requests from overlapping.
        /// </summary>
        async void loadMoreMessage()
        {
            // The page number is advanced before the request, so page 1 comes from OnAppearing and
            // each scroll to the end asks for the next one. No other page is asked for until the
            // reply sets the flag again.
            shouldLoadMoreMessage = false;
            // Example: after OnAppearing the counter is 1, so the first scroll to the end asks for
            // page 2.
            CurrentPageNumber++;
            ServiceResult<List<BroadcastMessageDayModel>> result = await ServiceController.GetBroadcastMessage<List<BroadcastMessageDayModel>>(
                                                                                            this,
                                                                                            App.CurrentUnit.MemberID,
                                                                                            0,
                                                                                            pageSize,
                                                                                            CurrentPageNumber,
                                                                                            "",
                                                                                            "",
                                                                                            "");
            // A reply that is OK but empty adds nothing and leaves the flag off, which ends
            // paging.
            if (result.IsOK)
            {
                List<BroadcastMessageDayModel> listBroadcast = result.Result != null ? result.Result : new List<BroadcastMessageDayModel>();
                if (listBroadcast != null && listBroadcast.Count > 0)
                {
                    int count = 0; // Đếm trước

                    foreach (var item in listBroadcast)
                    {
                        count += item.messages.Count;
                    }

                    // Fewer messages than pageSize means the server has no more. For example, with
                    // pageSize 10, a page of 4 + 3 messages over two days gives a count of 7, so
                    // scrolling stops asking for more. Exactly 10 keeps paging on; an empty next
                    // page leaves the flag off.
                    if (count < pageSize)
                    {
                        // Nếu chưa load đủ số thông báo trang cần phải load
                        // Không load nữa
                        shouldLoadMoreMessage = false;
                    }
                    else
                    {
                        // Ngược lại, cho phép load thêm
                        shouldLoadMoreMessage = true;
                    }
                    // Add thêm các bản ghi thỏa mãn 
                    foreach (var group in listBroadcast)
                    {
                        // Pages can split a day, so a group whose title matches the last shown
                        // group is merged into it rather than shown as a second header. For
                        // example, when page 1 ends and page 2 begins with the same day, page 2's
                        // messages for that day are added to the existing group.
                        if (groupMessage.Last().Key == group.Title)
                        {
                            foreach (var item in group.messages)
                            {
                                groupMessage.Last().Add(item);
                            }

                        }
                        else
                        {
                            // A new day starts a new group at the end of the list.
                            groupMessage.Add(new Grouping<string, BroadcastMessageModel>(group.Title, group.messages));
                        }
                    }
                }
                // Only the outer list is cleared; the groups already added to groupMessage keep
                // their own message lists.
                listBroadcast.Clear();
            }
            else
            {
                // A failed page is asked for again at the next scroll to the end.
                CurrentPageNumber--;
                shouldLoadMoreMessage = true;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Starts a new search. The old results are cleared at once, before the request, and the
        /// query is stored so that later pages reuse it.
        /// </summary>
        async void loadSearchMessage(string text, int pageNumber)
        {
            groupSearchMessage.Clear();

            int employeeID = 0;
            string firstname = "", lastname = "";

            // With no employee chosen, employee ID 0 and empty names are sent, so the search
            // covers every employee.
            var employee = pickerEmployee.SelectedItem as ManagerEmployeeModel;
            // Saved for loadMoreSearch, so later pages keep this query even if the form is edited
            // afterwards.
            searchText = text;
            searchEmployee = employee;
            if (employee != null)
            {
                employeeID = employee.EmployeeID;
                firstname = employee.FirstName;
                lastname = employee.LastName;
            }

            // Passes the text and the employee filter, along with the page number and the page
            // size.
            ServiceResult<List<BroadcastMessageDayModel>> result = await ServiceController.GetBroadcastMessage<List<BroadcastMessageDayModel>>(
                                                                                            this,
                                                                                            (short)App.CurrentUnit.MemberID,
                                                                                            employeeID,
                                                                                            pageSize,
                                                                                            pageNumber,
                                                                                            text,
                                                                                            firstname,
                                                                                            lastname
                                                                                            );
            if (result.IsOK)
            {
                List<BroadcastMessageDayModel> listBroadcast = result.Result != null ? result.Result : new List<BroadcastMessageDayModel>();
                if (listBroadcast != null && listBroadcast.Count > 0)
                {
                    int count = 0; // Biến đếm

                    foreach (var item in listBroadcast)
                    {
                        count += item.messages.Count;
                    }

                    // Unlike the main list, the counter is advanced after a full reply. It
                    // therefore names the next page to ask for: a full page 1 moves it to 2, while
                    // a page of 6 messages leaves it at 1 and stops paging.
                    if (count < pageSize)
                    {
                        shouldLoadMoreSearch = false;
                    }
                    else
                    {
                        shouldLoadMoreSearch = true;
                        CurrentSearchPageNumber++;
                    }

                    if (listBroadcast != null && listBroadcast.Count > 0)
                    {
                        foreach (var group in listBroadcast)
                        {
                            groupSearchMessage.Add(new Grouping<string, BroadcastMessageModel>(group.Title, group.messages));
                        }
                    }

                    // The list is switched to search results only when results exist. After an
                    // empty reply it stays hidden and lblNotAvailable is shown.
                    messageListView.ItemsSource = groupSearchMessage;
                    messageListView.IsVisible = true;

                    listBroadcast.Clear();
                    lblNotAvailable.IsVisible = false;
                }
                else
                {
                    // With no results, the list is left hidden, as TbiSearch_Clicked set it, and
                    // only the empty label appears.
                    lblNotAvailable.IsVisible = true;
                }
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This appends further pages of the current search. It takes the query text and employee
        /// of that search, so edits made in the form after it do not change later pages.
        /// </summary>
        async void loadMoreSearch(string text, int pageNumber)
        {
            // Empty names and ID 0 mean no employee filter, as in loadSearchMessage.
            int employeeID = 0;
            string firstname = "", lastname = "";
            // No other page is asked for until the reply sets the flag again.
            shouldLoadMoreSearch = false;

            // The employee comes from the saved search, not from the picker's current choice.
            var employee = searchEmployee;
            if (employee != null)
            {
                employeeID = employee.EmployeeID;
                firstname = employee.FirstName;
                lastname = employee.LastName;
            }

            // The request matches loadSearchMessage's, except for the page number.
            ServiceResult<List<BroadcastMessageDayModel>> result = await ServiceController.GetBroadcastMessage<List<BroadcastMessageDayModel>>(
                                                                                            this,
                                                                                            (short)App.CurrentUnit.MemberID,
                                                                                            employeeID,
                                                                                            pageSize,
                                                                                            pageNumber,
                                                                                            text,
                                                                                            firstname,
                                                                                            lastname
                                                                                            );
            // An empty reply sums to 0, which turns the flag off and ends paging for this search.
            if (result.IsOK)
            {
                List<BroadcastMessageDayModel> listBroadcast = result.Result != null ? result.Result : new List<BroadcastMessageDayModel>();
                int count = 0; // Biến đếm

                foreach (var item in listBroadcast)
                {
                    count += item.messages.Count;
                }

                if (count < pageSize)
                {
                    shouldLoadMoreSearch = false;
                }
                else
                {
                    // Advancing only on a full page keeps the counter on the next page to ask for.
                    shouldLoadMoreSearch = true;
                    CurrentSearchPageNumber++;
                }

                if (listBroadcast != null && listBroadcast.Count > 0)
                {
                    // Search pages are appended as new groups and are not merged by day title the
                    // way loadMoreMessage merges them.
                    foreach (var group in listBroadcast)
                    {
                        groupSearchMessage.Add(new Grouping<string, BroadcastMessageModel>(group.Title, group.messages));
                    }
                }
                listBroadcast.Clear();
            }
            else
            {
                // After a failed request the counter is unchanged, so the next scroll to the end
                // asks for the same page again.
                shouldLoadMoreSearch = true;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Leaving the search bar with blank or whitespace text closes the search, just as Cancel
        /// would. The nulls are fine because BtnCancelSearch_Clicked ignores its arguments.
        /// </summary>
        void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                BtnCancelSearch_Clicked(null, null);
            }
        }

        /// <summary>
        /// Opens the page for writing a new broadcast.
        /// </summary>
        void BtnBroadCast_Clicked(object sender, EventArgs e)
        {
            try
            {
                var broadcastPage = new BroadcastPage();
                Navigation.PushAsync(broadcastPage);
            }
            catch (Exception exc)
            {
                // Same App Center context as OnAppearing, with this handler's location.
                var properties = new Dictionary<string, string>
                {
                    { "Location", "BtnBroadCast_Clicked in BroadcastListPage"},
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString()},
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel }
                };
                Crashes.TrackError(exc, properties);
                // Sets App Center's global attachment callback, so crash reports sent later carry
                // this exception's stack trace as log.txt. It replaces any callback that was set
                // before.
                Microsoft.AppCenter.Crashes.Crashes.GetErrorAttachments = (report) =>
                {
                    return new ErrorAttachmentLog[]
                    {
                        ErrorAttachmentLog.AttachmentWithText(exc.StackTrace, "log.txt")
                    };
                };
            }
        }

        /// <summary>
        /// Opens the detail page for the tapped message.
        /// </summary>
        async void messageListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight, so the row looks normal on return from
            // the detail page.
            messageListView.SelectedItem = null;
            BroadcastMessageModel message = e.Item as BroadcastMessageModel;
            // The list is disabled until the push is done, so repeated taps do not open several
            // detail pages.
            messageListView.IsEnabled = false;
            BroadcastMessageDetailPage page = new BroadcastMessageDetailPage(message);
            await Navigation.PushAsync(page);
            messageListView.IsEnabled = true;
        }
    }
}
