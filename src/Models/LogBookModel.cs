/*
 * Holds one log book entry for display and JSON exchange, turning raw server strings into
 * display-ready values as they are set. Setting Subject also picks font, colour and visibility for
 * the entry, and setting CreatedOn fills both the full timestamp and the short DisplayTime.
 * Properties marked JsonIgnore are derived or UI-only and stay out of serialized payloads. No
 * setter here calls OnPropertyChanged, so later changes are not announced to bindings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using DalviTec.Helpers;
using Xamarin.Forms;

namespace DalviTec.Models
{
    public class LogBookModel : INotifyPropertyChanged
    {
        private string _subject;
        private string _body;
        private string _createdon;
        private string _fullname;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no handler is
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public DateTime Date { get; set; }
        public string EntryType { get; set; }
        /// <summary>
        /// These UI-only values are filled as side effects of the Subject and CreatedOn setters or
        /// by the constructor, and are left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string DisplayTime { get; set; }
        [JsonIgnore]
        public FontAttributes DisplayFormat { get; set; }
        [JsonIgnore]
        public Color DisplayColor  { get; set; }
        [JsonIgnore]
        public string Template { get; set; }
        [JsonIgnore]
        public bool Visible { get; set; }
        [JsonIgnore]
        public FontAttributes DisplayFormatCombine { get; set; }
        [JsonIgnore]
        public string ConvertedBody
        {
            get
            {
                // Flattens line breaks so the body fits a one-line preview; only the platform's
                // Environment.NewLine sequence is replaced with a space.
                return _body.Replace(Environment.NewLine, " ");
            }
        }


        public string Subject
        {
            get
            {
                // Falls back to "No entry" when the subject was never set or was set empty, but
                // unlike the setter this path leaves display format, colour and visibility
                // untouched.
                if (string.IsNullOrEmpty(_subject))
                {
                    _subject = "No entry";
                }

                return _subject.Replace(Environment.NewLine, " ");
            }
            set
            {
                _subject = value;

                // An empty subject marks the entry as a placeholder with italic gray text and
                // Visible false; the early return keeps the bold black styling below from
                // overwriting that.
                if (string.IsNullOrEmpty(_subject))
                {
                    _subject = "No entry";
                    DisplayFormat = FontAttributes.Italic;
                    DisplayFormatCombine = FontAttributes.Italic;
                    DisplayColor = Color.Gray;
                    Visible = false;

                    return;
                }

                DisplayFormat = FontAttributes.Bold;
                DisplayFormatCombine = FontAttributes.None;
                DisplayColor = Color.Black;
                Visible = true;
            }
        }

        public string Body
        {
            get
            {
                return _body;

            }
            set
            {
                _body = value;

                // A single space replaces null or empty, so once Body has been set ConvertedBody
                // always has a string to work on.
                if (string.IsNullOrEmpty(_body))
                {
                    _body = " ";
                }
            }
        }

        public string FullName
        {
            get
            {
                return _fullname;
            }
            set
            {
                _fullname = value;

                // A single space stands in for a missing name so views always get text.
                if (string.IsNullOrEmpty(_fullname))
                {
                    _fullname = " ";
                }
            }
        }

        public string CreatedOn
        {
            get
            {
                return _createdon;
            }
            set
            {
                // Convert.ToDateTime returns DateTime.MinValue for null, which is treated as no
                // timestamp; unparsable text throws FormatException out of the setter.
                DateTime sysTime = Convert.ToDateTime(value);

                if (sysTime != DateTime.MinValue)
                {
                    TimeZoneInfo localZone = TimeZoneInfo.Local;
                    // currUtcDiff is UTC minus local time in whole hours, e.g. 4 on a machine at
                    // UTC-4 or -1 at UTC+1.
                    var currUtcDiff =
                             Math.Round((TimeZoneInfo.ConvertTimeToUtc(DateTime.Now, localZone) - DateTime.Now).TotalHours);

                    // The time is moved by 5 minus that difference, e.g. 1 hour forward at UTC-4
                    // or 6 hours forward at UTC+1, and kept only as text, so the parsed value is
                    // not retained.
                    _createdon = sysTime.AddHours(5 - currUtcDiff).ToString("MM/dd/yy HH:mm");
                    DisplayTime = sysTime.AddHours(5 - currUtcDiff).ToString("MM/dd");
                }
                else
                {
                    _createdon = " ";
                    DisplayTime = " ";
                }
            }
        }

        public LogBookModel()
        {
            // Every new entry starts with the "Expanded View" template.
            Template = "Expanded View";
        }
    }
}
