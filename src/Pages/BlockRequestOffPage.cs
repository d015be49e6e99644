/*
 * Lets a user set, for the current unit, when employees may request days off. There are three
 * settings: an earliest allowed request-off date, a maximum number of days in advance, and
 * specific dates that are blocked for new requests. The constructor builds the main layout and two
 * popup layouts once. OnAppearing loads the earliest date, then the blocked dates, then the
 * maximum days from ServiceController, stops at the first call that is not OK, and paints the
 * results into the calendar's special dates. Each change is confirmed or validated, then posted,
 * and the labels or calendar are refreshed only when the server reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// Page state lives in these fields. The three load calls in OnAppearing fill the model fields,
    /// and the handlers read them back. The popup layouts are built once in the constructor and
    /// reused as the content of a new PopupPage each time one opens.
    /// </summary>
    public class BlockRequestOffPage : ContentPage
    {
        /// <summary>
        /// The last maximum-days value loaded or saved successfully. Cancel in the max-days popup
        /// restores the entry from it, so a discarded edit does not show up the next time the popup
        /// opens.
        /// </summary>
        private short maxRequestOffDays;
        /// <summary>
        /// The blocked dates from the last successful GetBlockedDates call. It stays null until
        /// then, and Calendar_DateClicked checks for that before searching it.
        /// </summary>
        private List<BlockRequestOffModel> listBlockModels;
        /// <summary>
        /// The value parsed from the server in OnAppearing, or DateTime.Now when parsing fails. It
        /// is used to set the picker and to shade the calendar.
        /// </summary>
        private DateTime earliestAllowedRequestOffDate;
        /// <summary>
        /// The popup navigation singleton. Every handler that opens or closes a popup uses it, and
        /// closing always pops the top of its PopupStack.
        /// </summary>
        private IPopupNavigation navDate;
        /// <summary>
        /// The layout shown when a calendar date is tapped: the date label, the reason editor and
        /// the Block/Unblock and Cancel buttons.
        /// </summary>
        private StackLayout popupBlockDate;
        /// <summary>
        /// The layout for editing the maximum days in advance. The numeric entry field is its only
        /// input.
        /// </summary>
        private StackLayout popupSetMaxDate;
        /// <summary>
        /// Holds the typed maximum days as text. It is validated only in BtnSetMaxDate_Clicked,
        /// whether that runs from the OK button or from the keyboard's Completed event.
        /// </summary>
        private CustomEntry entryMaxDate;
        /// <summary>
        /// Its SpecialDates hold three kinds of marks: a locked image for blocked dates, gray for
        /// past days of this month, and Color.Yellow for days before the earliest allowed date.
        /// UpdateCalendar finds its own marks by the yellow background, so no other special date
        /// may use Color.Yellow.
        /// </summary>
        private XamForms.Controls.Calendar calendar = new XamForms.Controls.Calendar
        {
            EnableTitleMonthYearView = true,
            BorderColor = Color.Transparent,
            BorderWidth = 0,
            TitleLabelTextColor = CustomColor.blue_400.ToFormsColor(),
            TitleLabelFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TitleLeftArrowTextColor = CustomColor.blue_400.ToFormsColor(),
            TitleRightArrowTextColor = CustomColor.blue_400.ToFormsColor(),
            TitleLabelFontAttributes = FontAttributes.None,
            DatesBackgroundColorOutsideMonth = CustomColor.blue_400.ToFormsColor(),
            DatesTextColorOutsideMonth = CustomColor.gray_400.ToFormsColor(),
            WeekdaysFontAttributes = FontAttributes.Bold,
            WeekdaysTextColor = Color.Black,
            SelectedBorderColor = Color.Transparent,
            SelectedBorderWidth = 0
        };
        private Label lblInfo = new Label
        {
            Text = "Block employees from requesting date off",
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            TextColor = CustomColor.gray_400.ToFormsColor()
        };
        /// <summary>
        /// Shows the tapped date as "ddd MM/dd/yy". BtnBlock_Clicked and block parse this text back
        /// into a DateTime, so a new format must still parse.
        /// </summary>
        private Label lblBlockDate = new Label
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            TextColor = Color.Black,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
        };
        private Label lblReason = new Label
        {
            Text = "Reason: ",
            FontSize = Device.Idiom == TargetIdiom.Phone ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            TextColor = Color.Black
        };
        private BoxView horizontalLine = new BoxView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = 1,
            Color = CustomColor.gray_300.ToFormsColor()
        };
        /// <summary>
        /// Opens the system date dialog. On Android 9 and later it is shrunk to 1x1 in the
        /// constructor and lblEarliestDate, which sits in the same grid cell, is what the user sees
        /// and taps.
        /// </summary>
        private CenteredDatePicker pickerEarliestDate = new CenteredDatePicker
        {
            Date = DateTime.Now,
            Format = "MM-dd-yyyy",
            MinimumDate = DateTime.Now
        };
        private CenteredDatePicker pickerBlockDate = new CenteredDatePicker
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.Fill,
            Date = DateTime.Now,
            Format = "MM-dd-yyyy",
            Scale = Device.Idiom == TargetIdiom.Tablet ? 1.2 : 1,
            MinimumDate = DateTime.Now,
            IsVisible = false
        };
        /// <summary>
        /// Holds the reason for a block. Calendar_DateClicked makes it read-only and fills in the
        /// stored notes when the tapped date is already blocked.
        /// </summary>
        private Editor editorBlockReason = new Editor
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 70 : 100,
            BackgroundColor = CustomColor.gray_200.ToFormsColor()
        };
        private Button btnEarliestDate = new Button
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Yellow,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
        /// <summary>
        /// Stands in front of pickerEarliestDate in the same cell. A tap on it focuses the picker
        /// so that the picker's dialog opens.
        /// </summary>
        private Label lblEarliestDate = new Label
        {
            BackgroundColor = Color.Yellow,
            TextColor = Color.Black,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
        /// <summary>
        /// Shows the saved maximum days. Tapping it opens the max-days popup.
        /// </summary>
        private CustomLabel lblMaximumDate = new CustomLabel
        {
            TextColor = Color.Black,
            BackgroundColor = CustomColor.gray_300.ToFormsColor(),
            HorizontalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
        /// <summary>
        /// Its Text is also the mode flag. BtnBlock_Clicked acts only when the text is exactly
        /// "Block" or "Unblock", so the caption and those checks must change together.
        /// </summary>
        private Button btnBlock = new Button
        {
            Text = "Block",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = CustomColor.lime_600.ToFormsColor(),
            TextColor = Color.White
        };
        private Button btnCancel = new Button
        {
            Text = "Cancel",
            BackgroundColor = Color.LightGray,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            TextColor = Color.Black
        };
        private Button btnSetMaxDate;
        private Button btnCancelMaxDate;
        private Grid gridBtnSetMaxDate;
        private StackLayout layoutMain;
        private Grid gridEarliestDate;
        private Grid gridBtnBlock;

        /// <summary>
        /// Controls that need no other fields are created first. The rest is wired inside a try,
        /// and any exception is only reported to App Center, so a failure part way can leave
        /// Content unassigned.
        /// </summary>
        public BlockRequestOffPage()
        {
            entryMaxDate = new CustomEntry
            {
                HeightRequest = 40,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
            };
            btnSetMaxDate = new Button
            {
                Text = "OK",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Color.White

            };
            btnCancelMaxDate = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };
            // Two equal star columns put OK and Cancel side by side in one 50-unit row. The same
            // layout is used for gridBtnBlock below.
            gridBtnSetMaxDate = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(50) }
                },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };
            layoutMain = new StackLayout
            {
                Spacing = 5,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = App.PagePadding
            };
            // The 7:3 star columns give the caption about 70% of the width and the date picker
            // cell about 30%.
            gridEarliestDate = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                    }
            };
            gridBtnBlock = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(50) }
                },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };
            try
            {

                navDate = PopupNavigation.Instance;

                gridEarliestDate.Children.Add(new Label
                {
                    Text = "Earliest Allowed Request-Off Date:",
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = Device.Idiom == TargetIdiom.Phone ? Device.GetNamedSize(NamedSize.Default, typeof(Label)) : Device.GetNamedSize(NamedSize.Large, typeof(Label))
                }, 0, 0);
                // Android 9 and later get the 1x1 picker with the label on top. On other platforms
                // the picker keeps its normal size, but lblEarliestDate is still added over it in
                // the same cell.
                if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 9)
                {
                    pickerEarliestDate.HeightRequest = pickerEarliestDate.WidthRequest = 1;
                }
                // This handler is detached and reattached wherever the code sets Date itself, so
                // that only a user's choice triggers the confirm dialog.
                pickerEarliestDate.DateSelected += PickerEarliestDate_DateSelected;
                gridEarliestDate.Children.Add(pickerEarliestDate, 1, 0);
                // The label is added after the picker in cell (1,0), so it is drawn on top of the
                // picker and gets the taps.
                gridEarliestDate.Children.Add(lblEarliestDate, 1, 0);
                TapGestureRecognizer tapGestureEarliestDate = new TapGestureRecognizer();
                tapGestureEarliestDate.Tapped += TapGestureEarliestDate_Tapped;
                lblEarliestDate.GestureRecognizers.Add(tapGestureEarliestDate);
                layoutMain.Children.Add(gridEarliestDate);
                // Builds the sentence "Allow Requests-off up to [n] days in advance".
                // lblMaximumDate is the tappable number inside it.
                layoutMain.Children.Add(new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new Label
                                {
                                    Text = "Allow Requests-off up to",
                                    TextColor = Color.Black,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                                },
                                lblMaximumDate
                            }
                        },
                        new Label
                        {
                            Text = "days in advance",
                            TextColor = Color.Black,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                        }
                    }
                });
                TapGestureRecognizer tapGestureMaximumDate = new TapGestureRecognizer();
                tapGestureMaximumDate.Tapped += TapGestureMaximumDate_Tapped;
                lblMaximumDate.GestureRecognizers.Add(tapGestureMaximumDate);

                layoutMain.Children.Add(horizontalLine);
                layoutMain.Children.Add(new ContentView
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    Content = new Label
                    {
                        Text = "Block new requests off for specific dates:",
                        VerticalTextAlignment = TextAlignment.End,
                        TextColor = Color.Black,
                        FontSize = Device.Idiom == TargetIdiom.Phone ? Device.GetNamedSize(NamedSize.Default, typeof(Label)) : Device.GetNamedSize(NamedSize.Large, typeof(Label))
                    }
                });
                // Calendar_DateClicked opens the block popup for any date tapped, including the
                // shaded and past ones, because every special date is added with Selectable =
                // true.
                layoutMain.Children.Add(calendar);
                calendar.DateClicked += Calendar_DateClicked;

                // Block goes in column 0 and Cancel in column 1 of the one-row grid. Both buttons
                // close or act on the popup that is on top.
                gridBtnBlock.Children.Add(btnBlock, 0, 0);
                gridBtnBlock.Children.Add(btnCancel, 1, 0);
                btnBlock.Clicked += BtnBlock_Clicked;
                btnCancel.Clicked += BtnCancel_ClickedAsync;

                //=======POPUP BLOCK DATE======
                popupBlockDate = new StackLayout
                {
                    BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                    Children =
                    {
                        new StackLayout
                        {
                            // Popup width is a fraction of App.DeviceWidth: 0.7 on iOS tablets,
                            // 0.9 on iOS phones and 0.75 elsewhere. For example, a 400-unit-wide
                            // iOS phone gives 360.
                            IsClippedToBounds = true,
                            WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? 0.7 : 0.9) : 0.75),
                            Padding= Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? 40 : 10) : 20,
                            Spacing = (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet) ? 40 : 10,
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                lblInfo,
                                new BoxView
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    HeightRequest = 1,
                                    Color = CustomColor.gray_300.ToFormsColor()
                                },
                                lblBlockDate,
                                lblReason,
                                editorBlockReason,
                                gridBtnBlock
                            }
                        }
                    }
                };
                //=======END======

                //=======POPUP SET MAX DATE======
                gridBtnSetMaxDate.Children.Add(btnSetMaxDate, 0, 0);
                gridBtnSetMaxDate.Children.Add(btnCancelMaxDate, 1, 0);
                btnSetMaxDate.Clicked += BtnSetMaxDate_Clicked;
                btnCancelMaxDate.Clicked += BtnCancelMaxDate_Clicked;
                // The keyboard's Completed event runs the same validation and post as the OK
                // button. The handler ignores its sender and args, so nulls are passed.
                entryMaxDate.Completed += (sender, e) => BtnSetMaxDate_Clicked(null, null) ;
                popupSetMaxDate = new StackLayout
                {
                    BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                    Children =
                    {
                        new StackLayout
                        {
                            IsClippedToBounds = true,
                            WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? 0.7 : 0.9) : 0.75),
                            Padding= Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? 40 : 10) : 20,
                            Spacing = (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet) ? 40 : 10,
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                new StackLayout
                                {
                                    Spacing = 0,
                                    Orientation = StackOrientation.Vertical,
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Children =
                                            {
                                                new Label
                                                {
                                                    Text = "Allow Requests-off up to",
                                                    TextColor = Color.Black,
                                                    VerticalTextAlignment = TextAlignment.Center,
                                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                                },
                                                entryMaxDate
                                            }
                                        },
                                        new Label
                                        {
                                            Text = "days in advance",
                                            TextColor = Color.Black,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                        }
                                    }
                                },
                                gridBtnSetMaxDate

                            }
                        }
                    }
                };
                //=======END======
                Content = layoutMain;
            }
            catch (Exception exception)
            {
                // The unit, user, device and stack trace are sent to App Center as string
                // properties so the error can be traced to the setup step that failed.
                var crashDetails = new Dictionary<string, string>
                {
                    { "Location", "Ctor in BlockRequestOff page" },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Username", Settings.Username },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel },
                    { "StackTrace", exception.StackTrace }
                };
                Crashes.TrackError(exception, crashDetails);
            }
        }

        private async void BtnCancelMaxDate_Clicked(object sender, EventArgs e)
        {
            // Resets the entry to the last confirmed value before the popup closes, so the next
            // time it opens it shows the saved number and not the discarded edit.
            entryMaxDate.Text = maxRequestOffDays.ToString();
            // Pops only when a popup is open, so a second tap while the close is still running
            // does not call PopAsync on an empty stack.
            if (navDate.PopupStack.Any())
            {
                await navDate.PopAsync();
            }
        }

        /// <summary>
        /// Rejects any text containing "." first. Then it accepts only values from 1 to 365 by
        /// their decimal value. For example, "30" is posted, while "0", "400" and "12.5" all bring
        /// up the notice and refocus the entry.
        /// </summary>
        private async void BtnSetMaxDate_Clicked(object sender, EventArgs e)
        {
            // Text is null when the maximum days never loaded; it is then taken as empty, which
            // brings up the notice. OnAppearing and Cancel normally set it from maxRequestOffDays.
            if (!(entryMaxDate.Text ?? "").Contains("."))
            {
                // SafeDecimal is called on the raw text. Empty or non-numeric text fails this
                // range check and gets the same notice.
                if (entryMaxDate.Text.SafeDecimal() < 1 || entryMaxDate.Text.SafeDecimal() > 365)
                {
                    var alert = new CustomDisplayAlert(this, "Notice", "Please enter a non-decimal number between 1 & 365", "OK", async () =>
                    {
                        entryMaxDate.Focus();
                    });
                    alert.Show();
                }
                else
                {
                    // The number is sent as its original text in InfoValue. UnitID is narrowed to
                    // a short with Convert.ToInt16.
                    var model = new BlockRequestOffModel
                    {
                        UnitID = Convert.ToInt16(App.CurrentUnit.MemberID),
                        InfoValue = entryMaxDate.Text
                    };
                    var result = await ServiceController.PostMaximumAdvanceRequestOffDays<bool>(this, model);
                    // Both the transport (IsOK) and the server's boolean answer must be true. Only
                    // then are the stored value and the label updated and a success message shown.
                    if (result.IsOK && result.Result)
                    {
                        // SafeInt16 turns the accepted text into the short that Cancel later
                        // restores into the entry.
                        maxRequestOffDays = entryMaxDate.Text.SafeInt16();
                        lblMaximumDate.Text = maxRequestOffDays.ToString();
                        var alert = new CustomDisplayAlert(this, "Success", "The maximum days for requesting off has been updated", "OK", null);
                        alert.Show();
                    }
                    // The popup closes whether or not the post succeeded. When it fails, no
                    // message is shown and the label keeps the old value.
                    if (navDate.PopupStack.Any())
                    {
                        await navDate.PopAsync();
                    }
                }
            }
            else {
                var alert = new CustomDisplayAlert(this, "Notice", "Please enter a non-decimal number between 1 & 365", "OK", async () =>
                {
                    entryMaxDate.Focus();
                });
                alert.Show();
            }

        }

        /// <summary>
        /// Puts the shared popupSetMaxDate layout in a new PopupPage. Tapping the dimmed background
        /// closes it like Cancel, but without resetting the entry text.
        /// </summary>
        private async void TapGestureMaximumDate_Tapped(object sender, EventArgs e)
        {
            var popup = new PopupPage
            {
                Content = popupSetMaxDate,
                CloseWhenBackgroundIsClicked = true
            };
            if (!navDate.PopupStack.Contains(popup))
            {
                await navDate.PushAsync(popup);
            }
            // Focus comes after the awaited push so that the entry is on screen when the keyboard
            // opens for it.
            entryMaxDate.Focus();
        }

        private void TapGestureEarliestDate_Tapped(object sender, EventArgs e)
        {
            pickerEarliestDate.Focus();
        }

        private void TitleRightArrow_Clicked(object sender, EventArgs e)
        {
            if (DateTime.ParseExact(calendar.TitleLabelText.Split(' ')[0],
                           "MMM", System.Globalization.CultureInfo.InvariantCulture).Month >= DateTime.Now.Month)
            {
                calendar.TitleLeftArrow.IsVisible = true;
            }
            else
            {
                calendar.TitleLeftArrow.IsVisible = false;
            }
        }
        /// <summary>
        /// Loads in a fixed order: earliest date, blocked dates, then maximum days. Each later call
        /// runs only if the earlier one returned OK, and a failure clears IsBusy and stops. block
        /// calls this method again after a change to reload everything.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (App.CurrentUnit != null)
                {
                    this.Title = "Manage Request Dates - " + App.CurrentUnit.MemberName;
                }
                // The current unit's MemberID is narrowed to a short for this call, as it is for
                // the other service calls on this page.
                var result = await ServiceController.GetEarliestAllowedRequestOffDate<string>(this, (short)App.CurrentUnit.MemberID);
                if (result.IsOK)
                {
                    try
                    {
                        // Double quotes are stripped from the returned string before parsing.
                        // Parsing uses the current culture, and any failure falls back to today.
                        earliestAllowedRequestOffDate = Convert.ToDateTime(result.Result.Replace("\"", ""));
                    }
                    catch
                    {
                        earliestAllowedRequestOffDate = DateTime.Now;
                    }
                    // The handler is detached while Date is set from code, so the load does not
                    // open the "Are you sure" dialog.
                    pickerEarliestDate.DateSelected -= PickerEarliestDate_DateSelected;
                    pickerEarliestDate.Date = earliestAllowedRequestOffDate;
                    pickerEarliestDate.DateSelected += PickerEarliestDate_DateSelected;
                    // The format "ddd MM/dd/yy" turns, for example, 5 March 2024 into "Tue
                    // 03/05/24". The same format is used for this label everywhere on the page.
                    lblEarliestDate.Text = $"{earliestAllowedRequestOffDate.ToString("ddd MM/dd/yy")}";
                    
                    // Today's date is sent as "MM-dd-yyyy" to ask for the blocked dates.
                    var blockedDates = await ServiceController.GetBlockedDates<List<BlockRequestOffModel>>(this, Convert.ToInt16(App.CurrentUnit.MemberID), DateTime.Now.ToString("MM-dd-yyyy"));
                    if (blockedDates.IsOK)
                    {
                        // A null result becomes an empty list, so later lookups can run without a
                        // null check.
                        listBlockModels = blockedDates.Result != null ? blockedDates.Result : new List<BlockRequestOffModel>();
                        // The calendar is cleared and repainted on every successful load, also with
                        // an empty list, so an unblocked date loses its lock and the shading is drawn.
                        {
                            // Removes every mark of all three kinds before they are drawn again
                            // from the fresh data, so marks from an earlier load do not pile up.
                            calendar.SpecialDates.Clear();
                            foreach (var blockedDate in listBlockModels)
                            {
                                // A blocked date is shown with the locked image and stays
                                // selectable, so tapping it opens the popup in Unblock mode.
                                calendar.SpecialDates.Add(new XamForms.Controls.SpecialDate(blockedDate.Date)
                                {
                                    Selectable = true,
                                    BackgroundImage = ImageSource.FromFile("yellowlocked.png") as FileImageSource
                                });
                            }
                            // Grays the days of this month before today. For example, on the 5th,
                            // i runs from 1 to 4, giving offsets of -4 to -1, which are the 1st to
                            // the 4th. Each keeps the current time of day.
                            for (int i = 1; i < DateTime.Now.Day; i++)
                            {
                                DateTime pastDate = DateTime.Now.AddDays(-(DateTime.Now.Day - i));
                                calendar.SpecialDates.Add(new XamForms.Controls.SpecialDate(pastDate)
                                {
                                    Selectable = true,
                                    BackgroundColor = CustomColor.gray_300.ToFormsColor(),
                                    TextColor = Color.Gray
                                });
                            }

                            // Adds the yellow shading up to the earliest allowed date. The single
                            // RaiseSpecialDatesChanged call that follows redraws all three kinds
                            // of marks together.
                            UpdateCalendar(earliestAllowedRequestOffDate);
                            calendar.RaiseSpecialDatesChanged();
                        }
                        // Runs only after the blocked dates loaded. A success sets the stored
                        // value, the entry text and the label together, so they match.
                        var maxDays = await ServiceController.GetMaximumRequestOffDays<short>(this, Convert.ToInt16(App.CurrentUnit.MemberID));
                        if (maxDays.IsOK)
                        {
                            maxRequestOffDays = maxDays.Result;
                            entryMaxDate.Text = maxRequestOffDays.ToString();
                            lblMaximumDate.Text = maxRequestOffDays.ToString();
                        }
                        else
                        {
                            // A failed maximum-days call leaves the entry text as it was, which is
                            // null on a first load.
                            IsBusy = false;
                        }
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                else
                {
                    IsBusy = false;
                }
            }
            catch (Exception exception)
            {
                // OnAppearing is async void, so exceptions from the awaited calls are caught here
                // and reported, not passed to the caller.
                var crashDetails = new Dictionary<string, string>
                {
                    { "Location", "On Appearing in BlockRequestOff page" },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Username", Settings.Username },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel }
                };
                Crashes.TrackError(exception, crashDetails);
            }
        }

        private void BtnEarliestDate_Clicked(object sender, EventArgs e)
        {
            pickerEarliestDate.Focus();
        }

        /// <summary>
        /// Closes the block popup without posting. The reason text stays in the editor until the
        /// next date tap resets it.
        /// </summary>
        private async void BtnCancel_ClickedAsync(object sender, EventArgs e)
        {
            
            if (navDate.PopupStack.Any())
            {
                await navDate.PopAsync();
            }
        }

        /// <summary>
        /// The branch is chosen by btnBlock.Text, which Calendar_DateClicked set. Either branch
        /// only shows a confirm dialog; block posts the change only after "Yes". "No" has a null
        /// action and changes nothing.
        /// </summary>
        private void BtnBlock_Clicked(object sender, EventArgs e)
        {
            BlockRequestOffModel model;
            try
            {
                model = new BlockRequestOffModel();
                model.UnitID = Convert.ToInt16(App.CurrentUnit.MemberID);
                // Parses the tapped date back from the label text, passing DateTime.MinValue as
                // SafeDateTime's fallback.
                model.Date = lblBlockDate.Text.SafeDateTime(DateTime.MinValue);
                // InfoKey is the same for both actions. InfoValue, set below, tells the server
                // whether the date is to be blocked or allowed.
                model.InfoKey = "BlockRequestOff";
                model.Notes = editorBlockReason.Text;
                if (btnBlock.Text == "Block")
                {
                    // block builds its success message from this word: "Block" lowercased plus
                    // "ed" gives "blocked".
                    model.InfoValue = "Block";
                    var confirm = new CustomDisplayAlert(this, "Confirm", $"Block employees from creating new requests off for {lblBlockDate.Text}?", "No", null, "Yes", async () =>
                   {
                       await block(model);
                   });
                    confirm.Show();
                }
                else if (btnBlock.Text == "Unblock")
                {
                    // "Allow" becomes "allowed" in the success message. isUnblock true makes block
                    // also check the date against the earliest allowed date.
                    model.InfoValue = "Allow";
                    var confirm = new CustomDisplayAlert(this, "Confirm", $"Allow employees to submit new requests off for {lblBlockDate.Text}?", "No", null, "Yes", async () =>
                    {
                        await block(model, true);
                    });
                    confirm.Show();
                }
            }
            catch (Exception exception)
            {
                // Adds the label text to the usual unit, user and device details, because parsing
                // that text is one step here that can throw.
                var crashDetails = new Dictionary<string, string>
                {
                    { "Location", "Ctor in LogListView page" },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Username", Settings.Username },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel },
                    { "lblBlockDate.Text", lblBlockDate.Text },
                    { "StackTrace", exception.StackTrace }
                };
                Crashes.TrackError(exception, crashDetails);
            }

        }

        /// <summary>
        /// Runs only when the user picks a date, because the code detaches it whenever it sets Date
        /// itself. The new date is posted only after the user confirms.
        /// </summary>
        private void PickerEarliestDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Unfocus closes the picker dialog so the confirm alert is not hidden behind it.
            pickerEarliestDate.Unfocus();
            var confirm = new CustomDisplayAlert(this, "Confirm", $"Are you sure you want to set the earliest allowed request off date to {e.NewDate.ToString("ddd MM/dd/yy")}?", "No", async () =>
            {
                // "No" puts the previous date back with the handler detached. Otherwise this
                // assignment would fire DateSelected again and open a second confirmation.
                pickerEarliestDate.DateSelected -= PickerEarliestDate_DateSelected;
                pickerEarliestDate.Date = e.OldDate;
                pickerEarliestDate.DateSelected += PickerEarliestDate_DateSelected;
            }, "Yes", async () =>
            {
                var model = new BlockRequestOffModel
                {
                    UnitID = Convert.ToInt16(App.CurrentUnit.MemberID),
                    Date = e.NewDate
                };
                // Only UnitID and Date are sent. The server's boolean reply decides whether the
                // label and the shading change.
                var result = await ServiceController.PostEarliestAllowedRequestOff<bool>(this, model);
                if (result.IsOK && result.Result)
                {
                    lblEarliestDate.Text = e.NewDate.ToString("ddd MM/dd/yy");
                    // Moves the yellow shading to end at the new date right away, without waiting
                    // for a full reload.
                    UpdateCalendar(e.NewDate);
                    var alert = new CustomDisplayAlert(this, "Success", $"The earliest allowed request off date has been set to {e.NewDate.ToString("ddd MM/dd/yy")}.", "OK", null);
                    alert.Show();
                }
                else {
                    // When the post fails, the picker keeps the new date while the label still
                    // shows the last saved one.
                    var alert = new CustomDisplayAlert(this, "Oops! Something went wrong", "Can't submit your change. Please try again later", "OK", null);
                    alert.Show();
                }
            });
            confirm.Show();
        }

        /// <summary>
        /// Removes all yellow shading and adds one yellow mark for each day from today up to the
        /// day before inputDate. Other special dates are left alone.
        /// </summary>
        private void UpdateCalendar(DateTime inputDate)
        {
            // TimeSpan.Days truncates toward zero. For example, with now on the 10th at 14:00 and
            // inputDate on the 13th at 00:00, the gap is 2.4 days, so dayCount is 2 and the 10th,
            // 11th and 12th are shaded.
            var dayCount = (inputDate - DateTime.Now).Days;
            // The Where query is lazy and is evaluated again on each Count and ElementAt call
            // against the live collection. So each Remove shrinks it, and the while loop ends once
            // no yellow mark is left.
            var specialDatesNeedDeleted = calendar.SpecialDates.Where(i => i.BackgroundColor == Color.Yellow);
            if (specialDatesNeedDeleted != null)
            {
                // Removing the first match on each pass avoids changing SpecialDates while a
                // foreach is reading it.
                while (specialDatesNeedDeleted.Count() > 0)
                {
                    var specialDate = specialDatesNeedDeleted.ElementAt(0);
                    calendar.SpecialDates.Remove(specialDate);
                }
                calendar.RaiseSpecialDatesChanged();
            }
            // i starts at 0, so today is shaded whenever dayCount is 0 or more. When dayCount is
            // negative the loop does not run and nothing is shaded.
            for (int i = 0; i <= dayCount; i++)
            {
                // Each shaded date carries the current time of day, because it is built from
                // DateTime.Now.
                DateTime shadedDate = DateTime.Now.AddDays(i);
                calendar.SpecialDates.Add(new XamForms.Controls.SpecialDate(shadedDate)
                {
                    Selectable = true,
                    BackgroundColor = Color.Yellow
                });
            }
            calendar.RaiseSpecialDatesChanged();
        }

        /// <summary>
        /// Prepares the shared block popup for the tapped date, in Unblock mode if the date is in
        /// listBlockModels and in Block mode otherwise. Then it pushes the popup.
        /// </summary>
        private async void Calendar_DateClicked(object sender, XamForms.Controls.DateTimeEventArgs e)
        {
            try
            {
                var selectedDate = e.DateTime;
                // The match requires exact DateTime equality between the tapped value and a stored
                // Date, including the time part. The check skips the search when the list is null
                // or empty.
                BlockRequestOffModel blockedDate = listBlockModels != null && listBlockModels.Count > 0 ? listBlockModels.FirstOrDefault(i => i.Date == selectedDate) : null;
                // For a blocked date, the stored reason is shown read-only and the button switches
                // to Unblock, which makes BtnBlock_Clicked send "Allow".
                if (blockedDate != null)
                {
                    editorBlockReason.Text = blockedDate.Notes;
                    editorBlockReason.IsEnabled = false;
                    btnBlock.Text = "Unblock";
                }
                else
                {
                    // A free date gets an empty, editable reason, so text typed for an earlier
                    // date does not carry over.
                    editorBlockReason.Text = "";
                    editorBlockReason.IsEnabled = true;
                    btnBlock.Text = "Block";
                }
                // Set last, because BtnBlock_Clicked and block later read the date back from this
                // text.
                lblBlockDate.Text = e.DateTime.ToString("ddd MM/dd/yy");
                var popup = new PopupPage
                {
                    Content = popupBlockDate,
                    CloseWhenBackgroundIsClicked = true
                };
                if (!navDate.PopupStack.Contains(popup))
                {
                    await navDate.PushAsync(popup);
                }


            }
            catch (Exception exception)
            {
                // The tapped date is added to the crash details so a failing date can be
                // reproduced.
                var crashDetails = new Dictionary<string, string>
                {
                    { "Location", "Calendar_DateClicked in BlockRequestOff page" },
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Date", e.DateTime.ToString("ddd MM/dd/yy") },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel }
                };
                Crashes.TrackError(exception, crashDetails);
            }
        }

        /// <summary>
        /// Posts a block or allow change. On success it waits for the user to close the success
        /// alert, then reloads the page data and closes the popup. The reason editor is cleared in
        /// both cases.
        /// </summary>
        private async Task block(BlockRequestOffModel model, bool isUnblock = false)
        {
            var result = await ServiceController.PostBlockRequestOff<bool>(this, model);
            // Both the call and the server's boolean must succeed. Any other outcome shows a
            // single retry message and leaves the calendar unchanged.
            if (result.IsOK && result.Result)
            {
                var alert = new CustomDisplayAlert(this, "Success", $"New requests off for this date will be {model.InfoValue.ToLower()}ed", "OK", async () =>
                {
                    try
                    {
                        // OnAppearing is async void, so the call returns once its first await
                        // starts. The reload runs alongside the notice and the popup close below.
                        OnAppearing();
                        // After an unblock, a date before the earliest allowed date still cannot
                        // be requested, so the user is told what that earliest date is.
                        if (isUnblock && Convert.ToDateTime(lblBlockDate.Text) < pickerEarliestDate.Date)
                        {
                            var notice = new CustomDisplayAlert(this, "Notice", $"The earliest allowed request off date is {lblEarliestDate.Text}.", "OK", null);
                            notice.Show();
                        }
                        // Closes the block popup only after the success alert is dismissed, so the
                        // popup stays open behind the alert.
                        if (navDate.PopupStack.Any())
                        {
                            await navDate.PopAsync();
                        }
                    }
                    catch (Exception exception)
                    {
                        var crashDetails = new Dictionary<string, string>
                        {
                            { "Location", "block in BlockRequestOffPage" },
                            { "Username", Settings.Username },
                            { "UnitID", App.CurrentUnit.MemberID.ToString() },
                            { "Info model", model.GetAllProperties() },
                            { "DeviceID", App.DeviceID },
                            { "Device model", App.DeviceModel }
                        };
                        Crashes.TrackError(exception, crashDetails);
                        // Sets the App Center callback that attaches the stack trace as
                        // "stacktrace.txt" to error reports.
                        Crashes.GetErrorAttachments = (report) =>
                        {
                            return new[] { ErrorAttachmentLog.AttachmentWithText(exception.StackTrace, "stacktrace.txt") };
                        };
                    }
                });
                alert.Show();

            }
            else
            {
                var alert = new CustomDisplayAlert(this, "Oops! Something went wrong", "Can't submit your block request. Please try again later", "OK", null);
                alert.Show();
            }
            // Cleared after both success and failure, so a failed attempt also loses the typed
            // reason.
            editorBlockReason.Text = "";
        }
    }
}
