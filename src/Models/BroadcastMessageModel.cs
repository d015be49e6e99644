using Newtonsoft.Json;
using DalviTec.Helpers;
using System;
using System.Collections.Generic;

namespace DalviTec.Models
{
    public class BroadcastMessageModel
    {
        /// <summary>
        /// The unit and job lists start empty, never null, unless replaced; listEmployeeName starts
        /// null.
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

        private DateTime sentDate;
        public DateTime SentDate
        {
            get
            {
                // .Hours drops any minutes in the offset.
                int utcOffsetRaw = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).Hours;
                int apiOffset = 0;

                // The fixed offset is chosen by the device's daylight-saving state at read time.
                // For a device at UTC+1 outside daylight saving, 1 - (-6) = 7 hours are added.
                if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    apiOffset = -5;
                }
                else
                {
                    apiOffset = -6;
                }

                return sentDate.AddHours(utcOffsetRaw - apiOffset);
            }
            // The setter stores the raw value; the shift is applied on every read and never
            // stored.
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
                // "t" is the current culture's short time pattern.
                return SentDate.ToString("t");
            }
        }

        public bool RequireConfirmation { get; set; }
        public List<string> listEmployeeName { get; set; }
        public List<Int16> listUnitID { get; set; }
        public List<Int16> listJobID { get; set; }
    }
}
