/*
 * Holds a calendar event and builds its display strings. Each display property chooses among three
 * cases using the same test: IsAllDay equal to exactly "Y", start and end showing the same clock
 * time, or an ordinary range.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;
using System;

namespace DalviTec.Models
{
    public class CalendarModel
    {
        public Int16 CompanyID { get; set; }
        public Int16 UnitID { get; set; }
        public string Title { get; set; }
        public string PromoTypeName { get; set; }
        public string VisibilityDescription { get; set; }
        public string Description { get; set; }
        public string IsAllDay { get; set; }
        public string IsRecurring { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string EventJson { get; set; }
        public int CreatedBy { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Equal clock times count as all day even across days, e.g. 9:00 AM to 9:00 AM the next
        /// day. Otherwise 2:30 PM to 4:00 PM gives the weekday and date followed by 2:30PM -
        /// 4:00PM.
        /// </summary>
        public string DisplayTime
        {
            get
            {
                // Any other value, including lowercase "y" or null, falls through to the time
                // comparison.
                if (IsAllDay == "Y")
                {
                    return StartDateTime.ToString("ddd M/d") + " All Day";
                }
                else if (StartDateTime.ToString("hh:mm tt") == EndDateTime.ToString("hh:mm tt"))
                {
                    return StartDateTime.ToString("ddd M/d") + " All Day";
                }
                else
                {
                    return StartDateTime.ToString("ddd M/d h:mmtt - ") + EndDateTime.ToString("h:mmtt");
                }
            }
        }

        /// <summary>
        /// Uses the zero-padded hh:mm tt form, e.g. 02:30 PM, unlike the unpadded form in
        /// DisplayTime.
        /// </summary>
        public string DisplayStartDate
        {
            get
            {
                if (IsAllDay == "Y")
                {
                    return "All Day";
                }
                else if (StartDateTime.ToString("hh:mm tt") == EndDateTime.ToString("hh:mm tt"))
                {
                    return "All Day";
                }
                else
                {
                    return StartDateTime.ToString("hh:mm tt");
                }
            }
        }

        /// <summary>
        /// Returns an empty string in both all-day cases, matching ShowEndDate being false.
        /// </summary>
        public string DisplayEndDate
        {
            get
            {
                if (IsAllDay == "Y")
                {
                    return "";
                }
                else if (StartDateTime.ToString("hh:mm tt") == EndDateTime.ToString("hh:mm tt"))
                {
                    return "";
                }
                else
                {
                    return EndDateTime.ToString("hh:mm tt");
                }
            }
        }

        /// <summary>
        /// This test must stay in step with the other three properties, or views bound to both
        /// would disagree.
        /// </summary>
        public bool ShowEndDate
        {
            get
            {
                if (IsAllDay == "Y")
                {
                    return false;
                }
                else if (StartDateTime.ToString("hh:mm tt") == EndDateTime.ToString("hh:mm tt"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
