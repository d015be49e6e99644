/*
 * Holds one activity row, with fields for time-off requests and for shift trades, and builds
 * display text from its string fields. The request-time setters pass incoming text through
 * Utility.ConvertTimeZone and store the result, and their getters put "Requested: " in front. The
 * display getters parse the start and end strings into times and format a range.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;
using System;

namespace DalviTec.Models
{
    public class EmployeeActivityModel
    {
        public string Type { get; set; }        
        public string StartTimeRequestOff { get; set; }
        public string EndTimeRequestOff { get; set; }
        /// <summary>
        /// Holds the converted time. It stays unchanged when the text after the separator is empty
        /// or when the conversion throws.
        /// </summary>
        string requestedTimeOff;
        public string RequestedAt
        {
            get
            {
                return "Requested: " + requestedTimeOff;
            }
            set
            {
                try
                {
                    // Only the piece after the first ": " is converted, e.g. "Requested: X" passes
                    // X, and any later pieces are dropped. Text without ": " clears the field.
                    if (!string.IsNullOrEmpty(value) && value.Contains(": "))
                    {
                        var splitvalue = value.Split(new[] { ": " }, StringSplitOptions.None);
                        if (!string.IsNullOrEmpty(splitvalue[1]))
                            requestedTimeOff = Utility.ConvertTimeZone(splitvalue[1]);
                    }
                    else
                    {
                        requestedTimeOff = "";
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so a failed conversion leaves the previous value in
                    // place.
                    Console.WriteLine("Error in Activity model: " + ex);
                }
            }
        }
        public string CommentRequestOff { get; set; }
        public string Status { get; set; }
        public bool Approved { get; set; }

        public string DisplayTimeRequestOff
        {
            get
            {
                // Convert.ToDateTime uses the current culture. A null string yields
                // DateTime.MinValue, and text that cannot be parsed throws on every read.
                DateTime outStart = Convert.ToDateTime(StartTimeRequestOff);
                DateTime outEnd = Convert.ToDateTime(EndTimeRequestOff);

                // Two spans count as all day: midnight to 11:59 PM, and 4:00 AM to 3:59 AM.
                // Matching is on the short time text, so dates and seconds are ignored.
                if ((outStart.ToShortTimeString() == "12:00 AM" && outEnd.ToShortTimeString() == "11:59 PM") ||
                    (outStart.ToShortTimeString() == "4:00 AM" && outEnd.ToShortTimeString() == "3:59 AM"))
                {
                    return outStart.ToString("ddd M/d/yy") + " All Day";
                }
                else
                {
                    return outStart.ToString("ddd M/d/yy h:mmtt - ") + outEnd.ToString("h:mmtt");
                }
            }
        }

        public string MainEmployeeName { get; set; }
        public string EmployeeName { get; set; }
        public string StartTimeShiftTrade { get; set; }
        public string EndTimeShiftTrade { get; set; }
        public string JobName { get; set; }
        public string CommentShiftTrade { get; set; }
        public string RequestingEmployeeName { get; set; }
        public string ListBoxName
        {
            get
            {
                return EmployeeName + " --> " + RequestingEmployeeName;
            }
        }
        public string DisplayTime
        {
            get
            {
                // There is no all-day case here; every trade shows as a weekday, a date and a time
                // range.
                DateTime outStart = Convert.ToDateTime(StartTimeShiftTrade);
                DateTime outEnd = Convert.ToDateTime(EndTimeShiftTrade);

                return outStart.ToString("ddd M/d h:mmtt - ") + outEnd.ToString("h:mmtt");
            }
        }
        string requestedTimeTrade;
        public string RequestedAtShiftTrade
        {
            get
            {
                return "Requested: " + requestedTimeTrade;
            }
            set
            {
                try
                {
                    // Unlike RequestedAt, the whole value goes to the converter with no splitting.
                    if (!string.IsNullOrEmpty(value))
                        requestedTimeTrade = Utility.ConvertTimeZone(value);
                    else
                    {
                        requestedTimeTrade = "";
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in Activity model: " + ex);
                }

            }
        }
        public string RequestedDate { get; set; }

        string sentDate;
        public string SentDate
        {
            get
            {              
                // The prefix is added even when sentDate is empty, giving just "Requested: ".
                return "Requested: " + sentDate;
            }
            set
            {
                try
                {
                    if (!string.IsNullOrEmpty(value))
                        sentDate = Utility.ConvertTimeZone(value);
                    else
                    {
                        sentDate = "";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in Activity model: " + ex);
                }
            }
        }
        public string MsgBody { get; set; }
    }
}
