/*
 * Holds one scheduled shift and derives display values as properties are set: AM/PM from
 * StartTime, time text and colour from IsWorking, adjusted text from Comments and a labelled cost
 * from ShiftCost. Several setters read other properties at the moment they run, so StartTime,
 * EndTime and JobID need their values before IsWorking and Comments are set. BreakDetail sums five
 * break slots into one line and sets ShowMoreDetails as a side effect, so that flag is current
 * only after BreakDetail has been read.
 */
using System;
using Xamarin.Forms;
using DalviTec.Helpers;

namespace DalviTec.Models
{
    public class ScheduleModel
    {
        private bool isWorking;
        private DateTime startTime;
        private string _jobName;
        private string _comments;
        private string _shiftCost;

        public int ScheduleID { get; set; }
        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public string UnitName { get; set; }
        public int EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int JobID { get; set; }
        public string JobName
        {
            get
            {
                // Returns a space for null or empty even when the setter never ran, so views
                // always get text.
                if (!string.IsNullOrEmpty(_jobName))
                {
                    return _jobName;
                }
            
                return " ";
            }
            set
            {
                _jobName = value;

                if (string.IsNullOrEmpty(_jobName))
                {
                    _jobName = " ";
                }
            }
        }
        public string AM_PM { get; set; }
        public DateTime BusinessDate { get; set; }
        public DateTime StartTime {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
                // Anything starting before 17:00 on its own day counts as AM, e.g. 16:59 gives
                // "AM" and 17:00 gives "PM".
                DateTime brokenOutAMEndTime = startTime.Date.AddHours(17);
                AM_PM = startTime < brokenOutAMEndTime ? "AM" : "PM";
            }
        }
        public DateTime EndTime { get; set; }
        public bool HasBeenSent { get; set; }
        public bool HasBeenChanged { get; set; }
        public Color DetailColor { get; set; }
        public string DisplayTime { get; set; }
        public string ShiftStatus { get; set; }
        public string CellPhone { get; set; }
        public string MgrApps_Notes { get; set; }

        public bool IsWorking
        {
            get { return isWorking; }
            set
            {
                isWorking = value;

                if (isWorking)
                {
                    // The "t" format uses the current culture's short time, giving text like "9:00
                    // AM to 5:00 PM" in an English culture.
                    DisplayTime = string.Format("{0} to {1}", StartTime.ToString("t"), EndTime.ToString("t"));

                    // JobID -99 always gets the lime colour; other working shifts are green if
                    // they start today or later and gray if they are past.
                    if (JobID == -99)
                    {
                        DetailColor = CustomColor.lime_500.ToFormsColor();
                    }
                    else
                    {
                        if (StartTime.Date >= DateTime.Now.Date)
                        {
                            DetailColor = CustomColor.green_500.ToFormsColor();
                        }
                        else
                        {
                            DetailColor = Color.Gray;
                        }
                    }
                }
                else
                {
                    // A day off reads "OFF", light red for today or later and gray for past days.
                    DisplayTime = "OFF";

                    if (StartTime.Date >= DateTime.Now.Date)
                    {
                        DetailColor = CustomColor.red_300.ToFormsColor();
                    }
                    else
                    {
                        DetailColor = Color.Gray;
                    }
                }
            }
        }
        public string Comments
        {
            get
            {
                // The prefix is added even with no stored comment, giving "Comment: ", so views
                // use Visible to decide whether to show it.
                return "Comment: " + _comments;
            }
            set
            {
                _comments = value;

                if (string.IsNullOrEmpty(_comments))
                {
                    // Visible follows whether any comment text was given.
                    Visible = false;
                }
                else
                {
                    Visible = true;

                    if (JobID == -99)
                    {
                        // For JobID -99 the comment is split on "---"; if the first part parses as
                        // a date it is rewritten as a shifted time and the parts are joined again,
                        // otherwise the comment is kept as given.
                        string[] splittedStrings = _comments.Split(new string[] { "---" }, StringSplitOptions.None);
                        if (!string.IsNullOrEmpty(splittedStrings[0]))
                        {
                            DateTime dateVal;
                            if (DateTime.TryParse(splittedStrings[0], out dateVal))
                            {
                                //Convert server date time to app date time
                                TimeZoneInfo localZone = TimeZoneInfo.Local;
                                // currUtcDiff is UTC minus local time in whole hours; the first
                                // part moves by 5 minus it, e.g. 2 hours forward at UTC-3, and is
                                // then reformatted as "M/d/yy h:mmtt".
                                var currUtcDiff =
                                         Math.Round((TimeZoneInfo.ConvertTimeToUtc(DateTime.Now, localZone) - DateTime.Now).TotalHours);
                                splittedStrings[0] = dateVal.AddHours(5 - currUtcDiff).ToString("M/d/yy h:mmtt");
                                _comments = string.Join("---", splittedStrings);
                            }
                        }
                    }
                }
            }
        }
        public bool Visible { get; private set; }
        public bool ShowShiftCost { get; set; }
        public string ShiftCost
        {
            get
            {
                return _shiftCost;
            }
            set
            {
                // Null or empty becomes "0", giving "Cost: $0"; other text is appended unchanged,
                // e.g. "12.50" gives "Cost: $12.50".
                _shiftCost = "Cost: $" + (string.IsNullOrEmpty(value) ? "0" : value);
            }
        }
        public bool HideBreakTimes { get; set; }

