/*
 * Holds a broadcast message: its date range, type, subject, body with and without HTML, recipient
 * count, sender names and target lists. SentDate converts its stored time on every read, and
 * SentTime formats that converted value.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;
using System;
using System.Collections.Generic;

namespace DalviTec.Models
{
    public class BroadcastMessageModel
    {
        /// <summary>
        /// The unit and job id lists start empty, so callers can add to them without a null check;
        /// listEmployeeName is not created here and starts null.
        /// </summary>
        public BroadcastMessageModel()
        {
            listUnitID = new List<Int16>();
            listJobID = new List<Int16>();
        }

        public DateTime DeviceTime { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string BroadcastType { get; set; }
        public int MessageID { get; set; }
        public string MessageSubject { get; set; }
        public string MessageBody { get; set; }
        public string MsgBodyNoHtml { get; set; }

        public short NumberOfEmployees { get; set; }

        /// <summary>
        /// Holds the value exactly as it was set; the conversion happens only in the getter, so
        /// reading twice never shifts the time twice.
        /// </summary>
        private DateTime sentDate;
        public DateTime SentDate
        {
            get
            {
                // The server's time (America/Chicago) converted to the device's zone, each at the
                // message's own date.
                return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(sentDate, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById("America/Chicago"), TimeZoneInfo.Local);
            }
            set
            {
                sentDate = value;
            }
        }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string SentTime
        {
            get
            {
                // Gives the current culture's short time of the converted SentDate.
                return SentDate.ToString("t");
            }
        }

        public bool RequireConfirmation { get; set; }
        public List<string> listEmployeeName { get; set; }
        public List<Int16> listUnitID { get; set; }
        public List<Int16> listJobID { get; set; }
    }
}
