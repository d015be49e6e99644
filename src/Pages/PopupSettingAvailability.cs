/*
 * Shows a popup with one switch that controls whether employees of the current store may edit
 * their availabilities. The value is loaded from the server and saved back only after the user
 * confirms. Each time the page appears, OnAppearing fetches the setting for App.CurrentUnit and
 * records it in originalValue as well as on the switch. BtnOK_Clicked compares the switch with
 * that recorded value. With no change it raises PopupSettingAvailabilityOK at once; otherwise it
 * asks for confirmation and, on Yes, posts the new value before raising the same event.
 */
using Rg.Plugins.Popup.Pages;
using DalviTec.Helpers;
using DalviTec.Models;
using System;
using Xamarin.Forms;
using DalviTec.Services;

namespace DalviTec.Pages
{
    public class PopupSettingAvailability : PopupPage
    {
        public event PopupSettingAvailabilityHandler PopupSettingAvailabilityOK;
        public delegate void PopupSettingAvailabilityHandler();

        StackLayout layoutSettings = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        Switch switchSettings = new Switch
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center
        };

        Button btnOK = new Button
        {
            Text = "OK",
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            TextColor = Color.White
        };

        /// <summary>
        /// Holds the value last loaded from the server. If the load fails it stays false, so the
        /// switch's initial off position counts as unchanged.
        /// </summary>
        private bool originalValue = false;

        public PopupSettingAvailability()
        {
            layoutSettings.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Allow employees to edit their availabilities"
            });
            layoutSettings.Children.Add(switchSettings);

            btnOK.Clicked += BtnOK_Clicked;

            Content = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Children =
                {
                    new StackLayout
                    {
                        WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.Android ? (Device.Idiom == TargetIdiom.Tablet ?  0.7 : 0.9) : 0.75),
                        Padding = Device.OS == TargetPlatform.Android ? (Device.Idiom == TargetIdiom.Tablet ?  40 : 10) : 20,
                        Spacing = Device.OS == TargetPlatform.Android && Device.Idiom == TargetIdiom.Tablet ? 40 : 10,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children = {
                            new Label
                            {
                                Text = "Employee availability",
                                FontAttributes = FontAttributes.Bold,
                                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                TextColor = Color.Black
                            },
                            new BoxView
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 1d,
                                Color = CustomColor.gray_300.ToFormsColor()
                            },
                            layoutSettings,
                            btnOK
                        }
                    }
                }
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so a successful load overwrites whatever position the
            // switch had.
            var result = await ServiceController.GetEmployeeAvailabilitySetting<bool>(this, App.CurrentUnit.MemberID);

            if (result.IsOK)
            {
                // The chained assignment keeps the switch and originalValue equal, so pressing OK
                // without touching the switch skips the confirmation.
                switchSettings.IsToggled = originalValue = result.Result;
            }
        }

        private void BtnOK_Clicked(object sender, EventArgs e)
        {
            if(switchSettings.IsToggled != originalValue)
            {
                // The No button raises the OK event without posting anything, so the server keeps
                // its previous value.
                var question = new CustomDisplayAlert(this, "Save Changes?", $"Are you sure you want to turn {(switchSettings.IsToggled ? "on" : "off")} the employee availability feature for the store {App.CurrentUnit.MemberName}?", "No", async () =>
                {
                    PopupSettingAvailabilityOK?.Invoke();
                }, "Yes", async () =>
                {
                    // The setting is sent as "Y" or "N" rather than a bool, keyed to the current
                    // store's MemberID.
                    EmployeeAvailabilitySettingModel employeeAvailabilitySettingModel = new EmployeeAvailabilitySettingModel
                    {
                        UnitID = App.CurrentUnit.MemberID,
                        Setting = switchSettings.IsToggled ? "Y" : "N"
                    };
                    var result = await ServiceController.PostEmployeeAvailabilitySetting<bool>(this, employeeAvailabilitySettingModel);

                    if (!result.IsOK)
                    {
                        CustomDisplayAlert customDisplayAlert = new CustomDisplayAlert(this, "Oops! Something went wrong", "Can't update the availability setting. Please try again later", "OK");
                        customDisplayAlert.Show();
                    }
                    // Raised after the post whether it succeeded or not, after any failure alert
                    // has been shown.
                    PopupSettingAvailabilityOK?.Invoke();
                });
                question.Show();
            }
            else
            {
                PopupSettingAvailabilityOK?.Invoke();
            }
        }
    }
}
