/*
 * Shows a popup card that lists up to five breaks of one schedule entry, with an OK button. The
 * constructor reads the model once and builds the whole view tree, so later changes to the model
 * do not reach the labels. Each break gets a fixed label that stays hidden unless its length is
 * above zero. Clicking OK only raises BtnOKClicked, which leaves every other reaction to the
 * subscribers.
 */
using DalviTec.Helpers;
using DalviTec.Models;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class BreakDetailPage : PopupPage
    {
        /// <summary>
        /// Raised from BtnOk_Clicked and stays null until something subscribes.
        /// </summary>
        public event BtnOKClickedHandler BtnOKClicked;


        /// <summary>
        /// The model must not be null, because every BreakN property is read directly while the
        /// labels are built.
        /// </summary>
        public BreakDetailPage(ScheduleModel model)
        {
            Button btnOK = new Button
            {
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                Text = "OK",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            btnOK.Clicked += BtnOk_Clicked;

            // The five labels start empty and invisible, so an unused break takes no space in the
            // stack layout. The checks below fill in and reveal only the breaks that are used.
            var break1 = new Label
            {
                Text = "",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                IsVisible = false
            };

            var break2 = new Label
            {
                Text = "",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                IsVisible = false
            };

            var break3 = new Label
            {
                Text = "",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                IsVisible = false
            };

            var break4 = new Label
            {
                Text = "",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                IsVisible = false
            };

            var break5 = new Label
            {
                Text = "",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                IsVisible = false
            };

            // A break is shown only when its length is positive. For example, a paid 15-minute
            // break from 10:00 to 10:15 under en-US shows as "15 min (10:00 AM - 10:15 AM), paid".
            // The "t" format uses the current culture's short time pattern. The seven leading
            // spaces indent the line under the heading.
            if (model.Break1Length > 0)
            {
                break1.Text = "       " + model.Break1Length.ToString() + " min ("
                    + model.Break1StartMinute.ToString("t") + " - " + model.Break1EndMinute.ToString("t") + ")"
                    + (model.Break1IsPaid ? ", paid" : "");
                break1.IsVisible = true;
            }
            // The same rule applies to breaks 2 to 5. A length of zero or less keeps the label
            // hidden, whatever start and end times are set.
            if (model.Break2Length > 0)
            {
                break2.Text = "       " + model.Break2Length.ToString() + " min ("
                    + model.Break2StartMinute.ToString("t") + " - " + model.Break2EndMinute.ToString("t") + ")"
                    + (model.Break2IsPaid ? ", paid" : "");
                break2.IsVisible = true;
            }
            if (model.Break3Length > 0)
            {
                break3.Text = "       " + model.Break3Length.ToString() + " min ("
                    + model.Break3StartMinute.ToString("t") + " - " + model.Break3EndMinute.ToString("t") + ")"
                    + (model.Break3IsPaid ? ", paid" : "");
                break3.IsVisible = true;
            }
            if (model.Break4Length > 0)
            {
                break4.Text = "       " + model.Break4Length.ToString() + " min ("
                    + model.Break4StartMinute.ToString("t") + " - " + model.Break4EndMinute.ToString("t") + ")"
                    + (model.Break4IsPaid ? ", paid" : "");
                break4.IsVisible = true;
            }
            if (model.Break5Length > 0)
            {
                break5.Text = "       " + model.Break5Length.ToString() + " min ("
                    + model.Break5StartMinute.ToString("t") + " - " + model.Break5EndMinute.ToString("t") + ")"
                    + (model.Break5IsPaid ? ", paid" : "");
                break5.IsVisible = true;
            }


            // The outer layout is half-transparent black around a centred white card, which holds
            // the heading, a divider, the break lines and the OK button.
            Content = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    new StackLayout() {
                        // On Android a device width of 400 gives a 280-wide card (0.7). The factor
                        // drops to 0.5 only for the iOS desktop idiom. Padding is 40 on the iOS
                        // desktop idiom, 10 on other iOS idioms and 20 on other platforms. Spacing
                        // is 40 only on the iOS desktop idiom.
                        IsClippedToBounds = true,
                        WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Desktop ? 0.5 : 0.7):0.7),
                        Padding = Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Desktop ? 40: 10) : 20,
                        Spacing = (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Desktop) ? 40 : 10,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children = {
                            new Label
                            {
                                // The order of the children fixes the display order: heading,
                                // divider, breaks 1 to 5, then OK.
                                Text = "Break Detail",
                                TextColor = Color.Black,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                            },
                            new BoxView
                            {
                                HeightRequest=1,
                                Color=Color.Gray,
                                HorizontalOptions=LayoutOptions.FillAndExpand
                            },
                            break1,
                            break2,
                            break3,
                            break4,
                            break5,
                            btnOK
                        }
                    }
               }
            };
        }

        /// <summary>
        /// Forwards the button click to the page's own event. The null-conditional call does
        /// nothing when there are no subscribers.
        /// </summary>
        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            BtnOKClicked?.Invoke();
        }


        /// <summary>
        /// The handler takes no arguments, so subscribers learn only that OK was pressed, not which
        /// schedule entry was shown.
        /// </summary>
        public delegate void BtnOKClickedHandler();
    }
}
