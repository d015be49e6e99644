/*
 * Builds an About screen showing the installed package version, a logo, a terms link and tappable
 * contact rows, plus a feedback form held in a popup layout. The constructor creates all the
 * controls, wires taps and events, and sets the scrolling page content. The feedback controls are
 * fields so the handlers can read, validate and reset them later. Tapping the rate row opens a
 * two-choice alert: the negative answer pushes the feedback layout as a popup, and the positive
 * one offers a store link. Send revalidates both inputs and posts a feedback model through the
 * service layer; on success it clears the inputs and pops the popup. Cancel clears the form and
 * pops without sending.
 */
using System;
using System.Net.Mail;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using DalviTec.Pages;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using System.Linq;

namespace DalviTec.Pages
{
    public class AboutPage : ContentPage
    {
        /// <summary>
        /// Set in the constructor from the user state. Used both by the contact labels and by the
        /// call and mail tap handlers, which run later; that is why they are fields rather than
        /// locals.
        /// </summary>
        string contactPhone;
        string contactEmail;

        /// <summary>
        /// Shared popup navigator. The rate flow pushes onto it, and both Send and Cancel pop from
        /// it only when its stack holds at least one page.
        /// </summary>
        IPopupNavigation navReview;
        /// <summary>
        /// Feedback form layout, built once in the constructor. It is set as the content of a new
        /// popup page each time the negative review answer is chosen.
        /// </summary>
        StackLayout popupRate;
        Button btnSend, btnCancel;
        Entry entryEmail;
        /// <summary>
        /// Email validation message. A single space means valid, and Send treats any label text
        /// that trims to empty as passing.
        /// </summary>
        Label lblCheckEmail;
        Editor editorMessage;
        /// <summary>
        /// Message validation message, using the same single-space convention as the email label.
        /// </summary>
        Label lblCheckMessage;


