/*
 * Describes one time-off request as shown to a manager and formats its times for display.
 * RequestedAt accepts a labelled string and keeps only the part after the label, passed through
 * Utility.ConvertTimeZone, while DisplayTime turns StartTime and EndTime into a single line.
 */
using DalviTec.Helpers;
using System;

namespace DalviTec.Models
{
    public class ManagerRequestOffModel
    {
        public int ScheduleID { get; set; }
        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public int EmployeeID { get; set; }
        public string Date { get; set; }
        public string EmployeeName { get; set; }
        public string JobName { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        /// <summary>
        /// Holds the converted time part of RequestedAt and stays null until a value containing ":
        /// " has been set.
        /// </summary>
        public string requestedTime;
        public string RequestedAt
        {
            get
            {
                return "Requested at: " + requestedTime;
            }
            set
            {
                try
                {
                    // Only values with a ": " separator are used, e.g. "Requested at: 9:00 AM"
                    // yields "9:00 AM"; other values leave the stored time as it was, and a null
                    // value throws inside the try and is only logged.
                    if (value.Contains(": "))
                    {
                        string[] splittedStrings = value.Split(new string[] { ": " }, StringSplitOptions.None);
                        if (!string.IsNullOrEmpty(splittedStrings[1]))
                        {
                            requestedTime = Utility.ConvertTimeZone(splittedStrings[1]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in ManagerRequestOffModel: " + ex);
                }
            }
        }
        public string Comment { get; set; }
        public string RejectReason { get; set; }
        public string Status { get; set; }
        public bool Approved { get; set; }

        public ManagerRequestOffModel()
        {
            SortBy = "Employee";
        }

        public string SortBy { get; set; }

        public string DisplayTime {
            get
            {
                // Convert.ToDateTime throws on unparsable text, so both times must hold valid
                // values whenever this is read.
                DateTime outStart = Convert.ToDateTime(StartTime);
                DateTime outEnd = Convert.ToDateTime(EndTime);

                // Two ranges count as a whole day, midnight to 11:59 PM and 4:00 AM to 3:59 AM;
                // the check compares culture-formatted short times, so it matches only when the
                // current culture produces exactly that text.
                if ((outStart.ToShortTimeString() == "12:00 AM" && outEnd.ToShortTimeString() == "11:59 PM") ||
                    (outStart.ToShortTimeString() == "4:00 AM" && outEnd.ToShortTimeString() == "3:59 AM"))
                {
                    return outStart.ToString("ddd M/d") + " All Day";
                }
                else
                {
                    // Any other range shows weekday, month/day and both times, e.g. a 9:00 to
                    // 17:30 request ends in "9:00AM - 5:30PM".
                    return outStart.ToString("ddd M/d h:mmtt - ") + outEnd.ToString("h:mmtt");
                }
            }
        }

        public bool IsSelected { get; set; }
    }
}
