/*
 * Shows a popup that asks for a host name: a prompt, a text entry, a red message label and a row
 * with OK and Cancel buttons, all in a white box centred over a half-transparent black backdrop.
 * The box's width, padding and spacing depend on platform and device idiom. Code holding the page
 * reads the typed text through ServerUrl and can reach the public buttons and the IsBtnOKClicked
 * flag.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using DalviTec.Helpers;

namespace DalviTec.Pages
{
    public class ServerUrlPopupPage : PopupPage
    {
        private StackLayout popupServer;
        /// <summary>
        /// Public, with no Clicked handler attached inside this class.
        /// </summary>
        public Button btnOK;
        public Button btnCancel;
        private Entry entryServerUrl;
        private Label lblCheckServerUrl;
        public bool IsBtnOKClicked { get; set; }
        /// <summary>
        /// Returns the entry's raw text: not trimmed, and null when nothing has been typed.
        /// </summary>
        public string ServerUrl { get { return entryServerUrl.Text; } }

        public ServerUrlPopupPage()
        {
            // Created before the layout below because the grid and the inner stack place these
            // same instances.
            btnOK = new Button() { Text = "OK", HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor(), TextColor = Color.White };
            btnCancel = new Button() { Text = "Cancel", HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black };
            entryServerUrl = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black, BackgroundColor = CustomColor.bluegray_100.ToFormsColor() };
            // Starts as a single space rather than empty, so the message line already takes up a
            // line of text height.
            lblCheckServerUrl = new Label() { Text = " ", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = Color.Red };

            // One row of a fixed 50 units with two equal star columns, so OK (column 0) and Cancel
            // (column 1) each get half of the row.
            var grid = new Grid
            {
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            grid.Children.Add(btnOK, 0, 0);
            grid.Children.Add(btnCancel, 1, 0);

            popupServer = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Children =
                    {
                        new StackLayout
                        {
                            // Width is a share of the device width: 0.7 on an iOS tablet, 0.9 on
                            // an iOS phone and 0.75 elsewhere. For example, a 400-wide iOS phone
                            // gives 360. Padding follows the same three cases (40, 10, 20), and
                            // spacing is 40 only on an iOS tablet, otherwise 5.
                            IsClippedToBounds = true,
                            WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.iOS ? Device.Idiom == TargetIdiom.Tablet ? 0.7 : 0.9 : 0.75),
                            Padding = Device.OS == TargetPlatform.iOS ? Device.Idiom == TargetIdiom.Tablet ? 40 : 10 : 20,
                            Spacing = Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet ? 40 : 5,
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children = {
                                new Label
                                {
                                    Text = "Please enter the host name: ",
                                    TextColor = Color.Black,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                },
                                entryServerUrl,
                                lblCheckServerUrl,
                                grid
                            }
                        }
                    }
            };

            Content = popupServer;
        }

        private void checkServerUrl()
        {
            if (!String.IsNullOrEmpty(entryServerUrl.Text))
            {
                string serverUrl = entryServerUrl.Text.Trim();
                if (serverUrl == "")
                {
                    lblCheckServerUrl.Text = "Please enter the host name";
                }
                else
                {
                    if (Uri.IsWellFormedUriString(serverUrl, UriKind.Absolute))
                    {
                        lblCheckServerUrl.Text = "";
                    }
                    else
                    {
                        lblCheckServerUrl.Text = "Please enter a VALID host name";
                    }
                }
            }
            else
            {
                lblCheckServerUrl.Text = "Please enter the host name";
            }
        }
    }
}