        public AboutPage()
        {
            btnSend = new Button
            {
                Text = "Send",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Color.White
            };

            btnCancel = new Button
            {
                Text = "Cancel",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };

            entryEmail = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.gray_200.ToFormsColor() };
            // Starts as one space, the same value the checks write for valid input.
            lblCheckEmail = new Label { Text = " ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Red };

            // Editor height is a quarter of the device height; for example, 200 when
            // App.DeviceHeight is 800.
            editorMessage = new Editor { TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.gray_200.ToFormsColor(), HeightRequest = App.DeviceHeight * 0.25 };
            lblCheckMessage = new Label { Text = " ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Red };

            Title = "About";
            BackgroundColor = CustomColor.gray_100.ToFormsColor();

            //PopUp
            navReview = PopupNavigation.Instance;

            // The version name comes from the Android package manager through the Forms context.
            // Flags 0 ask for basic package info only, which includes VersionName.
            Android.Content.Context context = Forms.Context;
            string versionName = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName.ToString();
            // The same versionName is also put into the subject of the feedback mail link.
            Label lblVersionName = new Label { Text = "Version " + versionName, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = CustomColor.gray_400.ToFormsColor(), HorizontalOptions = LayoutOptions.Center };

            Image imgLogo = new Image { Source = "ZENMEREXLogo.png", HorizontalOptions = LayoutOptions.Center, WidthRequest = App.DeviceWidth * 2 / 3 };

            // Demo users see one phone and email pair, and all other users see the other. The
            // labels below and the tap handlers both read these fields.
            contactPhone = (App.UserState == UserState.IsDemoUser) ? "(555) 010-0100" : "(555) 010-0200";
            contactEmail = (App.UserState == UserState.IsDemoUser) ? "sales@fenvilia.example" : "feedback@fenvilia.example";

            Label lblContactUs = new Label { Text = "Contact us", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) };
            Label lblContactDescription = new Label { Text = "Questions? Feedback? Need help?", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = CustomColor.gray_400.ToFormsColor() };
            Label lblContactWebsite = new Label { Text = "go.fenvilia.example", FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
            Label lblContactPhone = new Label { Text = contactPhone, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Label lblContactEmail = new Label { Text = contactEmail, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };

            Label lblRateApp = new Label { Text = "Rate the app", FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), TextColor = CustomColor.blue_400.ToFormsColor(), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
            // One recognizer is attached to both the rate icon and the rate label, so tapping
            // either opens the review dialog.
            TapGestureRecognizer TapGestureRate = new TapGestureRecognizer();
            TapGestureRate.Tapped += TapGestureReview_Tapped;

            Image imgWeb = new Image { Source = ImageSource.FromFile("web.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start };
            Image imgCall = new Image { Source = ImageSource.FromFile("phone.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start };
            Image imgEmail = new Image { Source = ImageSource.FromFile("Email.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start };
            Image imgRate = new Image { Source = ImageSource.FromFile("review.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start };

            TapGestureRecognizer TapGestureWeb = new TapGestureRecognizer();
            TapGestureRecognizer TapGestureCall = new TapGestureRecognizer();
            TapGestureRecognizer TapGestureEmail = new TapGestureRecognizer();

            // Each handler hands a URI to the platform: a web address, a tel: URI built from the
            // current phone field, and a mailto: URI whose subject ends with the version name.
            TapGestureWeb.Tapped += (s, e) => { Device.OpenUri(new Uri("http://go.fenvilia.example")); };
            TapGestureCall.Tapped += (s, e) => { Device.OpenUri(new Uri("tel:" + contactPhone)); };
            TapGestureEmail.Tapped += (s, e) => { Device.OpenUri(new Uri("mailto:" + contactEmail + "?subject=Feedback on DalviTec app version " + versionName)); };

            // A single recognizer instance can be added to several views. The web and call
            // recognizers each go on both the icon and the label.
            lblContactWebsite.GestureRecognizers.Add(TapGestureWeb);
            imgWeb.GestureRecognizers.Add(TapGestureWeb);

            lblContactPhone.GestureRecognizers.Add(TapGestureCall);
            imgCall.GestureRecognizers.Add(TapGestureCall);

            lblContactEmail.GestureRecognizers.Add(TapGestureEmail);

            // The rate recognizer goes on both the rate icon and the rate label.
            imgRate.GestureRecognizers.Add(TapGestureRate);
            lblRateApp.GestureRecognizers.Add(TapGestureRate);

            // Five rows stacked with 10 spacing: heading and description, then the web, phone,
            // email and rate rows, each with its icon beside its text.
            StackLayout content = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 10.0,
                Children =
                {
                    new StackLayout{
                        Children={
                            lblContactUs,
                            lblContactDescription
                        }
                    },
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal ,
                        Children ={
                            imgWeb,
                            lblContactWebsite
                        }
                    },
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            imgCall,
                            lblContactPhone,
                        }
                    },
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            imgEmail,
                            lblContactEmail
                        }
                    },
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            imgRate,
                            lblRateApp
                        }
                    }
                }
            };

            // White frame without shadow. Only its outline color depends on the platform, set in
            // the switch below.
            Frame frameContent = new Frame
            {
                Content = content,
                BackgroundColor = Color.White,
                HasShadow = false
            };

            // Outline is black on Android and silver on iOS, and is left at its default on any
            // other platform.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    frameContent.OutlineColor = Color.Black;
                    break;

                case "iOS":
                    frameContent.OutlineColor = Color.Silver;
                    break;

                default:
                    break;

            }

            //***** PopUp
            Grid gridbtn = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // One row 50 units high and two star columns of weight 1 each, so Send and Cancel each
            // get half the grid width.
            gridbtn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            gridbtn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridbtn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            gridbtn.Children.Add(btnSend, 0, 0);
            gridbtn.Children.Add(btnCancel, 1, 0);

            // Unfocusing a field validates just that field, while Send validates both fields at
            // once.
            btnCancel.Clicked += BtnCancel_Clicked;
            btnSend.Clicked += BtnSend_ClickedAsync;
            entryEmail.Unfocused += EntryEmail_Unfocused;
            // Pressing return in the email entry moves focus to the message editor.
            entryEmail.Completed += (s, e) => { editorMessage.Focus(); };
            editorMessage.Unfocused += EditorMessage_Unfocused;

            // Half-transparent black backdrop around a white card. The card's size, padding and
            // spacing depend on platform and idiom.
            popupRate = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Children = {
                    new StackLayout{
                        // The width factor is 0.7 on iOS tablets, 0.9 on other iOS devices and
                        // 0.75 elsewhere, so a 400-wide Android device gives 300. The height
                        // factor is 0.5 on iOS tablets and 0.8 otherwise. Padding is 40, 10 or 20
                        // in the same order. Spacing is 40 on iOS tablets and 5 everywhere else.
                        IsClippedToBounds = true,
                        WidthRequest = App.DeviceWidth * ((Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet) ? 0.7 :  (Device.OS == TargetPlatform.iOS) ? 0.9 : 0.75),
                        HeightRequest = App.DeviceHeight * (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet ? 0.5 : Device.OS == TargetPlatform.iOS ? 0.8 : 0.8),
                        Padding = Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet ? 40 : (Device.OS == TargetPlatform.iOS) ? 10 : 20,
                        Spacing = (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet) ? 40 : 5,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children ={
                            new ContentView{
                                // Adds 10 units above and below the heading block only.
                                Padding = new Thickness(0,10),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Content = new StackLayout{
                                    Children={
                                        new Label {
                                            Text = "Help us improve",
                                            TextColor = CustomColor.blue_400.ToFormsColor(),
                                            FontAttributes =  FontAttributes.Bold,
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                                        },
                                        new Label
                                        {
                                            Text = "Please provide your email address and detailed feedback",
                                            TextColor = Color.Black,
                                            FontAttributes = FontAttributes.Italic,
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                                        }
                                    }
                                }
                            },

                            new Label
                            {
                                Text = "Email: ",
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                            },
                            entryEmail,
                            lblCheckEmail,
                            new Label
                            {
                                Text = "Message: ",
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                            },
                            editorMessage,
                            lblCheckMessage,
                            gridbtn
                        }
                    }
                }
            };

            //***** PopUp end
            StackLayout slContent = new StackLayout
            {
                Padding = App.PagePadding,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 35,
                Children = {
                    new StackLayout{
                       // Logo, version and terms link are stacked and centered. Tapping the link
                       // pushes a TermPage onto this page's navigation stack. The push task is not
                       // awaited, so the command returns at once.
                       HorizontalOptions = LayoutOptions.Center,
                        Children = {
                            imgLogo,
                            lblVersionName,
                            new Label { Text = "Terms of Service", HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Blue, FontAttributes = FontAttributes.Italic, HorizontalOptions = LayoutOptions.CenterAndExpand,
                                GestureRecognizers = { new TapGestureRecognizer{ Command = new Command(()=>{ Navigation.PushAsync(new TermPage("HelpPage")); }) } } }
                        }

                    }
                }
            };

            // Appended after the initializer, so the contact frame sits below the logo block with
            // 35 spacing between them.
            slContent.Children.Add(frameContent);

            // A ScrollView wraps the content so it can scroll when it is taller than the screen.
            Content = new ScrollView { Content = slContent };
        }

