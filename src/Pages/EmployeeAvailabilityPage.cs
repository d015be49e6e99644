/*
 * Shows a manager's pending employee availability requests in a list, under two tab-style buttons,
 * with a settings popup, a loading indicator and an empty-list notice laid over the content. The
 * constructor builds the whole view tree once and wires every handler. OnAppearing reloads data
 * each time the page shows: it makes sure a current unit exists, fills and caches App.listEmployee
 * if it is null, then loads pending requests into the list and toggles the notice. Tapping a
 * request or the Manage tab pushes an AvailablePage for an employee from that cached list, so
 * App.listEmployee is state shared by the loader and both handlers.
 */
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
    public class EmployeeAvailabilityPage : ContentPage
    {
        IPopupNavigation navSetting;
        /// <summary>
        /// One popup instance is created in the constructor and reused. TbiSetting_Clicked checks
        /// the popup stack for this exact instance.
        /// </summary>
        PopupSettingAvailability pageSetting;

        Controls.EmployeeAvailabilityListView availableListView;
        RelativeLayout layoutRelativeContent;
        StackLayout layoutMain;
        Label lblNoEmployeeAvailability;
        /// <summary>
        /// Starts hidden with IsRunning already true, so it animates as soon as it is made visible.
        /// </summary>
        Controls.CustomActivityIndicator loadingIndicator;

        Controls.CustomButton btnPendingAvailability;
        Controls.CustomButton btnManageAvailability;
        ToolbarItem tbiSetting;

        public EmployeeAvailabilityPage()
        {
            // Hidden until OnAppearing gets a successful pending-request result with zero items.
            lblNoEmployeeAvailability = new Label
            {
                TextColor = Color.Black,
                Text = "No Pending Request",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                IsVisible = false,
            };

            loadingIndicator = new Controls.CustomActivityIndicator
            {
                IsVisible = false,
                IsRunning = true,
                Color = CustomColor.blue_400.ToFormsColor(),
            };

            // Starts with the blue background, but its text stays black until OnAppearing calls
            // BtnPendingAvailability_Clicked, which sets white text.
            btnPendingAvailability = new Controls.CustomButton
            {
                Text = "Pending Requests",
                TextColor = Xamarin.Forms.Color.Black,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            btnManageAvailability = new Controls.CustomButton
            {
                Text = "Manage Availability",
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            tbiSetting = new ToolbarItem
            {
                Icon = "settings.png",
                Text = "Settings",
            };
            {
                // The enclosing plain block only scopes the grid and measuring lambdas below.
                // Everything built here is reachable from layoutRelativeContent, which becomes the
                // page content after the block.
                Title = "Employee Availability";
                this.navSetting = PopupNavigation.Instance;
                this.pageSetting = new PopupSettingAvailability();
                // Subscribed once here because the same popup instance is shown every time.
                this.pageSetting.PopupSettingAvailabilityOK += PageSetting_PopupSettingAvailabilityOK;

                this.tbiSetting.Clicked += TbiSetting_Clicked;

                ToolbarItems.Add(tbiSetting);

                //Tab button
                var gridButton = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
                };
                // Each button takes one of two equal star-width columns in a single 50-unit row,
                // so the tabs split the width evenly.
                gridButton.Children.Add(btnPendingAvailability, 0, 0);
                gridButton.Children.Add(btnManageAvailability, 1, 0);

                btnPendingAvailability.Clicked += BtnPendingAvailability_Clicked;
                btnManageAvailability.Clicked += BtnManageAvailability_Clicked;

                availableListView = new Controls.EmployeeAvailabilityListView
                {
                    SelectedItem = null,
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.None,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // Navigation is driven by ItemTapped rather than by the selected item.
                availableListView.ItemTapped += AvailableListView_ItemTapped;

                layoutRelativeContent = new RelativeLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                layoutMain = new StackLayout
                {
                    Padding = App.PagePadding,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 10,
                    Children =
                    {
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 10,
                            Children =
                            {
                                gridButton,
                                availableListView,
                            },
                        }
                    }
                };
                // layoutMain fills the relative layout from (0,0) at the parent's full size. The
                // indicator and label are added afterwards, so they are drawn on top of it.
                layoutRelativeContent.Children.Add(layoutMain,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                Func<RelativeLayout, double> getAIWidth = (parent) =>
                {
                    return loadingIndicator.Measure(parent.Width, parent.Height).Request.Width;
                };
                // X centres the indicator on the device width, not the parent's. With DeviceWidth
                // 400 and a requested width of 40, x = 200 - 20 = 180. Y puts its centre at one
                // third of the device height.
                layoutRelativeContent.Children.Add(loadingIndicator,
                     Constraint.RelativeToParent((parent) => { return App.DeviceWidth / 2 - getAIWidth(parent) / 2; }),
                     Constraint.RelativeToParent((parent) => { return App.DeviceHeight / 3 - loadingIndicator.Measure(parent.Width, parent.Height).Request.Height / 2; }));

                Func<RelativeLayout, double> getLabelWidth = (parent) =>
                {
                    return lblNoEmployeeAvailability.Measure(parent.Width, parent.Height).Request.Width;
                };
                Func<RelativeLayout, double> getLabelHeight = (parent) =>
                {
                    return lblNoEmployeeAvailability.Measure(parent.Width, parent.Height).Request.Height;
                };
                layoutRelativeContent.Children.Add(lblNoEmployeeAvailability,
                    Constraint.RelativeToView(layoutMain, (parent, view) =>
                    {
                        // Centres the empty-list notice over the first child of layoutMain (the
                        // inner stack holding the tab grid and list), offset by layoutMain's own
                        // position and the inner stack's.
                        return view.X + layoutMain.Children[0].X + layoutMain.Children[0].Width / 2 - getLabelWidth(parent) / 2;
                    }),
                    Constraint.RelativeToView(layoutMain, (parent, view) =>
                    {
                        // Worked example, taking layoutMain.Y as 0, the inner stack's Y as 10, its
                        // height as 500 and the label's height as 20: 0 + 10 + 250 - 10 = 250.
                        return view.Y + layoutMain.Children[0].Y + layoutMain.Children[0].Height / 2 - getLabelHeight(parent) / 2;
                    })
                );

            }
            Content = layoutRelativeContent;
        }

        /// <summary>
        /// Pops the topmost popup, whichever it is, and does nothing when no popup is open.
        /// </summary>
        private async void PageSetting_PopupSettingAvailabilityOK()
        {
            if (navSetting.PopupStack.Any())
            {
                await navSetting.PopAsync(true);
            }
        }

        private async void TbiSetting_Clicked(object sender, EventArgs e)
        {
            // Skips the push if this popup instance is already on the stack, so repeated taps do
            // not stack it twice.
            if (!(navSetting.PopupStack.Contains(pageSetting)))
            {
                await navSetting.PushAsync(pageSetting, true);
            }
        }

        /// <summary>
        /// Marks Pending as the active tab. ClearValue returns the Manage button's background to
        /// its default instead of a fixed colour. OnAppearing calls this with null arguments, so it
        /// must not use sender or e.
        /// </summary>
        private void BtnPendingAvailability_Clicked(object sender, EventArgs e)
        {
            btnPendingAvailability.BackgroundColor = CustomColor.blue_400.ToFormsColor();
            btnPendingAvailability.TextColor = Color.White;
            btnManageAvailability.TextColor = Color.Black;
            btnManageAvailability.ClearValue(BackgroundColorProperty);
        }

        /// <summary>
        /// Mirrors the Pending highlight. It then opens AvailablePage for the first cached employee
        /// with no request model. If the list is null or empty, only the colours change.
        /// </summary>
        private async void BtnManageAvailability_Clicked(object sender, EventArgs e)
        {
            btnManageAvailability.BackgroundColor = CustomColor.blue_400.ToFormsColor();
            btnManageAvailability.TextColor = Color.White;
            btnPendingAvailability.TextColor = Color.Black;
            btnPendingAvailability.ClearValue(BackgroundColorProperty);

            if (App.listEmployee != null && App.listEmployee.Count > 0)
            {
                await Navigation.PushAsync(new AvailablePage(App.listEmployee[0], null));
            }
        }

        private async void AvailableListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            EmployeeAvailabilityManagerModel model = e.Item as EmployeeAvailabilityManagerModel;

            // Matches the tapped request to a cached employee by full name. If several employees
            // share the name, the first one wins.
            ManagerEmployeeModel employee = App.listEmployee.FirstOrDefault(i => i.EmployeeFullName == model.EmployeeName);

            // No page is opened when no cached employee has that name.
            if (employee != null)
            {
                await Navigation.PushAsync(new AvailablePage(employee, model));
            }
        }

        /// <summary>
        /// Runs on every appearance, so pending requests are fetched again after returning from
        /// AvailablePage. The employee list is fetched only while the cached list is null.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (App.CurrentUnit == null)
            {
                await App.UpdateUnitList();
            }

            // Checked again because UpdateUnitList may still leave no current unit. In that case
            // nothing loads and the tab highlight is not reset.
            if (App.CurrentUnit != null)
            {
                if (App.listEmployee == null)
                {
                    // If this call fails, App.listEmployee stays null, the pending-request fetch
                    // below is skipped, and the next appearance tries again.
                    var result = await ServiceController.GetEmployeeList<List<ManagerEmployeeModel>>(this, App.CurrentUnit.MemberID);

                    if (result.IsOK)
                    {
                        // Sorted by full name before caching, so index 0, which the Manage tab
                        // uses, is the alphabetically first employee.
                        App.listEmployee = result.Result.OrderBy(i => i.EmployeeFullName).ToList();
                    }
                }

                if (App.listEmployee != null)
                {
                    var result = await ServiceController.GetPendingEmployeeAvailability<List<EmployeeAvailabilityManagerModel>>(this, App.CurrentUnit.MemberID);

                    if (result.IsOK)
                    {
                        // On a failed fetch, the list and the notice keep whatever they showed
                        // before.
                        availableListView.ItemsSource = result.Result;

                        if (result.Result.Count > 0)
                        {
                            lblNoEmployeeAvailability.IsVisible = false;
                        }
                        else
                        {
                            lblNoEmployeeAvailability.IsVisible = true;
                        }
                    }
                }

                // Resets the tabs to Pending on each appearance, for example after the Manage tab
                // opened AvailablePage and the user came back.
                BtnPendingAvailability_Clicked(null, null);
            }
        }
    }

}
