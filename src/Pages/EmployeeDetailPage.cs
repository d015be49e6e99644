/*
 * Shows one employee's details to a manager and lets the manager edit that employee's phone number
 * and note, change privileges in a popup, open the activity and availability pages, terminate the
 * employee, and browse a two-week schedule. The constructor builds the whole view tree once from
 * the passed model and wires every handler. OnAppearing fetches the schedule on the first
 * appearance only and turns it into one list group per day. The phone and note rows each hold a
 * display layout and an edit layout, and the tap, save and cancel handlers swap their visibility.
 * The save handlers write the new value into the shared model before posting it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class EmployeeDetailPage : ContentPage
    {
        /// <summary>
        /// Employee shown by the page; the phone and note save handlers write into it, and later
        /// service calls and the pages opened from here receive the same instance.
        /// </summary>
        ManagerEmployeeModel model;
        /// <summary>
        /// One group per day of the two-week window, rebuilt in OnAppearing and used as the list's
        /// ItemsSource.
        /// </summary>
        ObservableCollection<ScheduleListViewModel> groupedSchedules;
        List<ScheduleModel> scheduleModelList;
        /// <summary>
        /// Lets OnAppearing fetch only once, so returning from a pushed page does not reload the
        /// schedule.
        /// </summary>
        bool isFirstTimeLoading = true;
        /// <summary>
        /// Both fields are read from PopupNavigation.Instance; one is used for the settings popup
        /// and the other for the break popup.
        /// </summary>
        IPopupNavigation navSetting, navBreak;
        /// <summary>
        /// Created once in the constructor and reused for every Settings tap; its Save and Cancel
        /// buttons report back to handlers on this page.
        /// </summary>
        PopupSettingPage pageSetting;
        Label lblPhone = new Label
        {
            Text = string.Empty,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            VerticalOptions = LayoutOptions.Start,
        };

        Image imgAvailable = new Image
        {
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("available.png"),
            HorizontalOptions = LayoutOptions.End,
        };
        Image imgEditPhone = new Image
        {
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("edit.png"),
            HorizontalOptions = LayoutOptions.End,
        };
        Image imgPhone = new Image
        {
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("phone.png"),
            HorizontalOptions = LayoutOptions.End,
        };
        Image imgSMS = new Image
        {
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("sms.png"),
            HorizontalOptions = LayoutOptions.End,
        };
        Label lblNote = new Label
        {
            Text = string.Empty,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            VerticalOptions = LayoutOptions.Start,
        };
        Image imgEditNote = new Image
        {
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("edit.png"),
            HorizontalOptions = LayoutOptions.End,
        };
        Image imgTerminate = new Image
        {
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("terminate.png"),
            HorizontalOptions = LayoutOptions.End,
        };

        /// <summary>
        /// Read-only phone row (number and icons); it is shown or hidden opposite to
        /// layoutEditPhone.
        /// </summary>
        StackLayout layoutDisplayPhone = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
        };
        StackLayout layoutDisplayNote = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
        };
        /// <summary>
        /// Numeric keyboard, but EntryPhone_TextChanged also inserts dashes, so the text can hold
        /// up to 12 characters.
        /// </summary>
        Entry entryPhone = new Entry
        {
            Text = string.Empty,
            IsVisible = true,
            Keyboard = Keyboard.Numeric,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Start,
        };
        Entry entryNote = new Entry
        {
            Text = string.Empty,
            IsVisible = true,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Start,
        };
        Button btnPhoneCancel = new Button
        {
            Text = "Cancel",
            WidthRequest = 80,
            TextColor = CustomColor.gray_400.ToFormsColor(),
            BackgroundColor = CustomColor.gray_300.ToFormsColor(),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End,
        };
        Button btnNoteCancel = new Button
        {
            Text = "Cancel",
            TextColor = CustomColor.gray_400.ToFormsColor(),
            BackgroundColor = CustomColor.gray_300.ToFormsColor(),
            VerticalOptions = LayoutOptions.Center,
        };
        Button btnPhoneSave = new Button
        {
            Text = "Save",
            WidthRequest = 80,
            TextColor = Color.White,
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End,
        };
        Button btnNoteSave = new Button
        {
            Text = "Save",
            TextColor = Color.White,
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            VerticalOptions = LayoutOptions.Center,
        };
        Button btnActivity = new Button
        {
            Text = "Activity Log",
            TextColor = Color.White,
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.FillAndExpand,
        };
        Button btnSetting = new Button
        {
            Text = "Settings",
            TextColor = Color.White,
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.FillAndExpand,
        };

        /// <summary>
        /// Phone editor (entry, Cancel, Save), hidden until the edit icon is tapped.
        /// </summary>
        StackLayout layoutEditPhone = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            IsVisible = false,
        };
        /// <summary>
        /// Note editor, hidden until the edit icon is tapped; the two equal star columns give the
        /// entry and the button pair half the width each.
        /// </summary>
        Grid gridEditNote = new Grid
        {
            IsVisible = false,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                 new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            },
            ColumnDefinitions =
            {
                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            },
        };

        /// <summary>
        /// Loading indicator shown while the schedule, phone or note calls are running.
        /// </summary>
        CustomActivityIndicator ai = new CustomActivityIndicator
        {
            IsVisible = false,
            IsRunning = true,
            Color = CustomColor.blue_400.ToFormsColor(),
        };
        ScheduleListView scheduleListView;
        StackLayout layoutMain = new StackLayout { Padding = App.PagePadding, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 10 };
        /// <summary>
        /// Header for each day group; it binds ScheduleDate from the group object and formats it as
        /// abbreviated weekday, abbreviated month, two-digit day and four-digit year.
        /// </summary>
        DataTemplate groupHeaderTemplate = new DataTemplate(() =>
        {
            BoxView topLine = new BoxView
            {
                Color = CustomColor.bluegray_100.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
            };
            ContentView dateView = new ContentView
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 10, 0, 0),
            };
            Label lblDate = new Label
            {
                TextColor = CustomColor.blue_800.ToFormsColor(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            lblDate.SetBinding(Label.TextProperty, new Binding("ScheduleDate", BindingMode.Default, null, null, "{0:ddd, MMM dd, yyyy}"));
            dateView.Content = lblDate;
            return new ViewCell
            {
                View = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = CustomColor.gray_200.ToFormsColor(),
                    Spacing = 0,
                    Children =
                    {
                        topLine,
                        new StackLayout
                        {
                            Padding = new Thickness(12, 0, 16, 5),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                dateView
                            }
                        }
                    }
                }
            };
        });
        /// <summary>
        /// One fixed 50-unit row holding the phone display and edit layouts stacked together, with
        /// only one visible at a time.
        /// </summary>
        Grid gridPhone = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                 new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
            },
            ColumnDefinitions =
            {
                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            },
        };

        Grid gridNote = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                 new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            },
            ColumnDefinitions =
            {
                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            },
        };
        /// <summary>
        /// Two equal columns place Activity Log and Settings side by side.
        /// </summary>
        Grid gridActivity = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                 new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            },
            ColumnDefinitions =
            {
                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            },
        };

        StackLayout layoutEmployee = new StackLayout { Padding = App.PagePadding, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 10 };
        /// <summary>
        /// Header row with the employee's name and the availability and terminate icons.
        /// </summary>
        Grid gridAvailable = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                 new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
            },
            ColumnDefinitions =
            {
                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            },
        };
        Frame frameEmployee = new Frame
        {
            BackgroundColor = Xamarin.Forms.Color.White,
            Padding = 10,
            HasShadow = false,
        };


        BoxView grayLine = new BoxView { HeightRequest = 2, Color = CustomColor.gray_300.ToFormsColor(), HorizontalOptions = LayoutOptions.FillAndExpand };

        /// <summary>
        /// Builds the entire page from inputModel; any exception is reported to App Center and
        /// leaves the page with whatever content was set before the failure.
        /// </summary>
        public EmployeeDetailPage(ManagerEmployeeModel inputModel)
        {
            Title = "Employee's Detail";
            try
            {
                // Both popup fields are set before any handler that uses them can run.
                navSetting = PopupNavigation.Instance;
                navBreak = PopupNavigation.Instance;
                model = inputModel;
                groupedSchedules = new ObservableCollection<ScheduleListViewModel>();

                #region EmployeeFullname to FirstName LastName
                // Fills FirstName and LastName only when the full name splits into exactly two
                // parts: "Jane Doe" gives Jane and Doe, while a three-word name or a doubled space
                // leaves both untouched. The schedule request and the privilege save send these
                // fields.
                if (!string.IsNullOrEmpty(model.EmployeeFullName))
                {
                    if (model.EmployeeFullName.Contains(" "))
                    {
                        string[] nameParts = model.EmployeeFullName.Split(' ');
                        if (nameParts.Length == 2)
                        {
                            model.FirstName = nameParts[0];
                            model.LastName = nameParts[1];
                        }
                    }
                }
                #endregion

                #region Popup
                // The settings popup receives the same model instance as this page.
                pageSetting = new PopupSettingPage(model);
                pageSetting.btnSave.Clicked += BtnSave_Clicked;
                pageSetting.btnCancel.Clicked += BtnCancel_Clicked;
                pageSetting.PopupSettingPageCancel += PageSetting_PopupSettingPageCancel;
                #endregion

                // Attached before entryPhone.Text is first set below, so that first assignment
                // already runs the length check and the dash formatting.
                entryPhone.TextChanged += EntryPhone_TextChanged;

                #region Schedule ListView
                // Grouping is on, so each ScheduleListViewModel is a group and its ScheduleModel
                // items are the rows under the day header.
                scheduleListView = new ScheduleListView();
                scheduleListView.SelectedItem = null;
                scheduleListView.HasUnevenRows = true;

                // Tapping the detail label of a schedule row opens the break popup for that
                // schedule.
                scheduleListView.lblDetailTapped += ScheduleListView_lblDetailTapped;
                scheduleListView.SeparatorVisibility = SeparatorVisibility.None;
                scheduleListView.IsGroupingEnabled = true;
                scheduleListView.GroupHeaderTemplate = groupHeaderTemplate;
                #endregion

                btnPhoneCancel.Clicked += BtnPhoneCancel_Clicked;
                btnPhoneSave.Clicked += BtnPhoneSave_Clicked;
                btnNoteCancel.Clicked += BtnNoteCancel_Clicked;
                btnNoteSave.Clicked += BtnNoteSave_Clicked;

                // Call and SMS taps read model.CellPhone at the moment of the tap, so a number
                // saved later through the phone editor is dialed.
                var tapCall = new TapGestureRecognizer();
                tapCall.Tapped += (s, e) => {
                    Device.OpenUri(new Uri("tel:" + model.CellPhone));
                };

                var tapSms = new TapGestureRecognizer();
                tapSms.Tapped += (s, e) => {
                    Device.OpenUri(new Uri("smsto:" + model.CellPhone));
                };

                var tapEditPhone = new TapGestureRecognizer();
                tapEditPhone.Tapped += TapGestureEditPhone_Tapped;



                var tapEditNote = new TapGestureRecognizer();
                tapEditNote.Tapped += TapGestureEditNote_Tapped;

                var tapavailable = new TapGestureRecognizer();
                tapavailable.Tapped += TapGestureAvailable_Tapped;

                var tapterminate = new TapGestureRecognizer();
                tapterminate.Tapped += TapGestureTerminate_Tapped;

                imgAvailable.GestureRecognizers.Add(tapavailable);
                imgPhone.GestureRecognizers.Add(tapCall);
                imgSMS.GestureRecognizers.Add(tapSms);
                imgEditPhone.GestureRecognizers.Add(tapEditPhone);
                imgEditNote.GestureRecognizers.Add(tapEditNote);
                imgTerminate.GestureRecognizers.Add(tapterminate);

                // A number made only of digits is shown in dashed form, so ten digits 5551234567
                // become 555-123-4567. A number that already has dashes is shown as stored, and
                // one with no digits is shown as "No phone number".
                if (model.CellPhone.Any(char.IsDigit))
                {
                    if (!model.CellPhone.Contains("-"))
                        lblPhone.Text = String.Format("{0:###-###-####}", SafeConvert.SafeInt64(model.CellPhone));
                    else
                        lblPhone.Text = model.CellPhone;
                }
                else
                {
                    lblPhone.Text = "No phone number";
                }
                entryPhone.Text = model.CellPhone;
                layoutEditPhone.Children.Add(entryPhone);
                layoutEditPhone.Children.Add(btnPhoneCancel);
                layoutEditPhone.Children.Add(btnPhoneSave);


                layoutDisplayPhone.Children.Add(lblPhone);
                layoutDisplayPhone.Children.Add(imgEditPhone);
                // Call and SMS icons appear only when the number has a digit; BtnPhoneSave_Clicked
                // adds them later if a number is saved.
                if (model.CellPhone.Any(char.IsDigit))
                {
                    layoutDisplayPhone.Children.Add(imgPhone);
                    layoutDisplayPhone.Children.Add(imgSMS);
                }


                gridPhone.Children.Add(new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        layoutDisplayPhone,
                        layoutEditPhone
                    }
                }, 0, 0);


                // The label shows a placeholder for an empty note, while the entry receives the
                // raw value, which may be null.
                lblNote.Text = string.IsNullOrEmpty(model.MgrApps_Notes) ? "No notes" : model.MgrApps_Notes;
                entryNote.Text = model.MgrApps_Notes;
                entryNote.TextChanged += EntryNote_TextChanged;
                // Pressing return in the note entry saves as the Save button does; the handler
                // does not read its arguments.
                entryNote.Completed += (s, e) => {
                    BtnNoteSave_Clicked(null, null);
                };
                gridEditNote.Children.Add(entryNote, 0, 0);

                gridEditNote.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        btnNoteCancel,
                        btnNoteSave
                    }
                }, 1, 0);



                layoutDisplayNote.Children.Add(lblNote);
                layoutDisplayNote.Children.Add(imgEditNote);

                gridNote.Children.Add(new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        layoutDisplayNote,
                        gridEditNote
                    }
                }, 0, 0);

                // The name goes in column 0 and the icon stack in column 1 of the same row.
                gridAvailable.Children.Add(new Label
                {
                    Text = model.EmployeeFullName,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                }, 0, 0);
                gridAvailable.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Children =
                    {
                        imgAvailable,
                        imgTerminate,
                    }
                }, 1, 0);


                layoutEmployee.Children.Add(gridAvailable);
                layoutEmployee.Children.Add(new Label { Text = model.JobName, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), });
                layoutEmployee.Children.Add(gridPhone);
                layoutEmployee.Children.Add(gridNote);

                frameEmployee.Content = layoutEmployee;
                // Only Android and iOS get an outline color; other platforms keep the frame's
                // default.
                switch (Xamarin.Forms.Device.RuntimePlatform)
                {
                    case Xamarin.Forms.Device.Android:
                        frameEmployee.OutlineColor = Xamarin.Forms.Color.Black;
                        break;
                    case Xamarin.Forms.Device.iOS:
                        frameEmployee.OutlineColor = Xamarin.Forms.Color.Silver;
                        break;
                }

                layoutMain.Children.Add(frameEmployee);
                gridActivity.Children.Add(btnActivity, 0, 0);
                gridActivity.Children.Add(btnSetting, 1, 0);

                layoutMain.Children.Add(gridActivity);

                btnActivity.Clicked += BtnActivity_Clicked;
                btnSetting.Clicked += BtnSetting_Clicked;

                layoutMain.Children.Add(new Label { Text = "Schedule", FontSize = 18, VerticalTextAlignment = TextAlignment.Center });


                // The indicator sits between the header area and the list, so it shows just above
                // the schedule while loading.
                Content = new StackLayout { Spacing = 0, Children = { layoutMain, grayLine, ai, scheduleListView } };
            }
            catch (Exception ex)
            {
                // Context sent with the handled error: where it happened, unit, user, device, and
                // which employee the page was built for.
                Dictionary<string, string> dicEvents = new Dictionary<string, string>
                {
                    { "Location", "Ctor in EmployeeDetailPage" },
                    {"UnitID", App.CurrentUnit.MemberID.ToString() },
                    {"Username", Settings.Username },
                    { "DeviceID", App.DeviceID },
                     { "Device model", App.DeviceModel },
                      { "EmployeeFullName", inputModel.EmployeeFullName },
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dicEvents);
                // Sets the static App Center attachment callback so that reports it is asked about
                // carry this exception's stack trace as a text file.
                Microsoft.AppCenter.Crashes.Crashes.GetErrorAttachments = (report) =>
                {
                    return new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] {
                                Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(ex.StackTrace, "stacktrace.txt") };
                };
            }
        }

        /// <summary>
        /// The parameter shadows the page's model field, so model here is the tapped schedule, not
        /// the employee.
        /// </summary>
        async void ScheduleListView_lblDetailTapped(ScheduleModel model)
        {
            // Closing only through OK keeps the popup from closing on a stray tap outside it.
            BreakDetailPage popBreak = new BreakDetailPage(model);
            popBreak.CloseWhenBackgroundIsClicked = false;
            // OK pops the top popup on the shared stack if there is one.
            popBreak.BtnOKClicked += async () =>
            {
                if (navBreak.PopupStack.Any())
                {
                    await navBreak.PopAsync(true);
                }
            };
            // Open Break Popup
            if (!navBreak.PopupStack.Contains(popBreak))
            {
                await navBreak.PushAsync(popBreak, true);
            }
        }

        /// <summary>
        /// Raised by the settings popup itself; like the Cancel button, it pops the top popup only
        /// when the stack is not empty.
        /// </summary>
        async void PageSetting_PopupSettingPageCancel()
        {
            if (navSetting.PopupStack.Any())
            {
                await navSetting.PopAsync(true);
            }
        }

        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (navSetting.PopupStack.Any())
            {
                await navSetting.PopAsync(true);
            }
        }

        /// <summary>
        /// Collects the switch states from the settings popup and posts them. The popup closes only
        /// after a successful save and the user's OK; when the call fails or returns false, nothing
        /// is shown and the popup stays open.
        /// </summary>
        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Edit availability, chat and create-new-chat count only when their grids are visible
            // in the popup; when hidden they are sent as false whatever the switches show.
            EmployeePrivilegeModel privilegeModel = new EmployeePrivilegeModel
            {
                UnitID = model.UnitID,
                EmployeeID = model.EmployeeID,
                FirstName = model.FirstName,
                LastName = model.LastName,
                AllowToRequestOff = pageSetting.switchRequestOff.IsToggled,
                AllowToTradeShift = pageSetting.switchShiftTrade.IsToggled,
                AllowToRequestToWork = pageSetting.switchRequestToWork.IsToggled,
                AllowToViewOtherSchedules = pageSetting.switchViewOtherSchedules.IsToggled,
                AllowToEditAvailability = pageSetting.gridSettingEditAvailability.IsVisible ? pageSetting.switchEditAvailability.IsToggled : false,
                AllowToChat = pageSetting.gridSettingChat.IsVisible ? pageSetting.switchChat.IsToggled : false,
                AllowToCreateNewChat = pageSetting.gridSettingChat.IsVisible ? pageSetting.switchCreateNewChat.IsToggled : false
            };
            ServiceResult<bool> result = await ServiceController.PostEmployeePrivilege<bool>(this, privilegeModel);
            // Both the transport (IsOK) and the service's own boolean must succeed.
            if (result.IsOK && result.Result)
            {
                CustomDisplayAlert customDisplayAlert = new CustomDisplayAlert(this, "Notice"
                                            , "The change has been saved successfully!"
                                            , "OK", async () =>
                                            {
                                                if (navSetting.PopupStack.Any())
                                                {
                                                    await navSetting.PopAsync(true);
                                                }
                                            }
                                            );

                customDisplayAlert.Show();
            }
        }
        async void BtnSetting_Clicked(object sender, EventArgs e)
        {
            // Pushes the single pageSetting instance only when it is not already on the popup
            // stack, so a double tap does not push it twice.
            if (!navSetting.PopupStack.Contains(pageSetting))
            {
                await navSetting.PushAsync(pageSetting, true);
            }
        }

        void BtnActivity_Clicked(object sender, EventArgs e)
        {
            // Not awaited; the handler returns as soon as the push starts.
            Navigation.PushAsync(new EmployeeActivityPage(model));
        }

        /// <summary>
        /// Caps notes at 1000 characters by putting back the previous text. This assignment fires
        /// TextChanged again with the shorter text, which then passes. A null text (an employee
        /// with no note) passes too.
        /// </summary>
        void EntryNote_TextChanged(object sender, TextChangedEventArgs e)
        {
            // restrict max length
            if (e.NewTextValue?.Length > 1000)
            {
                entryNote.Text = e.OldTextValue;
            }
        }


        /// <summary>
        /// Keeps the phone entry at most 12 characters (ten digits plus two dashes) and enables
        /// Save only at exactly 12. Typing an eleventh digit would give 13 characters and is
        /// undone. The text is then rewritten with dashes, which raises TextChanged again; on that
        /// pass the text is already formatted and comes out the same.
        /// </summary>
        void EntryPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            // restrict max length
            if (e.NewTextValue.Length > 12)
            {
                // Putting back the old text raises TextChanged again, and that pass does the
                // formatting, so this one returns early.
                entryPhone.Text = e.OldTextValue;
                return;
            }
            else
            {
                // Fewer than 12 characters means an incomplete number, so Save is turned off until
                // the length is exactly 12.
                if (e.NewTextValue.Length < 12)
                {
                    if (btnPhoneSave.IsEnabled)
                    {
                        btnPhoneSave.IsEnabled = false;
                    }
                }
                else
                    btnPhoneSave.IsEnabled = true;
            }

            // update format
            // The dashes are removed and then put back, so typing or deleting anywhere reflows the
            // groups. For example, "5551234567" becomes "555-1234567" after the first insert, and
            // then "555-123-4567".
            var phone = e.NewTextValue.Replace("-", "");

            // The dash positions follow the groups 3-3-4: the first goes after three digits, and
            // the second lands at index 7, because the first dash has already moved the text one
            // place.
            if (phone.Length >= 4)
                phone = phone.Insert(3, "-");
            if (phone.Length >= 8)
                phone = phone.Insert(7, "-");
            entryPhone.Text = phone;
        }

        /// <summary>
        /// Loads the schedule from the start of the current week through the end of the next week
        /// (14 days) and turns it into one group per day. After the first appearance it only shows
        /// and hides the indicator.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            ai.IsVisible = true;
            var Now = DateTime.Now;
            // getFirstDateOfWeek keeps the time of day, so the window end and the loop dates carry
            // the same time, and the <= comparison below still covers exactly 14 days.
            DateTime firstDateOfCurrentWeek = getFirstDateOfWeek(Now);
            DateTime lastDateOfNextWeek = firstDateOfCurrentWeek.AddDays(13);
            // Today's offset from the start of the week, from 0 to 6, later used as the group
            // index to scroll to.
            int todayDayOfWeek = (Now.Date - firstDateOfCurrentWeek.Date).Days;
            if (this.model != null && isFirstTimeLoading)
            {
                // The flag is cleared before the await, so a second OnAppearing during the request
                // does not send another one.
                isFirstTimeLoading = false;
                // Dates are sent as month-day-year with dashes, and the employee's split first and
                // last names go with them.
                ServiceResult<List<ScheduleModel>> result = await ServiceController.GetEmployeeSchedule<List<ScheduleModel>>(this, model.UnitID, model.EmployeeID, firstDateOfCurrentWeek.ToString("MM-dd-yyyy"), lastDateOfNextWeek.ToString("MM-dd-yyyy"), model.FirstName, model.LastName);
                if (result.IsOK)
                {
                    this.scheduleModelList = result.Result;
                    // A successful call with a null result is treated as no schedules, so every
                    // day gets a placeholder.
                    if (scheduleModelList == null)
                    {
                        scheduleModelList = new List<ScheduleModel>();
                    }

                    groupedSchedules.Clear();
                    // A new collection is assigned, and the list picks it up when ItemsSource is
                    // set below.
                    groupedSchedules = new ObservableCollection<ScheduleListViewModel>();
                    DateTime currentDate = firstDateOfCurrentWeek;
                    // Each day gets exactly one group. With no entries, the group holds one blank
                    // ScheduleModel. With any working entry, it holds only the working entries.
                    // With only non-working entries, it holds one non-working entry from midnight
                    // to midnight. Every group therefore has at least one item, which the [0] in
                    // the scroll call relies on.
                    while (currentDate <= lastDateOfNextWeek)
                    {
                        // Entries are matched to a day by the calendar date of StartTime only, so
                        // a shift that crosses midnight falls under the day it starts.
                        var daySchedules = scheduleModelList.FindAll(s => s.StartTime.Date == currentDate.Date);
                        if (daySchedules.Count == 0)
                        {
                            groupedSchedules.Add(new ScheduleListViewModel(currentDate.Date) {
                                 new ScheduleModel()
                            });
                        }
                        else if (daySchedules.Any(s => s.IsWorking))
                        {
                            var list = new ScheduleListViewModel(currentDate.Date);

                            foreach (var item in daySchedules.FindAll(s => s.IsWorking))
                            {
                                list.Add(item);
                            }
                            groupedSchedules.Add(list);
                        }
                        else
                        {
                            groupedSchedules.Add(new ScheduleListViewModel(currentDate.Date) {
                                 new ScheduleModel
                                 {
                                     BusinessDate = currentDate.Date,
                                     StartTime = currentDate.Date,
                                     EndTime = currentDate.Date,
                                     IsWorking = false
                                 }
                            });
                        }

                        currentDate = currentDate.AddDays(1);
                    }

                    scheduleListView.ItemsSource = groupedSchedules;
                    // Today's offset from the window start is used as the group index, as the
                    // groups count from the window start, so today's first entry is centred.
                    scheduleListView.ScrollTo(groupedSchedules[todayDayOfWeek][0], groupedSchedules[todayDayOfWeek], ScrollToPosition.Center, true);
                }
                else
                {
                    CustomDisplayAlert customDisplayAlert = new CustomDisplayAlert(this, "Notice", "Sorry, we encounter problem while trying to retrieve your data. Please try again later.", "OK", null);
                    customDisplayAlert.Show();
                }

            }

            // Runs after both success and failure, and also on later appearances when nothing was
            // loaded.
            ai.IsVisible = false;
        }

        /// <summary>
        /// Asks for confirmation first; Yes posts the termination. When the service returns true,
        /// an alert is shown, and its OK pops this page off the navigation stack.
        /// </summary>
        void TapGestureTerminate_Tapped(object sender, EventArgs e)
        {
            CustomDisplayAlert customDisplayAlert = new CustomDisplayAlert(this
                                                                                , "Confirm", "Are you sure you want to terminate this employee? By doing this, the employee will no longer have access to the Scheduling app."
                                                                                , "No", null
                                                                                , "Yes", async () =>
                                                                                {
                                                                                    ServiceResult<bool> result = await ServiceController.PostTerminateEmployee<bool>(this, model);
                                                                                    // Only the boolean result is checked; when it is
                                                                                    // false, no message is shown and the page stays
                                                                                    // open.
                                                                                    if (result.Result)
                                                                                    {
                                                                                        CustomDisplayAlert terminatedAlert = new CustomDisplayAlert(this
                                                                                            , "Notice", "The employee has been terminated successfully!"
                                                                                            , "OK", async () =>
                                                                                            {
                                                                                                if (Navigation.NavigationStack.Count > 0)
                                                                                                {
                                                                                                    await Navigation.PopAsync();
                                                                                                }
                                                                                            }
                                                                                            );
                                                                                        terminatedAlert.Show();
                                                                                    }
                                                                                }
                                                                                );
            customDisplayAlert.Show();
        }

        /// <summary>
        /// Opens the availability page for this employee; the second argument is passed as null.
        /// </summary>
        void TapGestureAvailable_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AvailablePage(model, null));
        }

        /// <summary>
        /// Resets the entry to the saved number, dropping unsaved edits. The assignment also runs
        /// EntryPhone_TextChanged, which formats it and sets whether Save is enabled.
        /// </summary>
        void TapGestureEditPhone_Tapped(object sender, EventArgs e)
        {
            entryPhone.Text = model.CellPhone;
            entryPhone.Focus();
            layoutEditPhone.IsVisible = true;
            layoutDisplayPhone.IsVisible = false;
        }

        /// <summary>
        /// Resets the entry to the saved note, then swaps the display row for the editor.
        /// </summary>
        void TapGestureEditNote_Tapped(object sender, EventArgs e)
        {
            entryNote.Text = model.MgrApps_Notes;
            entryNote.Focus();
            gridEditNote.IsVisible = true;
            layoutDisplayNote.IsVisible = false;
        }

        /// <summary>
        /// Closes the editor at once and posts only when the entry is not empty and its trimmed
        /// text differs from the saved note. Clearing the entry therefore never removes a note. The
        /// model is updated before the call, so when the call returns false the label keeps the old
        /// text while the model holds the new one.
        /// </summary>
        async void BtnNoteSave_Clicked(object sender, EventArgs e)
        {
            gridEditNote.IsVisible = false;
            layoutDisplayNote.IsVisible = true;
            // Compares against the trimmed text: adding only surrounding spaces to an unchanged
            // note sends nothing.
            if (!string.IsNullOrEmpty(entryNote.Text) && model.MgrApps_Notes != entryNote.Text.Trim())
            {
                model.MgrApps_Notes = entryNote.Text.Trim();
                ai.IsVisible = true;

                var result = await ServiceController.PostNotes<bool>(this, model);
                if (result.Result)
                {
                    lblNote.Text = model.MgrApps_Notes;
                }
                ai.IsVisible = false;
            }
        }

        void BtnNoteCancel_Clicked(object sender, EventArgs e)
        {
            gridEditNote.IsVisible = false;
            layoutDisplayNote.IsVisible = true;
        }

        /// <summary>
        /// Closes the editor and posts only when the trimmed entry differs from the saved number.
        /// The label shows the entered text as it stands (already dashed by the entry) only when
        /// the service returns true.
        /// </summary>
        async void BtnPhoneSave_Clicked(object sender, EventArgs e)
        {
            layoutEditPhone.IsVisible = false;
            layoutDisplayPhone.IsVisible = true;
            if (model.CellPhone != entryPhone.Text.Trim())
            {
                model.CellPhone = entryPhone.Text.Trim();
                ai.IsVisible = true;

                var result = await ServiceController.PostPhoneNumber<bool>(this, model);
                if (result.Result)
                {
                    lblPhone.Text = model.CellPhone;
                }
                ai.IsVisible = false;
                // A number saved from an empty state had no call or SMS icons; they are added here
                // once, and the contains check keeps repeat saves from adding them again.
                if (!layoutDisplayPhone.Children.Contains(imgPhone) && !layoutDisplayPhone.Children.Contains(imgSMS))
                {
                    layoutDisplayPhone.Children.Add(imgPhone);
                    layoutDisplayPhone.Children.Add(imgSMS);
                }
            }
        }

        /// <summary>
        /// Only swaps the layouts back; the entry keeps its edited text until the next edit tap
        /// resets it.
        /// </summary>
        void BtnPhoneCancel_Clicked(object sender, EventArgs e)
        {
            layoutEditPhone.IsVisible = false;
            layoutDisplayPhone.IsVisible = true;
        }


        /// <summary>
        /// Moves the date back to the culture's first day of the week and keeps the time of day.
        /// With Sunday as the first day, Wednesday gives a difference of 0 - 3 = -3, which lands on
        /// the Sunday before. With Monday as the first day, Sunday gives 1 - 0 = 1, which is moved a
        /// week back to the Monday before.
        /// </summary>
        public static DateTime getFirstDateOfWeek(DateTime date)

        {

            int diff = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - date.DayOfWeek;
            // The difference between the two weekday values falls between -6 and 6; moving
            // positive values back a week leaves it between -6 and 0, so the result is never after
            // the given date.
            if (diff > 0)
                diff -= 7;

            return date.AddDays(diff);

        }
    }


}
