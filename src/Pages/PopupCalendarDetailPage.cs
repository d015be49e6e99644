/*
 * Builds a read-only popup that shows one calendar event. The constructor copies fields of the
 * given CalendarModel into pre-styled labels, then stacks them in a white card centered on a
 * half-transparent black backdrop. The labels are created as field initializers, so they already
 * exist when the constructor fills in their Text. Nothing in this class closes the popup; the
 * public OK button is the hook for code that holds the page.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;

namespace DalviTec.Pages
{
    public class PopupCalendarDetailPage : PopupPage
    {
        #region Controls
        /// <summary>
        /// Public and given no Clicked handler in this class, so any response to OK has to be
        /// subscribed by code that holds the page.
        /// </summary>
        public Button btnOK = new Button { BackgroundColor = CustomColor.blue_400.ToFormsColor(), Text = "OK", HorizontalOptions = LayoutOptions.CenterAndExpand };
        private Label lblTitle = new Label
        {
            Text = "Calendar Event Detail",
            TextColor = Color.Black,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
        };
        private Label lblSubject = new Label
        {
            TextColor = Color.Black,
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
        };
        private Label lblTime = new Label
        {
            TextColor = Color.Black,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
        };
        private Label lblDescription = new Label
        {
            TextColor = Color.Black,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
        };
        private Label lblPromoType = new Label
        {
            TextColor = Color.Black,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
        };
        private Label lblEventVisibility = new Label
        {
            TextColor = Color.Black,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
        };
        private Label lblAuthor = new Label
        {
            TextColor = Color.Black,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            FontAttributes = FontAttributes.Italic
        };
        #endregion

        public PopupCalendarDetailPage(CalendarModel model)
        {
            // The model must be non-null, since dereferencing it here throws otherwise. Null
            // string fields are harmless below because concatenation turns null into an empty
            // string; for example, a null Description shows as "Description: ".
            lblSubject.Text = model.Title;
            lblTime.Text = model.DisplayTime;
            lblDescription.Text = "Description: " + model.Description;
            lblPromoType.Text = "Event Type: " + model.PromoTypeName;
            lblEventVisibility.Text = "Event Visibility: " + model.VisibilityDescription;
            // CreatedOn goes through Convert.ToDateTime twice. The first pass formats the date as
            // abbreviated weekday, full month name, two-digit day and four-digit year. The second
            // formats a 12-hour time with an AM/PM designator. Both use the current culture's
            // names and designators.
            lblAuthor.Text = "By: " + model.UserFirstName + " " + model.UserLastName + " on " +
                                    Convert.ToDateTime(model.CreatedOn).ToString("ddd, MMMM dd, yyyy") + " at " + Convert.ToDateTime(model.CreatedOn).ToString("hh:mm tt");

            Content = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new ScrollView
                    {
                        // Wrapping the card in a ScrollView lets content taller than the screen
                        // scroll. Width is a fraction of App.DeviceWidth: 0.7 on iOS tablets, 0.9
                        // on other iOS devices and 0.75 elsewhere, so a width of 400 gives 280,
                        // 360 or 300. Padding is 40, 10 or 20 in the same order, and spacing is 40
                        // on iOS tablets and 10 otherwise.
                        Content = new StackLayout
                    {
                        IsClippedToBounds=true,
                        WidthRequest =  App.DeviceWidth* ( (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)? 0.7 : (Device.OS==TargetPlatform.iOS? 0.9:0.75) ),
                        Padding =(Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)? 40 : (Device.OS==TargetPlatform.iOS?10:20),
                        Spacing = (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)?40:10,
                        BackgroundColor=Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            lblTitle,
                                        new BoxView { HeightRequest = 1, Color = Color.Gray, HorizontalOptions = LayoutOptions.FillAndExpand },
                            lblSubject,
                            lblTime,
                            lblPromoType,
                            lblEventVisibility,
                            lblDescription,
                            lblAuthor,
                            btnOK

                        }
                    }
                    }
                }
            };
        }


    }
}
