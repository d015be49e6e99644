/*
 * Shows a popup with two switches for the chat and schedule push notification settings and writes
 * each change back as soon as it is made. The constructor first loads both switches from Settings,
 * then attaches their Toggled handlers, then builds a dimmed full-screen layout with a centered
 * white card. Flipping the schedule switch only updates Settings. Flipping the chat switch also
 * posts the new value and the device's identifiers to the server, and shows an alert if that
 * request fails. The OK button does not close the popup; it only raises
 * PopupPushNotificationSettingPageOK for whatever handler is subscribed.
 */
using Rg.Plugins.Popup.Pages;
using DalviTec.Helpers;
using DalviTec.Models;
using System;
using Xamarin.Forms;
using DalviTec.Services;

namespace DalviTec.Pages
{
    public class PopupPushNotificationSettingPage : PopupPage
    {
        /// <summary>
        /// Raised by the OK button through a null-conditional invoke, so pressing OK does nothing
        /// unless some handler is attached.
        /// </summary>
        public event PopupPushNotificationSettingPageHandler PopupPushNotificationSettingPageOK;
        public delegate void PopupPushNotificationSettingPageHandler();

        StackLayout layoutChatNotification = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand
        },
        layoutScheduleNotification = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        Switch switchChatNotification = new Switch
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center
        },
        switchScheduleNotification = new Switch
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

        public PopupPushNotificationSettingPage()
        {
            layoutChatNotification.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Chat Notifications"
            });
            layoutChatNotification.Children.Add(switchChatNotification);
            layoutScheduleNotification.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Schedule Notification"
            });
            layoutScheduleNotification.Children.Add(switchScheduleNotification);

            // The stored value is assigned before the handler is attached, so loading it does not
            // trigger a server post for a change the user never made.
            switchChatNotification.IsToggled = Settings.SettingChatPushNotificationSwitch;
            switchChatNotification.Toggled += SwitchChatNotification_Toggled;

            switchScheduleNotification.IsToggled = Settings.SettingSchedulePushNotificationSwitch;
            switchScheduleNotification.Toggled += SwitchScheduleNotification_Toggled;

            btnOK.Clicked += BtnOK_Clicked;

            Content = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Children =
                {
                    new StackLayout
                    {
                        // Card width is a fraction of App.DeviceWidth: 0.7 on Android tablets, 0.9
                        // on other Android devices and 0.75 elsewhere. For example, an Android
                        // phone 400 wide gets a card 360 wide.
                        WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.Android ? (Device.Idiom == TargetIdiom.Tablet ?  0.7 : 0.9) : 0.75),
                        Padding = Device.OS == TargetPlatform.Android ? (Device.Idiom == TargetIdiom.Tablet ?  40 : 10) : 20,
                        Spacing = Device.OS == TargetPlatform.Android && Device.Idiom == TargetIdiom.Tablet ? 40 : 10,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children = {
                            new Label
                            {
                                Text = "Notification Settings",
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
                            layoutChatNotification,
                            layoutScheduleNotification,
                            btnOK
                        }
                    }
                }
            };
        }

        private void SwitchScheduleNotification_Toggled(object sender, ToggledEventArgs e)
        {
            // Only the local setting changes here; unlike the chat switch, no request is sent for
            // the schedule value.
            Settings.SettingSchedulePushNotificationSwitch = switchScheduleNotification.IsToggled;
        }

        private async void SwitchChatNotification_Toggled(object sender, ToggledEventArgs e)
        {
            // The local setting is written before the request is sent and is kept whether or not
            // the post succeeds.
            Settings.SettingChatPushNotificationSwitch = switchChatNotification.IsToggled;

            // SettingValue comes from e.Value, the switch's new state, and is sent with
            // Constant.ClientId and the device platform and ID.
            NotificationSettingModel notificationChatSettingModel = new NotificationSettingModel
            {
                TokenType = Constant.ClientId,
                DevicePlatform = App.DevicePlatform,
                DeviceID = App.DeviceID,
                SettingValue = e.Value
            };

            // send chat setting update request to server
            var result = await ServiceController.PostChatNotificationSetting<bool>(this, notificationChatSettingModel);
            // On failure only an alert is shown; the switch and the local setting keep their new
            // value.
            if (!result.IsOK)
            {
                CustomDisplayAlert customDisplayAlert = new CustomDisplayAlert(this, "Oops! Something went wrong", "Can't update the chat setting. Please try again later", "OK");
                customDisplayAlert.Show();
            }
        }

        private void BtnOK_Clicked(object sender, EventArgs e)
        {
            PopupPushNotificationSettingPageOK?.Invoke();
        }
    }
}
