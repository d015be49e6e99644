/*
 * Builds a broadcast form and posts what it collects as a BroadcastMessageModel: the subject, the
 * message, the checked units and jobs, the send-to choice and the confirmation flag. Each list
 * row's checkbox writes its state onto the bound UnitModel or JobModel. BtnSend_Clicked then reads
 * the checked rows back out of lvUnit.listUnit and lvJob.listJob, so those model flags are the
 * only record of the choice. The picker's second item has two effects: it shows the date pickers,
 * and it puts their dates into the model. An exception thrown while posting is reported to App
 * Center Crashes along with the model's properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// Writes a broadcast message and sends it to the employees of the chosen units and jobs, or
    /// only to those of them scheduled between two dates. Units and jobs load on first appearance.
    /// </summary>
    public class BroadcastPage : ContentPage
    {
        /// <summary>
        /// Required: a null, empty or whitespace-only subject stops the send before any model is
        /// built.
        /// </summary>
        CustomEntry entrySubject = new CustomEntry
        {
            Placeholder = "Subject",
            BackgroundColor = CustomColor.gray_200.ToFormsColor(),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        /// <summary>
        /// Required in the same way as the subject; tablets get the shorter editor, 70 against 100
        /// on other devices.
        /// </summary>
        CustomEditor editorMessage = new CustomEditor
        {
            Placeholder = "Message",
            HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 70 : 100,
            BackgroundColor = CustomColor.gray_200.ToFormsColor(),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        /// <summary>
        /// Its listUnit holds the UnitModel rows; each row's isSelected flag decides whether its
        /// MemberID is sent.
        /// </summary>
        UnitListView lvUnit = new UnitListView { HeightRequest = 90 };

        /// <summary>
        /// Its listJob holds the JobModel rows; the JobCode of each row with isSelected set is
        /// sent.
        /// </summary>
        JobListView lvJob = new JobListView { HeightRequest = 180 };

        /// <summary>
        /// Its item is sent as BroadcastType; the second one sends the dates below.
        /// </summary>
        Picker pickerType = new Picker
        {
            Title = "Send to",
            Items = { "All employees", "Employees scheduled" },
            SelectedIndex = 0
        };

        /// <summary>
        /// Read only when pickerType's index is 1; otherwise neither date goes into the model.
        /// </summary>
        CenteredDatePicker pickerFrom = new CenteredDatePicker { Format = "ddd, MMM dd, yyyy", HorizontalOptions = LayoutOptions.FillAndExpand };

        CenteredDatePicker pickerTo = new CenteredDatePicker { Format = "ddd, MMM dd, yyyy", HorizontalOptions = LayoutOptions.FillAndExpand };

        /// <summary>
        /// Holds the From and To rows; hidden until the second send-to item is picked.
        /// </summary>
        StackLayout layoutDates = new StackLayout { IsVisible = false };

        /// <summary>
        /// Its toggled state is sent as RequireConfirmation.
        /// </summary>
        Switch switchConfirmation = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand };

        /// <summary>
        /// Disabled while the post is awaited and enabled again when the response arrives.
        /// </summary>
        Button btnSend = new Button
        {
            Text = "Send",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = CustomColor.lime_600.ToFormsColor(),
            TextColor = Color.White
        };

        /// <summary>
        /// Always running; showing or hiding it is what starts or stops the visible spinner.
        /// </summary>
        CustomActivityIndicator loadingIndicator = new CustomActivityIndicator
        {
            IsVisible = false,
            IsRunning = true,
            Color = CustomColor.blue_400.ToFormsColor()
        };

        public BroadcastPage()
        {
            Title = "New Broadcast Message";

            // The lists raise their events with the checkbox; its binding context is the row's
            // unit or job (null while a cell is unbound).
            lvUnit.CheckboxChecked += checkbox =>
            {
                // The pattern match skips a checkbox whose context is null or another type, so an
                // unbound cell changes nothing.
                if (checkbox.BindingContext is UnitModel unit)
                {
                    unit.isSelected = checkbox.Checked;
                }
            };
            lvJob.CheckboxChecked += checkbox =>
            {
                if (checkbox.BindingContext is JobModel job)
                {
                    job.isSelected = checkbox.Checked;
                }
            };
            // Visibility only follows the index. The dates are sent because BtnSend_Clicked checks
            // the same index again, not because the layout is visible.
            pickerType.SelectedIndexChanged += (s, e) => layoutDates.IsVisible = pickerType.SelectedIndex == 1;
            btnSend.Clicked += BtnSend_Clicked;

            // Each date row pairs a label with its picker; the two rows sit inside layoutDates, so
            // they hide and show together.
            layoutDates.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = "From:", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center }, pickerFrom } });
            layoutDates.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = "To:", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center }, pickerTo } });

            // The scroll view lets the form scroll when it is taller than the screen, for example
            // with both lists and the date rows visible.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Spacing = 5,
                    Padding = App.PagePadding,
                    Children =
                    {
                        new Label { Text = "Subject:", FontSize = 18, TextColor = Color.Black },
                        entrySubject,
                        new Label { Text = "Message:", FontSize = 18, TextColor = Color.Black },
                        editorMessage,
                        new Label { Text = "Units:", FontSize = 18, TextColor = Color.Black },
                        lvUnit,
                        new Label { Text = "Jobs:", FontSize = 18, TextColor = Color.Black },
                        lvJob,
                        pickerType,
                        layoutDates,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new Label { Text = "Require confirmation", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center },
                                switchConfirmation
                            }
                        },
                        loadingIndicator,
                        btnSend
                    }
                }
            };
        }

        /// <summary>
        /// The units of the company (the current one chosen) and the jobs are loaded once.
        /// </summary>
        protected override async void OnAppearing()
        {
            // OnAppearing runs on every appearance, so the loads below need a guard.
            base.OnAppearing();
            // A non-empty unit list means an earlier appearance already loaded the rows. Returning
            // keeps those rows and their checks instead of adding them a second time.
            if (lvUnit.listUnit.Count > 0)
            {
                return;
            }
            // A failed call gives IsOK false, and then no unit row is added.
            var resultUnit = await ServiceController.GetUnitList<List<UnitModel>>(this);
            if (resultUnit.IsOK && resultUnit.Result != null)
            {
                // Only members whose MemberType is "U" become rows; any other member type in the
                // result is skipped.
                foreach (var unit in resultUnit.Result.Where(u => u.MemberType == "U"))
                {
                    // Pre-checks the unit currently picked in the app. If App.CurrentUnit is null
                    // the comparison is false, so every row starts unchecked.
                    unit.isSelected = unit.MemberID == App.CurrentUnit?.MemberID;
                    lvUnit.listUnit.Add(unit);
                }
            }
            // Jobs load whatever the unit call returned.
            var resultJob = await ServiceController.GetJobList<List<JobModel>>(this);
            if (resultJob.IsOK && resultJob.Result != null)
            {
                foreach (var job in resultJob.Result)
                {
                    lvJob.listJob.Add(job);
                }
            }
        }

        /// <summary>
        /// Checks the text first, then builds the model, checks that units and jobs were chosen,
        /// adds dates for the second send-to item, and only then posts.
        /// </summary>
        async void BtnSend_Clicked(object sender, EventArgs e)
        {
            if (String.IsNullOrWhiteSpace(entrySubject.Text) || String.IsNullOrWhiteSpace(editorMessage.Text))
            {
                CustomDisplayAlert displayAlert = new CustomDisplayAlert(this, "Notice", "Please fill in the subject and the message", "OK");
                displayAlert.Show();
                return;
            }
            // BroadcastType is the picker's item text, for example "Employees scheduled" at index
            // 1, not the index itself.
            var model = new BroadcastMessageModel
            {
                MessageSubject = entrySubject.Text,
                MessageBody = editorMessage.Text,
                BroadcastType = pickerType.Items[pickerType.SelectedIndex],
                RequireConfirmation = switchConfirmation.IsToggled,
                DeviceTime = DateTime.Now,
                // SentDate is converted from Central time to the device's when read, and so when
                // sent; left at its default, that conversion falls before DateTime.MinValue west of it.
                SentDate = DateTime.Now,
                listUnitID = lvUnit.listUnit.Where(u => u.isSelected).Select(u => (short)u.MemberID).ToList(),
                listJobID = lvJob.listJob.Where(j => j.isSelected).Select(j => j.JobCode).ToList()
            };
            // At least one unit and at least one job are needed. Three units with no job, for
            // example, still stop here.
            if (model.listUnitID.Count == 0 || model.listJobID.Count == 0)
            {
                CustomDisplayAlert displayAlert = new CustomDisplayAlert(this, "Notice", "Please choose at least one unit and one job", "OK");
                displayAlert.Show();
                return;
            }
            // Only the second send-to item fills FromDate and ToDate; for "All employees" both
            // stay at the model's defaults.
            if (pickerType.SelectedIndex == 1)
            {
                model.FromDate = pickerFrom.Date;
                model.ToDate = pickerTo.Date;
            }

            try
            {
                // Showing the spinner and disabling the button keep a second tap from posting the
                // same message while the first is in flight.
                loadingIndicator.IsVisible = true;
                btnSend.IsEnabled = false;
                ServiceResult<bool> result = await ServiceController.PostBroadcastMessage<bool>(this, model);
                // Restored right after the response, before the alerts. It is not restored if the
                // post throws.
                loadingIndicator.IsVisible = false;
                btnSend.IsEnabled = true;
                // The server answers false when no employee matches the units, jobs and dates.
                if (result.IsOK && result.Result)
                {
                    // The page closes only after OK is tapped on the success alert.
                    CustomDisplayAlert displayAlert = new CustomDisplayAlert(this, "Message Sent", "The broadcast message has been sent.", "OK", async () => await Navigation.PopAsync());
                    displayAlert.Show();
                }
                else if (result.IsOK)
                {
                    // This alert needs IsOK true and a false result. When IsOK is false, neither
                    // alert shows on this page.
                    CustomDisplayAlert displayAlert = new CustomDisplayAlert(this, "Notice", "No employee matches the units, jobs and dates chosen", "OK");
                    displayAlert.Show();
                }
            }
            catch (Exception exc)
            {
                // Context stored with the error: the user, the current unit, all properties of the
                // model being sent, and the device.
                var properties = new Dictionary<string, string>
                {
                    { "Location", "BtnSend_Clicked in Broadcast page" },
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "Info model", Utility.GetAllProperties(model) },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel }
                };
                // The exception is reported here and not rethrown, so the page stays open.
                Crashes.TrackError(exc, properties);
            }
        }
    }
}
