/*
 * Holds one employee's availability for a day of the week as hour and minute fields, exposed as
 * TimeSpan pairs and turned into display text, a four-way picker index and a colour. DisplayTime
 * and SelectedIndex share one test that decides whether a window counts as all day. DisplayTime
 * also sets IsPlusIconDisplayed as a side effect, so that flag is only current after DisplayTime
 * has been read. SelectedColor follows SelectedIndex, and setting SelectedIndex writes back only
 * the Available flag, never the times.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;


namespace DalviTec.Models
{
    public class EmployeeAvailabilityModel : INotifyPropertyChanged
    {

        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public int EmployeeID { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }

        /// <summary>
        /// Joins the name parts with a space; setting splits on single spaces and keeps only the
        /// first two pieces, so "A B C" gives FirstName "A" and LastName "B", while an empty or
        /// null value leaves both unchanged.
        /// </summary>
        public string FullName
        {
            get { return FirstName + " " + LastName; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var name = value.Split(new string[] { " " }, StringSplitOptions.None).ToList();
                    if (name != null && name.Count > 0)
                    {
                        FirstName = name[0];
                        LastName = name.Count > 1 ? name[1] : "";
                    }
                }
            }
        }
        public string DOW { get; set; }

        public int StartHour { get; set; }
        public int StartMinute { get; set; }
        /// <summary>
        /// Only Hours and Minutes of the assigned TimeSpan are kept; days and seconds are dropped,
        /// so 1.02:30:45 stores 2 and 30.
        /// </summary>
        public TimeSpan StartTime { get { return new TimeSpan(StartHour, StartMinute, 0); } set { this.StartHour = value.Hours; this.StartMinute = value.Minutes; } }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public TimeSpan EndTime { get { return new TimeSpan(EndHour, EndMinute, 0); } set { this.EndHour = value.Hours; this.EndMinute = value.Minutes; } }

        /// <summary>
        /// Hour used by the all-day test: a window that starts and ends exactly at this hour counts
        /// as all day.
        /// </summary>
        public short FirstHourOfBusinessDay { get; set; }

        public Boolean IsInPendingMode { get; set; }
        /// <summary>
        /// Set by DisplayTime rather than by incoming data: false for all-day or pending rows, true
        /// otherwise.
        /// </summary>
        public Boolean IsPlusIconDisplayed { get; set; }

        public String DisplayTime
        {
            get
            {
                // All day when the end falls at the start or less than an hour before it, when the
                // span exceeds 23 hours, or when both ends sit at FirstHourOfBusinessDay; e.g.
                // 9:00-9:00 gives a difference of 0 and reads "All Day", while 9:00-17:00 is shown
                // as two formatted times.
                if (((EndTime - StartTime).TotalHours > -1 && (EndTime - StartTime).TotalHours <= 0) ||
                          (EndTime - StartTime).TotalHours > 23 || (StartTime == new TimeSpan(FirstHourOfBusinessDay, 0, 0) &&
                          EndTime == new TimeSpan(FirstHourOfBusinessDay, 0, 0)))
                {
                    IsPlusIconDisplayed = false;
                    return "All Day";
                }
                else
                {
                    // Pending entries never show the plus icon, while other timed entries do.
                    if (IsInPendingMode == true)
                    {
                        IsPlusIconDisplayed = false;
                    }
                    else
                    {
                        IsPlusIconDisplayed = true;
                    }
                    // Today's date is added only so the TimeSpan values can use DateTime's "h:mm
                    // tt" formatting; the date itself is not shown.
                    var startTime = DateTime.Today.Add(StartTime);
                    var endTime = DateTime.Today.Add(EndTime);
                    return startTime.ToString("h:mm tt") + " - " + endTime.ToString("h:mm tt");
                }
            }
        }
        public string Available { get; set; }

        public string SelectedAvailable
        {
            get
            {
                // Anything other than exactly "Y", null included, reads as Unavailable.
                if (this.Available == "Y") return "Available";
                else return "Unavailable";
            }
        }
        public string ProcessedOn { get; set; }
        public string Comments { get; set; }

        /// <summary>
        /// Combines Available with the all-day test: 0 is available and timed, 1 is available all
        /// day, 2 is unavailable and timed, and 3 is unavailable all day.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                int selectedIndex = 0;
                if (this.Available == "Y")
                {
                    if (((EndTime - StartTime).TotalHours > -1 && (EndTime - StartTime).TotalHours <= 0) ||
                  (EndTime - StartTime).TotalHours > 23 || (StartTime == new TimeSpan(FirstHourOfBusinessDay, 0, 0) &&
                  EndTime == new TimeSpan(FirstHourOfBusinessDay, 0, 0)))
                    {
                        selectedIndex = 1;
                    }
                    else
                    {
                        selectedIndex = 0;
                    }
                }
                else
                {
                    if (((EndTime - StartTime).TotalHours > -1 && (EndTime - StartTime).TotalHours <= 0) ||
                 (EndTime - StartTime).TotalHours > 23 || (StartTime == new TimeSpan(FirstHourOfBusinessDay, 0, 0) &&
                 EndTime == new TimeSpan(FirstHourOfBusinessDay, 0, 0)))
                    {
                        selectedIndex = 3;
                    }
                    else
                    {
                        selectedIndex = 2;
                    }
                }

                return selectedIndex;
            }

            set
            {
                // Indices 0 and 1 mean available, and every other value, out-of-range ones
                // included, means unavailable; the all-day half of the index is not stored,
                // because the times are left untouched.
                if (value == 0 || value == 1)
                {
                    this.Available = "Y";
                }
                else
                {
                    this.Available = "N";
                }
            }
        }

        public bool IsEnabled { get; set; }
        public Color SelectedColor
        {
            get
            {
                // Available rows (index 0 or 1) are light green, and all others use the red_300
                // custom colour.
                if (this.SelectedIndex == 0 || this.SelectedIndex == 1)
                {
                    return Color.LightGreen;
                }
                else
                {
                    return CustomColor.red_300.ToFormsColor();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
