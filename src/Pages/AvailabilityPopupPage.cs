/*
 * Shows a popup for setting one employee's availability on one day, built entirely in code from a
 * picker of four availability options and a start and end time pair. The constructor fills the
 * controls from the passed model, picks the title and default times depending on whether the
 * picker is editable, and wires the three buttons. Changing the picker option hides or shows the
 * times and recolours the picker. Confirm checks that the range does not cross the start of the
 * business day, then builds a new model and hands it to BtnConfirmClicked. Cancel and Delete only
 * raise their events, and the page never closes itself, so callers decide what happens next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalviTec.Helpers;
using DalviTec.Models;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// Class creating a custom popup to set an employee's availability for a given day.
    /// </summary>
    public class AvailabilityPopupPage : PopupPage
    {
        /// <summary>
        /// Hour at which the business day begins, replaced by the constructor's firstHour argument;
        /// it seeds all-day times and is the boundary a range may not cross.
        /// </summary>
        private readonly short firstHourOfBusinessDay = 4; //Depending on customer, buisness day may start at various hours.
        private readonly EmployeeAvailabilityModel model;
        /// <summary>
        /// Full weekday names, matched by prefix against the model's DOW to build the title.
        /// </summary>
        private readonly List<string> listWeekDays = new List<string> { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
        /// <summary>
        /// Holds the start picker, a dash label and the end picker; hidden for all-day options.
        /// </summary>
        private readonly StackLayout layoutTime = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Orientation = StackOrientation.Horizontal };
        private readonly Button btnConfirm = new Button
        {
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            Text = "OK",
            TextColor = Xamarin.Forms.Color.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
        };


        private readonly Button btnCancel = new Button
        {
            BackgroundColor = Xamarin.Forms.Color.LightGray,
            Text = "Cancel",
            HorizontalOptions = LayoutOptions.FillAndExpand,
        };

        private readonly Button btnDelete = new Button
        {
            BackgroundColor = CustomColor.red_300.ToFormsColor(),
            Text = "Delete",
            TextColor = Xamarin.Forms.Color.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
        };

        private readonly Label lblTitle = new Label
        {
            Text = "Set Availability",
            TextColor = Xamarin.Forms.Color.Black,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
        };
 
        private readonly Label lblDay = new Label
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            LineBreakMode = LineBreakMode.TailTruncation,
        };

        private readonly Label lblPicker = new Label
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            LineBreakMode = LineBreakMode.TailTruncation,
        };

        private readonly Picker picker = new Picker
        {
            Title = "Select an option",
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            TextColor = Xamarin.Forms.Color.Black,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)),
        };

        private readonly TimePicker tpStartTime = new TimePicker { Format = "h:mm tt", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(TimePicker)), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };

        private readonly TimePicker tpEndTime = new TimePicker { Format = "h:mm tt", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(TimePicker)), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };

        /// <summary>
        /// Subscribers get a freshly built model, not the one passed to the constructor.
        /// </summary>
        public delegate void BtnConfirmClickedHandler(EmployeeAvailabilityModel model);
        public event BtnConfirmClickedHandler BtnConfirmClicked;
        public delegate void BtnDeleteClickedHandler();
        public event BtnDeleteClickedHandler BtnDeleteClicked;
        public delegate void BtnCancelClickedHandler();
        public event BtnCancelClickedHandler BtnCancelClicked;

        /// <summary>
        /// isPickerEnabled selects between editing an existing entry and adding a follow-on entry
        /// after it; numberOfRecords greater than one locks the picker while editing.
        /// </summary>
        public AvailabilityPopupPage(EmployeeAvailabilityModel inputModel, short firstHour, bool isPickerEnabled, bool isBtnDeleteVisible, int numberOfRecords)
        {
            //Sets the picker items and the default times.
            model = inputModel;
            // The label keeps the raw DOW text, and Confirm copies it back into the result, so it
            // also stores the day.
            lblDay.Text = inputModel.DOW;
            // Case-insensitive prefix match, so "tue" gives "Tuesday"; with no match the name is
            // null and the title just leaves it out.
            string dayOfWeek = listWeekDays.FirstOrDefault(i => i.ToLower().StartsWith(inputModel.DOW.ToLower()));
            // For example, DOW "Mon" with the picker disabled and Available "N" gives "Add Monday
            // Unavailability".
            lblTitle.Text = isPickerEnabled ? $"Set {dayOfWeek} Availability" : $"Add {dayOfWeek}{(inputModel.Available == "Y" ? " Availability" : " Unavailability")}";

            firstHourOfBusinessDay = firstHour;
            // Index order matters: SelectedIndex from the model and picker.SelectedIndex saved on
            // Confirm both refer to these positions.
            picker.ItemsSource = new List<AvailabilityFillModel>{
                new AvailabilityFillModel { Description = "Available between...", SortOrder = "0" },
                new AvailabilityFillModel { Description = "Available all day", SortOrder = "1" },
                new AvailabilityFillModel { Description = "Unavailable between...", SortOrder = "2" },
                new AvailabilityFillModel { Description = "Unavailable all day", SortOrder = "3" },
                };
            picker.ItemDisplayBinding = new Binding("Description");
            picker.BackgroundColor = model.SelectedColor;
            // Subscribed before SelectedIndex is set so the handler runs for the initial option,
            // setting visibility and colour; it overrides the colour set just above.
            picker.SelectedIndexChanged += Picker_SelectedIndexChanged;
            picker.SelectedIndex = model.SelectedIndex;

			if (isPickerEnabled)
			{
				// With more than one record for the day the option cannot be changed, only the
				// times.
				picker.IsEnabled = (numberOfRecords > 1) ? false : true;

				// These assignments run after the handler fired, so they replace the all-day times
				// it may have written.
				tpStartTime.Time = model.StartTime;
				tpEndTime.Time = model.EndTime;
			}
			else
			{
                picker.IsEnabled = isPickerEnabled;
                // A follow-on entry defaults to one and two hours after the existing end, wrapped
                // past midnight, so an end of 23:00 gives 0:00 and 1:00. If the result lands in
                // hour 0 it is set to exactly midnight, not 0:00 plus any minutes.
                tpStartTime.Time = (model.EndTime + new TimeSpan(1, 0, 0)).Hours != 0 ? new TimeSpan((model.EndTime + new TimeSpan(1, 0, 0)).Hours, model.EndTime.Minutes, 0) : new TimeSpan(0, 0, 0);
                tpEndTime.Time = (model.EndTime + new TimeSpan(2, 0, 0)).Hours != 0 ? new TimeSpan((model.EndTime + new TimeSpan(2, 0, 0)).Hours, model.EndTime.Minutes, 0) : new TimeSpan(0, 0, 0);

			}

			// Keeps the model's colour behind the picker even after the handler recolours the
			// picker itself.
			var blockPicker = new ContentView
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = picker,
				BackgroundColor = model.SelectedColor
			};

			btnDelete.IsVisible = isBtnDeleteVisible;

            btnConfirm.Clicked += BtnConfirm_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
            btnDelete.Clicked += BtnDelete_Clicked;

            //Adding assorted labels for the time layout.
            layoutTime.Children.Add(tpStartTime);
            layoutTime.Children.Add(new Label { Text = " - ", TextColor = Xamarin.Forms.Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand });
            layoutTime.Children.Add(tpEndTime);

            //Finalizing / configuring all items.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                },
            };

            //Grid positions to keep the picker and the TimePickers adjacent to each other
            grid.Children.Add(blockPicker, 0, 0);
            grid.Children.Add(layoutTime, 0, 1);

            var layoutButtons = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };
            layoutButtons.Children.Add(btnConfirm);
            layoutButtons.Children.Add(btnCancel);
            layoutButtons.Children.Add(btnDelete);

            // The half-transparent black background sits behind the white content panel.
            Content = new StackLayout
            {
            BackgroundColor = Xamarin.Forms.Color.Black.MultiplyAlpha(0.5),
			  HorizontalOptions = LayoutOptions.Center,
			  VerticalOptions = LayoutOptions.Center,
			  Children =
               {
                    new ScrollView {
                    // Width is a share of App.DeviceWidth: 75% on iOS tablets, 90% on iOS phones,
                    // 70% elsewhere; padding is 40, 10 or 20, and spacing is 40 only on iOS
                    // tablets.
                    Content = new StackLayout
                {
                    IsClippedToBounds = true,
                    WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? .75 : .9) : .7),
                    Padding = Device.OS == TargetPlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? 40 : 10) : 20,
                    Spacing = Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet ? 40 : 5,
                    BackgroundColor = Xamarin.Forms.Color.White,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                    Children =
                    {
                    lblTitle,
                    new BoxView { HeightRequest = 1, Color = Xamarin.Forms.Color.Gray, HorizontalOptions = LayoutOptions.FillAndExpand },
                    grid,
                    layoutButtons,
                    }
                        }
                            }
                                    }
            };
        }

        /// <summary>
        /// A null SelectedItem (no selection) leaves layout and colour as they are.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedOption = (picker.SelectedItem as AvailabilityFillModel);
            if (selectedOption != null)
            {
                // Matches options 1 and 3; both times become the business-day start, a zero-length
                // range that Confirm turns into a full day.
                if (selectedOption.Description.Contains("all day"))
                {
                    layoutTime.IsVisible = false;
                    tpStartTime.Time = new TimeSpan(firstHourOfBusinessDay, 0, 0);
                    tpEndTime.Time = new TimeSpan(firstHourOfBusinessDay, 0, 0);
                }
                else
                {
                    layoutTime.IsVisible = true;
                }
                // The match is case-sensitive, so "Unavailable ..." does not contain "Available":
                // options 0 and 1 turn green, options 2 and 3 red.
                picker.BackgroundColor = selectedOption.Description.Contains("Available") ? Xamarin.Forms.Color.LightGreen : CustomColor.red_300.ToFormsColor();
            }
        }

        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
            BtnDeleteClicked?.Invoke();
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            BtnCancelClicked?.Invoke();
        }

        /// <summary>
        /// Validates the range first and returns early on failure, so no event is raised until the
        /// range is accepted.
        /// </summary>
        private void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            var min = new TimeSpan(firstHourOfBusinessDay, 0, 0);
            TimeSpan start = tpStartTime.Time;
            TimeSpan end = tpEndTime.Time;

            // Stays true when a range skips the checks below.
            bool isValid = true; //Ensures that the chosen time range does not extend past the start of the business day.

            // With d = (end - start) in hours, this holds for d <= -1 (wraps past midnight) or 0 <
            // d < 23; a d between -1 and 0 or of 23 and above skips the checks, and d == 0 falls
            // to the else branch.
            if (((end - start).TotalHours > 0 && (end - start).TotalHours < 23) || (!((end - start).TotalHours > -1 && (end - start).TotalHours <= 0) && (end - start).TotalHours < 23))
            {
                // No wrap, but the range spans the business-day start: with min 4:00, 2:00 to 6:00
                // is rejected. Touching min exactly is allowed because the comparisons are strict.
                if (start < min && min < end)
                {
                    isValid = false;
                }
                // Wraps past midnight and ends after min: 22:00 to 5:00 is rejected when min is
                // 4:00.
                if (min < end && end < start)
                {
                    isValid = false;
                }
                // Wraps past midnight from a start before min, so it runs through min: 3:00 to
                // 1:00 is rejected when min is 4:00.
                if (end < start && start < min)
                {
                    isValid = false;
                }
            }
            else if ((end - start).TotalHours == 0)
            {
                // A zero-length range is the whole day: the end moves back one minute, wrapping
                // 0:00 to 23:59.
                end = (end == TimeSpan.Zero ? new TimeSpan(24, 0, 0) : end).Subtract(new TimeSpan(0, 1, 0));
            }
            if (!isValid)
            {
                // The message shows the last allowed minute, one minute before the business-day
                // start; firstHour 4 gives 3:59 AM.
                CustomDisplayAlert alert = new CustomDisplayAlert(this, "Notice", $"The time range you selected extends past the end of the business day ({DateTime.Today.Add(new TimeSpan(firstHourOfBusinessDay - 1, 59, 0)).ToString("h:mm tt")}). Please select a shorter time range.", "OK", null, "", null);
                alert.Show();
                return;
            }

            //Create the updated and saved model items to set in their respective collections
            string availability = "";
            // Without a selection, Available is sent as an empty string.
            var pickerItem = picker.SelectedItem as AvailabilityFillModel;
            if (pickerItem != null)
            {
                // Same case-sensitive test as the colour: "Y" for options 0 and 1, "N" for 2 and
                // 3.
                availability = pickerItem.Description.Contains("Available") ? "Y" : "N";
            }
            // Identity fields come from the original model, while day, availability, times and
            // option come from the controls; IsEnabled is always set to true.
            EmployeeAvailabilityModel adjustedModel = new EmployeeAvailabilityModel
            {
                DOW = lblDay.Text,
                Available = availability,
                FirstHourOfBusinessDay = firstHourOfBusinessDay,
                StartHour = start.Hours,
                StartMinute = start.Minutes,
                EndHour = end.Hours,
                EndMinute = end.Minutes,
                CompanyID = model.CompanyID,
                UnitID = model.UnitID,
                EmployeeID = model.EmployeeID,
                FirstName = model.FirstName,
                LastName = model.LastName,
                FullName = model.FullName,
                IsEnabled = true,
                SelectedIndex = picker.SelectedIndex
            };

            // Raised with no subscribers, this does nothing and the popup stays open.
            BtnConfirmClicked?.Invoke(adjustedModel);
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the popup can only be left
        /// through its buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
