/*
 * Shows one logbook entry as a form that can be viewed, edited or started fresh, and saves it
 * through ServiceController. The constructor uses the incoming model's Subject to choose read-only
 * or editable mode, builds the layout and wires the handlers. Edit and New switch the form to
 * editable mode by toggling the same controls the constructor sets. Save checks both editors,
 * builds a new LogBookModel from them and the picker's date, and posts it. After a successful
 * save, the alert's callback clears the editors and pops the page, while Share sends the stored
 * entry through an Android chooser.
 */
using Android.Content;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;

using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace DalviTec.Pages
{
    public class LogPage : ContentPage
    {
        /// <summary>
        /// Holds the entry passed to the constructor; Share reads its Subject and Body, not the
        /// editors, so text changed on screen is not what gets shared.
        /// </summary>
        LogBookModel model;

        /// <summary>
        /// Added to the toolbar only when the constructor opens the entry in read-only mode.
        /// </summary>
        ToolbarItem tbiShare = new ToolbarItem
        {
            Text = "Share",
            Icon = "share.png"
        };

        /// <summary>
        /// Two equal star columns that hold Edit in column 0 and New in column 1; shown only while
        /// the entry is read-only.
        /// </summary>
        Grid gridBtn = new Grid
        {
            Padding = App.PagePadding,
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            }
        };

        /// <summary>
        /// Its Date becomes the Date of the model that Save builds, so New and Edit both save
        /// against the entry's original day.
        /// </summary>
        CenteredDatePicker datepicker = new CenteredDatePicker
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Fill,
            Format = "ddd, MMMM dd, yyyy",
            Scale = Device.Idiom == TargetIdiom.Tablet ? 1.2 : 1
        };

        Label lblDate = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        Label lblWarning = new Label
        {
            Text = "Exceed maximum of 50 characters",
            FontAttributes = FontAttributes.Italic,
            FontSize = 18,
            VerticalTextAlignment = TextAlignment.Center,
            TextColor = Color.OrangeRed,
            IsVisible = false
        };

        Label lblBy = new Label
        {
            FontAttributes = FontAttributes.Italic
        };

        /// <summary>
        /// Title editor; EditorTitle_TextChanged keeps its text at 50 characters or fewer.
        /// </summary>
        CustomLogbookEditor editorTitle = new CustomLogbookEditor
        {
            HeightRequest = 70,
            BackgroundColor = CustomColor.gray_200.ToFormsColor(),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        CustomLogbookEditor editorNote = new CustomLogbookEditor
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 70 : 100,
            BackgroundColor = CustomColor.gray_200.ToFormsColor()
        };

        Button btnSave = new Button
        {
            Text = "Save",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = CustomColor.lime_600.ToFormsColor(),
            TextColor = Color.White
        };

        Button btnEdit = new Button
        {
            Text = "Edit",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = CustomColor.lime_600.ToFormsColor(),
            TextColor = Color.White
        };

        Button btnNew = new Button
        {
            Text = "New",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            TextColor = Color.White
        };

        /// <summary>
        /// Receives mainLayout as content and fills the whole relative layout.
        /// </summary>
        CustomScrollview scrollview = new CustomScrollview();

        /// <summary>
        /// Stays hidden except while a save request is awaited.
        /// </summary>
        CustomActivityIndicator loadingIndicator = new CustomActivityIndicator
        {
            IsVisible = false,
            IsRunning = true,
            Color = CustomColor.blue_400.ToFormsColor()
        };

        /// <summary>
        /// Builds the page for inputModel, chooses the mode, lays out the controls and subscribes
        /// every handler.
        /// </summary>
        public LogPage(LogBookModel inputModel)
        {
            // This Title also becomes the subject line of the shared message.
            Title = $"Logbook Entry for {inputModel.Date.ToString("ddd, MMMM dd, yyyy")}";

            model = inputModel;

            // An entry counts as existing only when Subject is neither null, empty nor "No entry";
            // for example, Subject "No entry" opens an empty editable form with Save showing and
            // no Share item.
            if (inputModel.Subject != "No entry" && !String.IsNullOrEmpty(inputModel.Subject))
            {
                editorTitle.Text = inputModel.Subject;
                lblBy.IsVisible = true;
                // CreatedOn goes through Convert.ToDateTime twice, once for the long date and once
                // for "hh:mm tt", a 12-hour time with AM or PM.
                lblBy.Text = $"By: {inputModel.FullName} on {Convert.ToDateTime(inputModel.CreatedOn).ToString("ddd, MMMM dd, yyyy")} at {Convert.ToDateTime(inputModel.CreatedOn).ToString("hh:mm tt")}";
                editorTitle.IsEnabled = false;
                editorNote.IsEnabled = false;
                gridBtn.IsVisible = true;
                btnSave.IsVisible = false;
                ToolbarItems.Add(tbiShare);
            }
            else
            {
                lblBy.IsVisible = false;
                editorTitle.IsEnabled = true;
                editorNote.IsEnabled = true;
                gridBtn.IsVisible = false;
                btnSave.IsVisible = true;
            }
            // Subscribed in both modes, though the item is only on the toolbar for an existing
            // entry.
            tbiShare.Clicked += TbiShare_Clicked;

            

            datepicker.Date = inputModel.Date.Date;
            lblDate.Text = inputModel.Date.ToString("ddd, MMMM dd, yyyy");
            // A Body of a single space is treated as no body, so the editor starts blank.
            editorNote.Text = inputModel.Body == " " ? "" : inputModel.Body;
            btnSave.Clicked += BtnSubmit_Clicked;
            StackLayout mainLayout = new StackLayout
            {
                Spacing = 5,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = App.PagePadding,
                Children =
                {
                    new StackLayout
                    {
                        Spacing=5,
                        Children =
                        {
                            new StackLayout{
                                Orientation= StackOrientation.Horizontal,
                                Spacing=10,
                                Children =
                                {
                                    new Label {
                                        Text="Title:",
                                        FontSize=18,
                                        TextColor=Color.Black,
                                        VerticalTextAlignment = TextAlignment.Center
                                    },
                                    lblWarning
                                }
                            },
                            editorTitle
                        }
                    },
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Label
                            {
                                Text ="Body:",
                                FontSize = 18,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center
                            },
                            editorNote,
                            lblBy,
                            btnSave,
                            gridBtn
                        }
                    }
                }
            };
            // Subscribed after the constructor has set editorTitle.Text, so a preloaded subject
            // does not pass through the length check.
            editorTitle.TextChanged += EditorTitle_TextChanged;
            gridBtn.Children.Add(btnEdit, 0, 0);
            gridBtn.Children.Add(btnNew, 1, 0);
            btnEdit.Clicked += BtnEdit_Clicked;
            btnNew.Clicked += BtnNew_Clicked;

            // Measures the indicator against the parent's size to get its requested width, which
            // both position constraints use.
            Func<RelativeLayout, double> getAIWidth = parent => 
            loadingIndicator.Measure(parent.Width, parent.Height).Request.Width;

            RelativeLayout relativeLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        {scrollview, Constraint.Constant(0), Constraint.Constant(0),
                            Constraint.RelativeToParent(parent => { return parent.Width; }),
                            Constraint.RelativeToParent(parent => { return parent.Height; })
                        },
                        {loadingIndicator,
                            Constraint.RelativeToParent(parent =>
                            {
                                // Centres the indicator across the device width; for a width of
                                // 400 and an indicator 40 wide, x is 400/2 - 40/2 = 180.
                                return App.DeviceWidth/2 - getAIWidth(parent)/2;
                            }),
                            Constraint.RelativeToParent(parent =>
                            {
                                // Places it around a third of the device height, subtracting half
                                // the measured width; for a height of 900 and width 40, y is 300 -
                                // 20 = 280.
                                return App.DeviceHeight/3 - getAIWidth(parent) /2;
                            })
                        }
                    }
            };

            // The scroll view takes mainLayout as its content and fills relativeLayout, which
            // becomes the page content, so the indicator shows over the form.
            scrollview.Content = mainLayout;

            Content = relativeLayout;
        }

        /// <summary>
        /// Sends the stored entry as a text/html ActionSend intent through a system chooser, with
        /// the page Title as subject and title, body and byline as text.
        /// </summary>
        private void TbiShare_Clicked(object sender, EventArgs e)
        {
            Intent sharingIntent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
            sharingIntent.SetType("text/html"); //MIME type
            sharingIntent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "" });//email address
            sharingIntent.PutExtra(Android.Content.Intent.ExtraSubject, Title);
            sharingIntent.PutExtra(Android.Content.Intent.ExtraText, $"Title: {model.Subject}\n\nBody:\n{model.Body}\n\n{lblBy.Text}");
            // Started for a result with SHARE_REQUEST_CODE so the current activity's result
            // callback can tell this request apart.
            CrossCurrentActivity.Current.Activity.StartActivityForResult(Intent.CreateChooser(sharingIntent, "Share via"),Constant.SHARE_REQUEST_CODE);
        }

        /// <summary>
        /// Caps the title at 50 characters by putting back the previous text; setting Text raises
        /// TextChanged again with the old value, which passes. Pasting 60 characters over a
        /// 10-character title leaves those 10. Errors are reported to App Center rather than
        /// thrown.
        /// </summary>
        private void  EditorTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 50)
                {
                    editorTitle.Text = e.OldTextValue;
                }
            }
            catch (Exception ex)
            {
                // Context sent with the error report: where it happened, the user, unit, both text
                // values and the device.
                Dictionary<string, string> dataInfo = new Dictionary<string, string>
                {
                    { "Location", "EditorTitle_TextChanged in Log page" },
                    { "Username" , Settings.Username},
                    { "UnitID", App.CurrentUnit.MemberID.ToString()},
                    { "NewTextValue",e.NewTextValue },
                    { "OldTextValue",e.OldTextValue },
                    { "DeviceID", App.DeviceID},
                    { "Device model",App.DeviceModel},
                };
                Crashes.TrackError(ex, dataInfo);
            }
        }

        #region BUTTON EVENT HANDLERS
        /// <summary>
        /// Starts a new entry on the same page: both editors are cleared and enabled, the byline
        /// and Edit/New grid hide, and Save shows. The picker keeps its date, so the new note is
        /// saved for the same day.
        /// </summary>
        private void BtnNew_Clicked(object sender, EventArgs e)
        {
            lblDate.IsVisible = false;
            lblBy.IsVisible = false;
            editorTitle.IsEnabled = true;
            editorTitle.ClearValue(Entry.TextProperty);
            editorNote.IsEnabled = true;
            editorNote.ClearValue(Editor.TextProperty);
            gridBtn.IsVisible = false;
            btnSave.IsVisible = true;
        }

        /// <summary>
        /// Unlocks the existing text for editing and swaps the Edit/New grid for Save, without
        /// clearing anything.
        /// </summary>
        private void BtnEdit_Clicked(object sender, EventArgs e)
        {
            lblBy.IsVisible = false;
            editorTitle.IsEnabled = true;
            editorNote.IsEnabled = true;
            gridBtn.IsVisible = false;
            btnSave.IsVisible = true;
        }

        /// <summary>
        /// Checks the title first, then the body, stopping at the first empty one with an alert;
        /// only when both have text is the model built and sent.
        /// </summary>
        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(editorTitle.Text))
            {
                CustomDisplayAlert displayAlert = new CustomDisplayAlert(
                    this,
                    "Notice",
                    "Please fill in the title", "OK");
                displayAlert.Show();
                return;
            }
            if (String.IsNullOrEmpty(editorNote.Text))
            {
                CustomDisplayAlert displayAlert = new CustomDisplayAlert(
                    this,
                    "Notice",
                    "Please fill in the notes", "OK");
                displayAlert.Show();
                return;
            }
            LogBookModel savingModel = new LogBookModel
            {
                Subject = editorTitle.Text.Replace(Environment.NewLine," "),
                Body = editorNote.Text,
                Date = datepicker.Date,
                UnitID = (short)App.CurrentUnit.MemberID,
                EntryType = "Notes"
            };

            try
            {
                // Shown before the await so it is visible for the whole request.
                loadingIndicator.IsVisible = true;
                ServiceResult<bool> results = await ServiceController.UpdateLogBook<bool>(this, savingModel);
                // Counts as saved only when the call is OK and its Result is true; any other
                // outcome just hides the indicator with no alert.
                if (results.IsOK && results.Result)
                {
                    CustomDisplayAlert displayAlert = new CustomDisplayAlert(
                        this,
                        "Entry Saved",
                        $"The logbook entry for {savingModel.Date.ToString("ddd, MMMM dd, yyyy")} has been saved.",
                        "OK",
                        async () =>
                        {
                            // The length handler is detached while the title is cleared, then
                            // attached again, so clearing does not run through it.
                            editorTitle.TextChanged -= EditorTitle_TextChanged;
                            editorTitle.ClearValue(Entry.TextProperty);
                            editorTitle.TextChanged += EditorTitle_TextChanged;
                            editorNote.ClearValue(Editor.TextProperty);
                            // Pops only when the navigation stack has a page in it.
                            if (Navigation.NavigationStack.Count > 0)
                            {
                                await Navigation.PopAsync();
                            }

                        });
                    displayAlert.Show();
                }
                // Runs after both a saved and an unsaved result, since it follows the if block.
                loadingIndicator.IsVisible = false;
            }
            catch (Exception ex)
            {                
                // The report includes every property of the model being saved, collected by
                // Utility.GetAllProperties.
                Dictionary<string, string> dataInfo = new Dictionary<string, string>
                {
                    { "Location", "BtnSubmit_Clicked in Log page" },
                    { "Username" , Settings.Username},
                    { "UnitID", App.CurrentUnit.MemberID.ToString()},
                    { "Info model" ,Utility.GetAllProperties(savingModel) },
                    { "DeviceID", App.DeviceID},
                    { "Device model",App.DeviceModel},
                };
                Crashes.TrackError(ex, dataInfo);
                // Hidden before the failure alert so the spinner does not stay over the form.
                loadingIndicator.IsVisible = false;
                CustomDisplayAlert displayAlert = new CustomDisplayAlert(
                    this,
                    "Oops! Something went wrong",
                    "The logbook entry was not saved. Please try again later.", "OK");
                displayAlert.Show();
            }


        }
        #endregion
    }
}