        private void TapGestureReview_Tapped(object sender, EventArgs e)
        {
            CustomDisplayAlert customDisplay = new CustomDisplayAlert(this, "Review", "Do you love using the Managing app?", "Not really", async () =>
            {
                PopupPage popupPage = new PopupPage();
                popupPage.Content = popupRate;
                popupPage.CloseWhenBackgroundIsClicked = true;

                // Checks the popup stack for this page instance before pushing it.
                if (!navReview.PopupStack.Contains(popupPage))
                {
                    await navReview.PushAsync(popupPage, true);
                }
            }, "Yes I do", async () =>
            {

                // Only "Yes" gets a callback here; "Not now" is passed null.
                CustomDisplayAlert dlgRateApp = new CustomDisplayAlert(this, "Review", "Could you spare a moment to rate the app?", "Not now", null, "Yes", async () =>
                {
                    // Android and iOS each get their own store URI. On any other platform the
                    // "Yes" action opens nothing.
                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME"));
                            break;

                        case "iOS":
                            Device.OpenUri(new Uri("https://itunes.apple.com/us/app/YOUR_APP_NAME/idYOUR_APP_ID?ls=1&mt=8"));
                            break;

                        default:
                            break;
                    }

                });
                // This inner alert is built and shown only inside the first alert's positive
                // callback.
                dlgRateApp.Show();
            });

            customDisplay.Show();
        }

        /// <summary>
        /// Runs when the editor loses focus and updates only the message label.
        /// </summary>
        private void EditorMessage_Unfocused(object sender, FocusEventArgs e)
        {
            checkMessage();
        }

        /// <summary>
        /// Runs when the email entry loses focus and updates only the email label.
        /// </summary>
        private void EntryEmail_Unfocused(object sender, FocusEventArgs e)
        {
            checkEmail();
        }

