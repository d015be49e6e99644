/*
 * Shows a manager the requests off for the current unit. The requests are fetched from the service
 * and grouped in a list by employee, date or job. OnAppearing loads 60 days of records into
 * listRequestOff, and Load More replaces them with 365 days; getRequestOffList then hands the list
 * to SortedList, which rebuilds the groupedRequestOff collection bound to the list view. The
 * Pending/All buttons act as a filter whose state is read back from btnPending's background
 * colour, and every regrouping path repeats that check, keeping only records whose Status is "Not
 * yet approved" while Pending is on. Choosing Job Name reveals a second picker filled with the job
 * names found, which narrows the groups to one job, while tapping a row opens
 * ApproveRequestOffPage and the bottom button opens BlockRequestOffPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class RequestOffPage : ContentPage
    {
        /// <summary>
        /// Records from the last fetch, and null until the first successful load, which the sort
        /// and filter handlers check before regrouping. Each fetch replaces it wholesale, and the
        /// job picker handler replaces it with a date-ordered copy.
        /// </summary>
        List<ManagerRequestOffModel> listRequestOff;
        /// <summary>
        /// Bound once as the list view's ItemsSource, so regrouping clears and refills this same
        /// instance rather than assigning a new one.
        /// </summary>
        ObservableCollection<Grouping<string, ManagerRequestOffModel>> groupedRequestOff;

        RequestOffListView requestoffListView;

        RelativeLayout layoutRelativeContent;
        StackLayout layoutMain, layoutJob;

        Label lblNoRequestOff;
        CustomActivityIndicator loadingIndicator;
        Button btnBlockRequest, btnLoadMore;
        /// <summary>
        /// These two work as a toggle: the active one is painted blue_400 with white text, and that
        /// colour is the only record of whether the Pending filter is on.
        /// </summary>
        CustomButton btnPending, btnAll;
        Picker pickerSort, pickerSortJob;

        public RequestOffPage()
        {
            lblNoRequestOff = new Label
            {
                TextColor = Color.Black,
                Text = "No Requests Off",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                IsVisible = false
            };
            loadingIndicator = new CustomActivityIndicator
            {
                IsVisible = false,
                IsRunning = true,
                Color = CustomColor.blue_400.ToFormsColor()
            };
            btnBlockRequest = new Button
            {
                Text = "Manage Request Dates",
                TextColor = Color.White,
                BackgroundColor = CustomColor.lime_600.ToFormsColor(),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Hidden until a fetch returns records; it sits in the list footer and is hidden again
            // after the 365-day load.
            btnLoadMore = new Button
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Load More",
                IsVisible = false
            };
            // Starts in the blue_400 state, so Pending is the filter in effect before either
            // button is tapped.
            btnPending = new CustomButton
            {
                Text = "Pending Requests",
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            btnAll = new CustomButton
            {
                Text = "All Requests",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            pickerSort = new Picker
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            pickerSortJob = new Picker
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            #region Content
            groupedRequestOff = new ObservableCollection<Grouping<string, ManagerRequestOffModel>>();
            
            // Content page properties
            BackgroundColor = Color.White;
            Title = "Requests Off";

            // All for one relative layout
            layoutRelativeContent = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Main layout
            layoutMain = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = App.PagePadding
            };
            layoutJob = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label
                    {
                        Text = "Job:",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    },
                    pickerSortJob
                }
            };
            // Set before the handler is attached, so this assignment does not trigger a regroup
            // while listRequestOff is still null.
            pickerSortJob.SelectedIndex = 0;
            pickerSortJob.SelectedIndexChanged += PickerSortJob_SelectedIndexChanged;

            // Data display layout
            var gridPendingAll = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition
                    {
                        Height = new GridLength(50, GridUnitType.Absolute)
                    }
                },
                ColumnDefinitions = {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
            gridPendingAll.Children.Add(btnPending, 0, 0);
            gridPendingAll.Children.Add(btnAll, 1, 0);
            btnPending.Clicked += BtnPending_Clicked;
            btnAll.Clicked += BtnAll_Clicked;

            btnBlockRequest.Clicked += BtnBlockRequest_Clicked;

            // Order matters: SortedList maps index 0, 1 and 2 to these three entries.
            pickerSort.Items.Add("Employee");
            pickerSort.Items.Add("Date");
            pickerSort.Items.Add("Job Name");
            pickerSort.SelectedIndex = 0;
            pickerSort.SelectedIndexChanged += PickerSort_SelectedIndexChanged;

            requestoffListView = new RequestOffListView();
            requestoffListView.ItemsSource = groupedRequestOff;
            requestoffListView.SelectedItem = null;
            requestoffListView.HasUnevenRows = true;
            requestoffListView.ItemTapped += RequestoffListView_ItemTapped;
            // Row separators are turned off on iOS only; other platforms keep the default.
            requestoffListView.SeparatorVisibility = Device.RuntimePlatform == "iOS" ? SeparatorVisibility.None : SeparatorVisibility.Default;
            btnLoadMore.Clicked += BtnLoadMore_Clicked;
            requestoffListView.Footer = btnLoadMore;

            layoutMain.Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    gridPendingAll,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                Text = "Sort by:",
                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            },
                            pickerSort
                        }
                    },
                    layoutJob,
                    requestoffListView
                }
            });

            // Functions
            Func<RelativeLayout, double> getBtnWidth = (parent) =>
            {
                return btnBlockRequest.Measure(parent.Width, parent.Height).Request.Width;
            };
            Func<RelativeLayout, double> getBtnHeight = (parent) =>
            {
                return btnBlockRequest.Measure(parent.Width, parent.Height).Request.Height;
            };
            // layoutMain fills the width and stops above btnBlockRequest. Its height is the parent
            // height minus the button's measured height and the bottom padding, e.g. 700 - 44 - 10
            // = 646 for a 700-high parent, a 44-high button and padding of 10.
            layoutRelativeContent.Children.Add(layoutMain,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                })
            );

            Func<RelativeLayout, double> getAIWidth = (parent) =>
            {
                return loadingIndicator.Measure(parent.Width, parent.Height).Request.Width;
            };
            Func<RelativeLayout, double> getAIHeight = (parent) =>
            {
                return loadingIndicator.Measure(parent.Width, parent.Height).Request.Height;
            };
            // Centred horizontally on the device width, with its centre at one third of the device
            // height; these use the device size rather than the parent's.
            layoutRelativeContent.Children.Add(loadingIndicator,
                Constraint.RelativeToParent((parent) => { return App.DeviceWidth / 2 - getAIWidth(parent) / 2; }),
                Constraint.RelativeToParent((parent) => { return App.DeviceHeight / 3 - getAIHeight(parent) / 2; })
            );

            Func<RelativeLayout, double> getLabelWidth = (parent) =>
            {
                return lblNoRequestOff.Measure(parent.Width, parent.Height).Request.Width;
            };
            Func<RelativeLayout, double> getLabelHeight = (parent) =>
            {
                return lblNoRequestOff.Measure(parent.Width, parent.Height).Request.Height;
            };
            // Centres the empty-state label over the first child of layoutMain (the stack holding
            // the buttons, pickers and list), offset by layoutMain's own position.
            layoutRelativeContent.Children.Add(lblNoRequestOff,
                Constraint.RelativeToView(layoutMain, (parent, view) =>
                {
                    return view.X + layoutMain.Children[0].Width / 2 - getLabelWidth(parent) / 2;
                }),
                Constraint.RelativeToView(layoutMain, (parent, view) =>
                {
                    return view.Y + layoutMain.Children[0].Y + layoutMain.Children[0].Height / 2 - getLabelHeight(parent) / 2;
                })
            );

            // Centred on the device width and pinned to the bottom, at the same Y where
            // layoutMain's height ends.
            layoutRelativeContent.Children.Add(btnBlockRequest,
                Constraint.RelativeToParent((parent) =>
                {
                    return App.DeviceWidth / 2 - getBtnWidth(parent) / 2;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                })
            );
            #endregion

            Content = layoutRelativeContent;
        }

        /// <summary>
        /// Regroups by job when the job picker changes: index 0 ("All") keeps every job as its own
        /// group, and any other index keeps only the group for the chosen job name.
        /// </summary>
        void PickerSortJob_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(pickerSortJob.SelectedIndex != -1)
            {
                // Replaces the shared list with a date-ordered copy, so later sorts and filters
                // start from this order.
                listRequestOff = listRequestOff.OrderBy(i => i.Date).ToList();
                foreach (var item in listRequestOff)
                {
                    item.SortBy = "Job Name";
                }
                // With the Pending filter on, only pending requests are regrouped, as in SortedList.
                var listInput = btnPending.BackgroundColor == CustomColor.blue_400.ToFormsColor() ? listRequestOff.Where(em => em.Status == "Not yet approved").ToList() : listRequestOff;
                IEnumerable<IGrouping<string, ManagerRequestOffModel>> sortedList = null;
                if (pickerSortJob.SelectedIndex == 0)
                {
                    sortedList = listInput.GroupBy(emp => emp.JobName);
                }
                else
                {
                    sortedList = listInput.Where(emp => emp.JobName == pickerSortJob.Items[pickerSortJob.SelectedIndex]).GroupBy(emp => emp.JobName);
                }
                groupedRequestOff.Clear();
                foreach (IGrouping<string, ManagerRequestOffModel> item in sortedList)
                {
                    // Within each job group, records are ordered by requestedTime through
                    // SafeDateTime with DateTime.MinValue as its argument.
                    groupedRequestOff.Add(new Grouping<string, ManagerRequestOffModel>(item.Key, item.OrderBy(i => i.requestedTime.SafeDateTime(DateTime.MinValue)).ToList()));
                }

            }
        }

        #region Load More Request Off
        /// <summary>
        /// Fetches 365 days instead of the 60 loaded on appearing. getRequestOffList shows this
        /// button again when records arrive, so it is hidden afterwards and stays hidden until the
        /// next 60-day load shows it.
        /// </summary>
        async void BtnLoadMore_Clicked(object sender, EventArgs e)
        {
            loadingIndicator.IsVisible = IsBusy = true;
            await getRequestOffList(365);
            btnLoadMore.IsVisible = false;
            loadingIndicator.IsVisible = IsBusy = false;
        }
        #endregion

        /// <summary>
        /// Reapplies the current Pending/All filter before regrouping, because SortedList itself
        /// does no filtering.
        /// </summary>
        void PickerSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listRequestOff != null)
            {
                if (btnPending.BackgroundColor == CustomColor.blue_400.ToFormsColor())
                {
                    SortedList(listRequestOff.Where(em => em.Status == "Not yet approved").ToList());
                }
                else
                {
                    SortedList(listRequestOff);
                }
            }
        }

        /// <summary>
        /// Groups the given records by the sort picker's choice and refills groupedRequestOff;
        /// callers filter first. Each branch stamps SortBy on every record, which changes the same
        /// objects held in listRequestOff, and hides the empty label even when listInput is empty.
        /// For any index other than 0, 1 or 2 nothing changes.
        /// </summary>
        void SortedList(List<ManagerRequestOffModel> listInput)
        {
            if (pickerSort.SelectedIndex == 0)
            {
                layoutJob.IsVisible = false;
                // Employee sort: groups follow employee name order, and rows inside a group go by
                // StartTime, then requestedTime.
                listInput = listInput.OrderBy(e => e.EmployeeName).ToList();
                foreach (var item in listInput)
                {
                    item.SortBy = "Employee";
                }
                var sortedList = listInput.GroupBy(emp => emp.EmployeeName);
                groupedRequestOff.Clear();
                foreach (IGrouping<string, ManagerRequestOffModel> item in sortedList)
                {
                    groupedRequestOff.Add(new Grouping<string, ManagerRequestOffModel>(item.Key, item.OrderBy(i => i.StartTime).ThenBy(i => i.requestedTime.SafeDateTime(DateTime.MinValue)).ToList()));
                }
                lblNoRequestOff.IsVisible = false;
            }
            else if (pickerSort.SelectedIndex == 1)
            {
                layoutJob.IsVisible = false;
                listInput = listInput.OrderBy(e => e.Date).ToList();
                foreach (var item in listInput)
                {
                    item.SortBy = "Date";
                }
                // Groups by the long-date string ("D" pattern of the current culture) of Date, so
                // records on the same calendar day share a group whatever their time.
                // Convert.ToDateTime throws FormatException on a Date string it cannot parse.
                var sortedList = listInput.GroupBy(emp => Convert.ToDateTime(emp.Date).ToString("D"));
                groupedRequestOff.Clear();
                foreach (IGrouping<string, ManagerRequestOffModel> item in sortedList)
                {
                    groupedRequestOff.Add(new Grouping<string, ManagerRequestOffModel>(item.Key, item.OrderBy(i => i.requestedTime.SafeDateTime(DateTime.MinValue)).ToList()));
                }
                lblNoRequestOff.IsVisible = false;
            }
            else if (pickerSort.SelectedIndex == 2)
            {
                layoutJob.IsVisible = true;
                // Rebuilds the job picker: "All" at index 0, followed by each job name in the
                // order the groups appear below.
                pickerSortJob.Items.Clear();
                pickerSortJob.Items.Add("All");
                // If the index changes here, the job handler runs and regroups; the loop below
                // then clears and refills the groups anyway.
                pickerSortJob.SelectedIndex = 0;
                
                // Group keys come out in order of each job's earliest Date, because the list is
                // date-sorted before GroupBy, which keeps first-seen order.
                listInput = listInput.OrderBy(e => e.Date).ToList();
                foreach (var item in listInput)
                {
                    item.SortBy = "Job Name";
                }
                var sortedList = listInput.GroupBy(emp => emp.JobName);
                groupedRequestOff.Clear();
                foreach (IGrouping<string, ManagerRequestOffModel> item in sortedList)
                {
                    pickerSortJob.Items.Add(item.Key);
                    groupedRequestOff.Add(new Grouping<string, ManagerRequestOffModel>(item.Key, item.OrderBy(i => i.requestedTime.SafeDateTime(DateTime.MinValue)).ToList()));
                }
                lblNoRequestOff.IsVisible = false;
            }
        }

        /// <summary>
        /// Marks All as active by painting it blue_400 and resetting Pending to its default
        /// colours, which turns the Pending filter off for every later regroup.
        /// </summary>
        void BtnAll_Clicked(object sender, EventArgs e)
        {
            btnAll.BackgroundColor = CustomColor.blue_400.ToFormsColor();
            btnAll.TextColor = Color.White;

            btnPending.ClearValue(Button.TextColorProperty);
            btnPending.ClearValue(VisualElement.BackgroundColorProperty);

            // With no records loaded there is nothing to regroup, so only the button colours
            // change.
            if (listRequestOff != null && listRequestOff.Count > 0)
            {
                SortedList(listRequestOff);
            }
        }

        /// <summary>
        /// Mirror of BtnAll_Clicked: makes Pending the active filter and regroups only records
        /// whose Status is "Not yet approved".
        /// </summary>
        void BtnPending_Clicked(object sender, EventArgs e)
        {
            btnPending.BackgroundColor = CustomColor.blue_400.ToFormsColor();
            btnPending.TextColor = Color.White;

            btnAll.ClearValue(VisualElement.BackgroundColorProperty);
            btnAll.ClearValue(Button.TextColorProperty);

            if (listRequestOff != null && listRequestOff.Count > 0)
            {
                SortedList(listRequestOff.Where(em => em.Status == "Not yet approved").ToList());
            }
        }

        void BtnBlockRequest_Clicked(object sender, EventArgs e)
        {
            var blockRequestOffPage = new BlockRequestOffPage();
            // The push is not awaited; the handler returns while navigation proceeds.
            Navigation.PushAsync(blockRequestOffPage);
        }

        #region Lifecycles
        /// <summary>
        /// Shows the spinner, makes sure a current unit exists, loads 60 days of requests and
        /// resets the filter to Pending.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            loadingIndicator.IsVisible = IsBusy = true;
            try
            {
                // If no unit is selected yet, the unit list is refreshed once; if there is still
                // none, nothing is loaded and the list stays as it was.
                if (App.CurrentUnit == null)
                {
                    await App.UpdateUnitList();
                }
                if (App.CurrentUnit != null)
                {
                    Title = "Requests Off - " + App.CurrentUnit.MemberName;
                    await getRequestOffList(60);
                    if (listRequestOff != null && listRequestOff.Count > 0)
                    {
                        // getRequestOffList has already grouped the data; this call also restores
                        // the Pending button colours in case All was chosen before leaving the
                        // page.
                        BtnPending_Clicked(null, null);
                    }
                }
                if (App.AllowChat)
                {
                    await App.UpdateMenuIcon();
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported to App Center with the page location, unit, username
                // and device details instead of leaving this async void method. The spinner is
                // hidden below in either case.
                var crashDetails = new Dictionary<string, string> {
                    { "Location", "On Appearing in RequestOff page" },
                    { "UnitID", App.CurrentUnit?.MemberID.ToString() },
                    { "Username", Settings.Username },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel }
                };
                Crashes.TrackError(ex, crashDetails);
            }
            loadingIndicator.IsVisible = IsBusy = false;
        }
        #endregion

        #region Request off server function
        void RequestoffListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast yields null if the tapped item is not a request model; the full
            // listRequestOff is passed to the approval page along with it.
            var requestOff = e.Item as ManagerRequestOffModel;
            Navigation.PushAsync(new ApproveRequestOffPage(requestOff, listRequestOff));
            // Clearing the selection removes the row highlight after the tap.
            requestoffListView.SelectedItem = null;
        }

        /// <summary>
        /// Passes days to the service (60 or 365 from the callers) for the current unit, so
        /// App.CurrentUnit must be non-null. On success it replaces listRequestOff and regroups it
        /// under the current filter. On failure the existing list and groups are left untouched.
        /// </summary>
        async Task getRequestOffList(int days)
        {
            ServiceResult<List<ManagerRequestOffModel>> result = await ServiceController.
                GetRequestOffList<List<ManagerRequestOffModel>> (this, App.CurrentUnit.MemberID, days);

            if (result.IsOK)
            {
                groupedRequestOff.Clear();

                // A null result becomes an empty list, so the count check below and later handlers
                // never see null after a successful call.
                listRequestOff = result.Result != null ? result.Result : new List<ManagerRequestOffModel>();

                if (listRequestOff.Count > 0)
                {
                    if (btnPending.BackgroundColor == CustomColor.blue_400.ToFormsColor())
                    {
                        SortedList(listRequestOff.Where(em => em.Status == "Not yet approved").ToList());
                    }
                    else
                    {
                        SortedList(listRequestOff);
                    }
                    btnLoadMore.IsVisible = true;
                }
                else
                {
                    // Shown only when the service returns no records at all. If Pending filters
                    // out every record, the groups end up empty but the label stays hidden.
                    lblNoRequestOff.IsVisible = true;
                }
            }
            else
            {
                // On failure only IsBusy is reset here; the callers also reset it and hide the
                // spinner afterwards.
                IsBusy = false;
            }
        }
        #endregion
    }
}