        //Break Details
        public int NumberOfBreaks { get; set; }

        /// <summary>
        /// All five slots are summed below, so a slot with length 0 adds nothing to any total.
        /// </summary>
        public DateTime Break1StartMinute { get; set; }
        public DateTime Break2StartMinute { get; set; }
        public DateTime Break3StartMinute { get; set; }
        public DateTime Break4StartMinute { get; set; }
        public DateTime Break5StartMinute { get; set; }

        public DateTime Break1EndMinute { get; set; }
        public DateTime Break2EndMinute { get; set; }
        public DateTime Break3EndMinute { get; set; }
        public DateTime Break4EndMinute { get; set; }
        public DateTime Break5EndMinute { get; set; }

        public int Break1Length { get; set; }
        public int Break2Length { get; set; }
        public int Break3Length { get; set; }
        public int Break4Length { get; set; }
        public int Break5Length { get; set; }

        public bool Break1IsPaid { get; set; }
        public bool Break2IsPaid { get; set; }
        public bool Break3IsPaid { get; set; }
        public bool Break4IsPaid { get; set; }
        public bool Break5IsPaid { get; set; }

        public string BreakDetail {
            get
            {
                // E.g. breaks of 30 and 15 with only the first paid give total 45 and paid 30,
                // hence "Break: 45 min(30 min paid)"; both paid gives "Break: 45 min, paid" and
                // none paid gives "Break: 45 min".
                int totalBreaksLength = Break1Length + Break2Length + Break3Length + Break4Length + Break5Length;
                int totalPaidBreakLength = (Break1IsPaid ? Break1Length : 0) + (Break2IsPaid ? Break2Length : 0) + (Break3IsPaid ? Break3Length : 0) + (Break4IsPaid ? Break4Length : 0) + (Break5IsPaid == true ? Break5Length : 0);
                string paid = "";

                string breakString = "";


                // Reset on every read so the flag reflects current break data; it becomes true
                // below only when times are not hidden and the break count is not 1.
                ShowMoreDetails = false;

                if (totalBreaksLength != 0)
                {
                    if (totalPaidBreakLength == totalBreaksLength)
                    {
                        paid = ", paid";
                    }else if (totalPaidBreakLength == 0)
                    {
                        paid = "";
                    }
                    else if (totalPaidBreakLength< totalBreaksLength)
                    {
                        paid = "(" + totalPaidBreakLength + " min paid)";
                    }

                    breakString = "Break: " + totalBreaksLength + " min" + paid;

                    if (!HideBreakTimes)
                    {
                        // A single break shows its start and end time inline; any other count
                        // leaves the times out and raises ShowMoreDetails instead.
                        if (NumberOfBreaks == 1)
                        {
                            breakString = breakString + "(" + Break1StartMinute.ToString("t") + " - " + Break1EndMinute.ToString("t") + ")";
                        }
                        else
                        {
                            ShowMoreDetails = true;
                        }
                    }
                }
                // An empty string comes back when the summed break length is 0.
                return breakString;
            }
        }

        public bool ShowMoreDetails { get; private set; }

        public bool BreakVisible
        {
            get
            {
                // True when the summed lengths are positive, regardless of HideBreakTimes or
                // ShowMoreDetails.
                if (Break1Length + Break2Length + Break3Length + Break4Length + Break5Length > 0) return true;

                return false;
            }
        }

        public ScheduleModel()
        {
            // New shifts read "Not yet posted" with a transparent colour until IsWorking is set.
            DisplayTime = "Not yet posted";
            DetailColor = Color.Transparent;
        }
    }
}
