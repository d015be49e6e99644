/*
 * Shows the current unit's employees as a list grouped by the upper-cased first letter of their
 * full name, with a search box that switches to a flat list of employees whose first or last name
 * starts with the typed text. Each time the page appears, it makes sure a current unit exists,
 * fetches that unit's employees sorted by full name, rebuilds the groups, and replays the search
 * box's text through the search handler. A loading indicator and a "No employee" label sit on top
 * of the list inside a relative layout, and tapping an employee opens a detail page.
 */
using Microsoft.AppCenter.Crashes;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class EmployeesPage : ContentPage
    {
        /// <summary>
        /// Sorted result of the last successful fetch, also copied to App.listEmployee; it stays
        /// null until a fetch returns data, which is why the search handler checks for null.
        /// </summary>
        List<ManagerEmployeeModel> listEmployee;
        /// <summary>
        /// Groups keyed by a one-letter string; getEmployeeList replaces this instance on every
        /// successful fetch.
        /// </summary>
        ObservableCollection<Grouping<string, ManagerEmployeeModel>> groupedEmployee = new ObservableCollection<Grouping<string, ManagerEmployeeModel>>();

        EmployeeListView employeeListView;
        RelativeLayout layoutRelativeContent;
        StackLayout layoutMain;
        Entry entrySearch;
        Label lblNoEmployee;

        /// <summary>
        /// Shown only while OnAppearing is loading; IsRunning stays true, so visibility alone turns
        /// it on and off.
        /// </summary>
        CustomActivityIndicator loadingIndicator;

        public EmployeesPage()
        {
            entrySearch = new Entry
            {
                Placeholder = "Search",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                PlaceholderColor = Color.Gray,
                BackgroundColor = Color.White
            };

            lblNoEmployee = new Label()
            {
                TextColor = Color.Black,
                Text = "No employee",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                IsVisible = false
            };

            loadingIndicator = new CustomActivityIndicator()
            {
                IsVisible = false,
                IsRunning = true,
                Color = CustomColor.blue_400.ToFormsColor()
            };
            {
                BackgroundColor = Color.White;
                Title = "Employees";

                //Relative Layout
                layoutRelativeContent = new RelativeLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Holds the search bar at child 0 and the list view at child 1; the label's
                // position constraints read Children[1], so adding or reordering children here
                // moves the label.
                layoutMain = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };

                //SearchBar Layout
                layoutMain.Children.Add(new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                BackgroundColor = CustomColor.lime_300.ToFormsColor(),
                                Children = { entrySearch },
                                Padding = new Thickness (8),
                                Spacing = 16
                            }
                    }
                });

                employeeListView = new EmployeeListView();
                employeeListView.SelectedItem = null;
                employeeListView.HasUnevenRows = true;
                employeeListView.ItemTapped += EmployeeListView_ItemTapped;
                employeeListView.SeparatorVisibility = SeparatorVisibility.None;
                employeeListView.VerticalOptions = LayoutOptions.FillAndExpand;
                entrySearch.TextChanged += EntrySearch_TextChanged;

                layoutMain.Children.Add(employeeListView);

                // The main stack fills the whole relative layout from the origin, so the indicator
                // and label added after it are drawn on top of it.
                layoutRelativeContent.Children.Add(layoutMain,
                     Constraint.Constant(0),
                     Constraint.Constant(0),
                     Constraint.RelativeToParent(parent =>
                     {
                         return parent.Width;
                     }),
                     Constraint.RelativeToParent((parent) =>
                     {
                         return parent.Height;
                     })
                 );

                // The indicator's requested width is subtracted from both its x and y positions.
                Func<RelativeLayout, double> getAIWidth = parent =>
                {
                    return loadingIndicator.Measure(parent.Width, parent.Height).Request.Width;
                };

                layoutRelativeContent.Children.Add(loadingIndicator,
                     Constraint.RelativeToParent(parent =>
                     {
                         // Centres against App.DeviceWidth rather than the parent's width, and
                         // places the indicator a third of the way down App.DeviceHeight; for
                         // example, a device width of 400 and an indicator width of 40 give x =
                         // 200 - 20 = 180.
                         return ((App.DeviceWidth / 2) - (getAIWidth(parent) / 2));
                     }),
                     Constraint.RelativeToParent(parent =>
                     {
                         return ((App.DeviceHeight / 3) - (getAIWidth(parent) / 2));
                     })
                 );

                Func<RelativeLayout, double> getLabelWidth = parent =>
                {
                    return lblNoEmployee.Measure(parent.Width, parent.Height).Request.Width;
                };

                Func<RelativeLayout, double> getLabelHeight = parent =>
                {
                    return lblNoEmployee.Measure(parent.Width, parent.Height).Request.Height;
                };

                layoutRelativeContent.Children.Add(lblNoEmployee,
                     Constraint.RelativeToView(layoutMain, (parent, view) =>
                     {
                         // Centres the label over the list view: for a 360-wide list and a
                         // 100-wide label with layoutMain at x 0, x = 0 + 180 - 50 = 130.
                         return view.X + (layoutMain.Children[1].Width / 2) - (getLabelWidth(parent) / 2);
                     }),
                     Constraint.RelativeToView(layoutMain, (parent, view) =>
                     {
                         // Adds the list view's Y inside the stack (below the search bar), then
                         // half the list height, minus half the label height, so the label sits in
                         // the middle of the list area.
                         return view.Y + layoutMain.Children[1].Y + (layoutMain.Children[1].Height / 2) - (getLabelHeight(parent) / 2);
                     })
                 );
            }

            Content = layoutRelativeContent;
        }

        /// <summary>
        /// This runs on every appearance, including returning from the detail page, so the list is
        /// fetched again each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            loadingIndicator.IsVisible = IsBusy = true;

            // The unit list is refreshed only when no unit is selected; if it is still null
            // afterwards, nothing is fetched and the title stays unchanged.
            if (App.CurrentUnit == null)
            {
                await App.UpdateUnitList();
            }

            if (App.CurrentUnit != null)
            {
                Title = "Employees - " + App.CurrentUnit.MemberName;
                await getEmployeeList();
            }

            if (App.AllowChat)
            {
                await App.UpdateMenuIcon();
            }

            loadingIndicator.IsVisible = IsBusy = false;
        }

        /// <summary>
        /// Only ManagerEmployeeModel items open a detail page, and the push is not awaited; the
        /// selection is cleared in every case, so the same row can be tapped again.
        /// </summary>
        private void EmployeeListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is ManagerEmployeeModel selectedEmployee)
            {
                Navigation.PushAsync(new EmployeeDetailPage(selectedEmployee));
            }
            employeeListView.SelectedItem = null;
        }

        async Task getEmployeeList()
        {
            try
            {
                var serviceResult = await ServiceController.GetEmployeeList<List<ManagerEmployeeModel>>(this, App.CurrentUnit.MemberID);

                // On a non-OK result the method returns early and leaves the existing list and
                // groups as they were; an OK result with a null Result keeps the previous
                // listEmployee.
                if (serviceResult.IsOK)
                {
                    if (serviceResult.Result != null)
                    {
                        // Sorting first keeps members alphabetical within each group and makes
                        // groups appear in the order their letters first occur in the sorted list.
                        listEmployee = serviceResult.Result.OrderBy(e => e.EmployeeFullName).ToList();
                        App.listEmployee = listEmployee;
                    }
                }
                else
                {
                    IsBusy = false;
                    return;
                }

                groupedEmployee.Clear();
                // A fresh collection is created rather than reusing the cleared one, so
                // ItemsSource must be reassigned below, through the search box's current filter.
                groupedEmployee = new ObservableCollection<Grouping<string, ManagerEmployeeModel>>();

                if (listEmployee.Count > 0)
                {
                    // The key is the upper-cased first character of the full name, so "anna Berg"
                    // and "Adam Cole" both land in group "A".
                    foreach (var employeeGroup in listEmployee.GroupBy(emp => emp.EmployeeFullName.ToUpper()[0].ToString()))
                    {
                        groupedEmployee.Add(new Grouping<string, ManagerEmployeeModel>(employeeGroup.Key, employeeGroup.ToList()));
                    }

                    lblNoEmployee.IsVisible = false;
                }
                else
                {
                    lblNoEmployee.IsVisible = true;
                }

                // Replays the current text with a null old value, and null text becomes "", so an
                // empty box assigns the new grouped collection with grouping on, while existing
                // search text re-filters the fresh list.
                EntrySearch_TextChanged(entrySearch, new TextChangedEventArgs(null, entrySearch.Text ?? ""));
            }
            catch (Exception ex)
            {
                var data = new Dictionary<string, string>()
                {
                    { "Location" , "getEmployeeList in Employee page" },
                    { "Username" , Settings.Username},
                    { "UnitID" , App.CurrentUnit.MemberID.ToString()},
                    { "DeviceID", App.DeviceID},
                    { "Device model", App.DeviceModel}
                };

                Crashes.TrackError(ex, data);
            }
        }

        /// <summary>
        /// A filter that is empty or only whitespace shows the groups; any other text shows a flat,
        /// ungrouped list. For example, "jo" matches FirstName "John" or LastName "Jones"
        /// regardless of case, but not "Mary Johnson", because only first- and last-name prefixes
        /// are tested.
        /// </summary>
        void EntrySearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                var filter = e.NewTextValue.ToLower().Trim();

                if (string.IsNullOrEmpty(filter))
                {
                    employeeListView.ItemsSource = groupedEmployee;
                    employeeListView.IsGroupingEnabled = true;
                }
                else
                {
                    // Grouping is turned off before ItemsSource becomes a flat sequence of
                    // employees rather than groups.
                    employeeListView.IsGroupingEnabled = false;
                    if (listEmployee != null)
                    {
                        // Where is lazy, so the filter runs when the list view enumerates the
                        // results, against whatever listEmployee held at this moment.
                        var employeeSearchResult = listEmployee.Where(emp => (emp.FirstName.ToLower().StartsWith(filter) || emp.LastName.ToLower().StartsWith(filter)));
                        if (employeeSearchResult != null)
                            employeeListView.ItemsSource = employeeSearchResult;
                    }
                }
            }
        }
    }
}
