/*
 * Builds a popup that asks for an optional rejection reason: a text editor capped at 1000
 * characters above a row with Reject and Cancel buttons, all in a white card over a
 * half-transparent black backdrop. The buttons and the editor are public fields with no Clicked
 * handlers here, so code holding the page reads editorReason.Text and decides what each button
 * does. The only logic inside the class is the TextChanged handler that enforces the length cap.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using DalviTec.Controls;
using DalviTec.Helpers;

namespace DalviTec.Pages
{
    public class PopupDenyAvailabilityPage : PopupPage
    {
        public Button btnReject;
        public Button btnCancel;
        public Editor editorReason;

        public PopupDenyAvailabilityPage()
        {
            btnReject = new Button()
            {
                Text = "Reject",
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            btnCancel = new Button()
            {
                Text = "Cancel",
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };

            // Tablets get the shorter editor, 70 units tall instead of 100.
            editorReason = new Editor()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = (Device.Idiom == TargetIdiom.Tablet) ? 70 : 100,
                BackgroundColor = CustomColor.gray_200.ToFormsColor()
            };

            // Subscribed in the constructor, so every change to the editor's Text, whether typed
            // or pasted, passes through the length check.
            editorReason.TextChanged += EditorReason_TextChanged;

            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // A single auto-height row holds both buttons side by side.
                        Height = new GridLength(1, GridUnitType.Auto)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
            };
            grid.Children.Add(btnReject, 0, 0);
            grid.Children.Add(btnCancel, 1, 0);

            Content = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Children =
                {
                    new StackLayout
                    {
                        // Sizing matches the other popups: 0.7, 0.9 or 0.75 of App.DeviceWidth for
                        // iOS tablets, other iOS devices and everything else. For example, a
                        // 400-wide Android device gives 300.
                        WidthRequest =  App.DeviceWidth* ( (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)? 0.7 : (Device.OS==TargetPlatform.iOS? 0.9:0.75) ),
                        Padding = (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)? 40 : (Device.OS==TargetPlatform.iOS?10:20),
                        Spacing = (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)?40:10,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            new Label
                            {
                                Text="Reason for rejection (Optional)",
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                TextColor = Color.Black
                            },
                            editorReason,
                            grid
                        }
                    }
                }
            };


        }

        /// <summary>
        /// This runs again after the text is restored, but by then the length is within the limit,
        /// or the text is null as it was before the first edit, so it does not loop.
        /// </summary>
        private void EditorReason_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An edit that pushes the text past 1000 characters is undone whole rather than
            // trimmed. Pasting 10 characters into 995 restores the 995, not a 1000-character text.
            if (((Editor)sender).Text?.Length > 1000)
            {
                ((Editor)sender).Text = e.OldTextValue;
            }
        }

    }
}