        /// <summary>
        /// Sets the email label from the current entry text. Null, empty, or text that trims to
        /// empty all give "Please enter your email". Otherwise the trimmed text is parsed with
        /// MailAddress: "  " trims to empty, while "abc" has no at sign and makes the constructor
        /// throw, giving the VALID message. Valid input leaves a single space.
        /// </summary>
        private void checkEmail()
        {
            if (!string.IsNullOrEmpty(entryEmail.Text))
            {
                string email = entryEmail.Text.Trim();

                //Check
                if (email == "")
                {
                    lblCheckEmail.Text = "Please enter your email";
                }
                else
                {

                    try
                    {
                        // Constructing a MailAddress is the only format check. The object itself
                        // is not used.
                        MailAddress addr = new MailAddress(email);
                        lblCheckEmail.Text = " ";
                    }
                    catch
                    {
                        // The bare catch treats any exception from the constructor as an invalid
                        // address.
                        lblCheckEmail.Text = "Please enter a VALID email address";
                    }
                }

            }
            else
            {
                //entry email is empty
                lblCheckEmail.Text = "Please enter your email";
            }
        }

        /// <summary>
        /// Follows the same pattern as the email check, with a length rule on the trimmed text.
        /// "ab" is 2 characters, under 3, so it gets "correctly"; "abc" passes and leaves a single
        /// space.
        /// </summary>
        private void checkMessage()
        {
            if (!string.IsNullOrEmpty(editorMessage.Text))
            {
                string message = editorMessage.Text.Trim();

                //Check
                if (message == "")
                {
                    // Reached when the text is whitespace only; it is not empty before trimming
                    // but is empty after.
                    lblCheckMessage.Text = "Please enter your message";
                }
                else if (message.Length < 3)
                {
                    lblCheckMessage.Text = "Please enter your message correctly";
                }
                else
                {
                    //Everything is ok
                    lblCheckMessage.Text = " ";
                }
            }
            else
            {
                //message is empty
                lblCheckMessage.Text = "Please enter your message";
            }
        }

        /// <summary>
        /// Runs both checks first, so both labels reflect the current input even if neither field
        /// was ever unfocused. It goes on only when both labels trim to empty, meaning both hold
        /// the single-space valid value.
        /// </summary>
        private async void BtnSend_ClickedAsync(object sender, EventArgs e)
        {
            checkEmail();
            checkMessage();

            if (lblCheckEmail.Text.Trim() == "" && lblCheckMessage.Text.Trim() == "")
            {
                // Send is disabled while the post is in flight, so further taps cannot start a
                // second submission. It is turned back on once the call returns, whatever the
                // result.
                btnSend.IsEnabled = false;

                #region get a feedback model
                // Email and message are sent exactly as typed, without trimming. UnitID narrows
                // the current unit's MemberID to short; in an unchecked context, values outside
                // the short range wrap.
                FeedbackModel feedback = new FeedbackModel
                {
                    ClientID = Constant.ClientId,
                    UnitID = (short)App.CurrentUnit.MemberID,
                    Email = entryEmail.Text,
                    Message = editorMessage.Text,
                };
                #endregion

                #region send email
                // Posts through the service controller with this page passed in. Success requires
                // both IsOK and a true Result.
                ServiceResult<bool> result = await ServiceController.PostFeedback<bool>(this, feedback);

                // On any other outcome nothing is shown here and the inputs are kept, so the user
                // can tap Send again.
                if (result.IsOK && result.Result)
                {
                    CustomDisplayAlert dlgdone = new CustomDisplayAlert(this, "Success", "Your feedback has been submitted successfully!", "OK", null, "", null);
                    dlgdone.Show();

                    // ClearValue resets Text to its property default rather than writing an empty
                    // string.
                    entryEmail.ClearValue(Entry.TextProperty);
                    editorMessage.ClearValue(Editor.TextProperty);

                    // Pops the top popup only if one is open, the same guard Cancel uses.
                    if (navReview.PopupStack.Any()) // close the popup after submit
                    {
                        await navReview.PopAsync();
                    }
                }

                btnSend.IsEnabled = true;

                #endregion
            }
        }

        /// <summary>
        /// Resets both error labels to one space and clears both inputs, then pops the top popup if
        /// one is open. Because of this, reopening the form shows no stale errors or text.
        /// </summary>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            #region do nothing than should close the popup window
            lblCheckEmail.Text = lblCheckMessage.Text = " ";
            entryEmail.ClearValue(Entry.TextProperty);
            editorMessage.ClearValue(Editor.TextProperty);

            if (navReview.PopupStack.Any())
            {
                await navReview.PopAsync(); // Dismis the popup here
            }
            #endregion
        }
    }
}
