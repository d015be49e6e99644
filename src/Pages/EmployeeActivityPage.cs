/*
 * Shows one employee's activity log as a swipeable carousel of three pages, Request Off, Shift
 * Trade and Request To Work, with a tab strip pinned at the bottom. The constructor builds the
 * carousel and the tabs and binds both to Pages and CurrentPage on the binding context. That
 * context stays empty until OnAppearing fetches the activity, splits it by Type and sets a
 * SwitcherPageViewModel. SpacingConverter turns a page list into one equal-width column per page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Services;
using Xamarin.Forms;
using DalviTec.Models;

namespace DalviTec.Pages
{
    public class EmployeeActivityPage : ContentPage
    {
        View _tabs;
        RelativeLayout relativeLayout;
        SwitcherPageViewModel viewModel;
        ManagerEmployeeModel model;
        List<EmployeeActivityModel> listRequestOff, listShiftTrade, listRequestToWork, listActivity;
        ToolbarItem tbiSetting;
        public EmployeeActivityPage(ManagerEmployeeModel inputModel)
        {
            tbiSetting = new ToolbarItem
            {
                Icon = "setting.png",
                Text = "Settings"
            };

            model = inputModel;
            listRequestOff = new List<EmployeeActivityModel>();
            listShiftTrade = new List<EmployeeActivityModel>();
            listRequestToWork = new List<EmployeeActivityModel>();

            Title = model.EmployeeFullName + "'s Activity Log";

            relativeLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var pagesCarousel = CreatePagesCarousel();

            _tabs = CreateTabsContainer();

            // Both functions measure the tab strip against the current parent size, so the tabs'
            // position follows their requested size rather than a fixed height.
            Func<RelativeLayout, double> getTabsWidth = (parent) => _tabs.Measure(parent.Width, parent.Height).Request.Width;
            Func<RelativeLayout, double> getTabsHeight = (parent) => _tabs.Measure(parent.Width, parent.Height).Request.Height;

            // The carousel takes the full width and the height left above the tabs. For example,
            // with a parent 600 high and tabs requesting 50, the carousel is 550 high.
            relativeLayout.Children.Add(pagesCarousel,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height - _tabs.Measure(parent.Width, parent.Height).Request.Height));
            // The tabs are centred horizontally and sit on the bottom edge. For example, with a
            // parent 400 wide and tabs requesting 300, x is 400/2 - 300/2 = 50.
            relativeLayout.Children.Add(_tabs,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width / 2
                                - getTabsWidth(parent) / 2),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height
                                - getTabsHeight(parent)
                ),
                widthConstraint: null,
                heightConstraint: null);

            Content = relativeLayout;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The full name is split on single spaces. The first part becomes the first name and
            // the second part, if any, the last name, so "A B C" sends A and B and drops C.
            string[] namesArr = model.EmployeeFullName.Split(new string[] { " " }, StringSplitOptions.None);
            if (namesArr.Length > 0)
            {
                model.FirstName = namesArr[0];
                model.LastName = namesArr.Length > 1 ? namesArr[1] : string.Empty;

                // Runs on every appearance, so the lists and the view model are rebuilt each time
                // the page shows. A failed call leaves the previous binding context in place.
                ServiceResult<List<EmployeeActivityModel>> retResult = await ServiceController.GetEmployeeActivity<List<EmployeeActivityModel>>(this, App.CurrentUnit.MemberID, model.EmployeeID, model.FirstName, model.LastName);

                if (retResult.IsOK)
                {
                    listActivity = retResult.Result;

                    // Matching is exact on the Type string, so entries with any other Type appear
                    // on none of the pages.
                    listRequestOff = listActivity.Where(i => i.Type == "Request Off").ToList();
                    listShiftTrade = listActivity.Where(i => i.Type == "Shift Trade").ToList();
                    listRequestToWork = listActivity.Where(i => i.Type == "Request To Work").ToList();

                    // This order is the order of the carousel pages and the tabs. Only Shift Trade
                    // turns on HasPicker.
                    var pages = new List<EmployeeActivityViewModel>
                    {
                        new EmployeeActivityViewModel
                        {
                            Title="Request Off",
                            ImageSource="requestoff.png",
                            List=listRequestOff,
                            NoItem="No requests off",
                            HasPicker=false
                        },
                        new EmployeeActivityViewModel
                        {
                            Title="Shift Trade",
                            ImageSource="trade.png",
                            List=listShiftTrade,
                            NoItem="No shift trades",
                            HasPicker=true
                        },
                        new EmployeeActivityViewModel
                        {
                            Title="Request To Work",
                            ImageSource="work.png",
                            List=listRequestToWork,
                            NoItem="No requests to work",
                            HasPicker=false
                        },
                    };

                    viewModel = new SwitcherPageViewModel(pages);
                    // Setting the binding context is what fills the carousel and the tabs that
                    // were bound in the constructor.
                    BindingContext = viewModel;

                }
            }
        }

        CarouselLayout CreatePagesCarousel()
        {

            var pagesCarousel = new CarouselLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IndicatorStyle = CarouselLayout.IndicatorStyleEnum.Tabs,
                ItemTemplate = new DataTemplate(typeof(EmployeeActivityView))
            };

            // Bound by property name to the page's binding context, so these bindings resolve only
            // after OnAppearing sets it.
            pagesCarousel.SetBinding(CarouselLayout.ItemsSourceProperty, nameof(viewModel.Pages));
            // Two-way, so swiping the carousel writes CurrentPage back to the view model, and the
            // tabs are bound to the same property.
            pagesCarousel.SetBinding(CarouselLayout.SelectedItemProperty, nameof(viewModel.CurrentPage), mode: BindingMode.TwoWay);
            return pagesCarousel;
        }

        View CreateTabsContainer()
        {
            var container = new StackLayout()
            {
                Padding = new Xamarin.Forms.Thickness(5, 5),
                Children = {
                    CreateTabs()
                }
            };
            return container;
        }

        View CreateTabs()
        {
            var tabs = new PagerIndicatorTabs()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            // A single star row lets the tab row take the available height.
            tabs.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });

            tabs.SetBinding(PagerIndicatorTabs.ItemsSourceProperty, nameof(viewModel.Pages));
            tabs.SetBinding(PagerIndicatorTabs.SelectedItemProperty, nameof(viewModel.CurrentPage));

            return tabs;
        }
    }

    public class SpacingConverter : IValueConverter
    {
        /// <summary>
        /// Builds one star-width column per page, so three pages give three columns, each a third
        /// of the width. The value has to be a sequence of EmployeeActivityViewModel; anything else
        /// makes input null and the loop throws.
        /// </summary>
        public object Convert(object value, Type targetType,
                object parameter, CultureInfo culture)
        {
            var input = value as System.Collections.Generic.IEnumerable<EmployeeActivityViewModel>;

            var columns = new ColumnDefinitionCollection();
            foreach (var item in input)
            {
                columns.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
            }
            return columns;
        }
        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            // Only the one-way conversion is supported.
            throw new NotSupportedException();
        }
    }
}
