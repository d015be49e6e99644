// Stand-in for XamForms.Controls.Calendar: a month view with special dates. The screen shows the month of
// StartDate with its SpecialDates; a touch goes through the title arrows (buttons) or ClickDate.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class DateTimeEventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }
    }

    public class SpecialDate
    {
        public SpecialDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }
        public bool Selectable { get; set; }
        public Color? BackgroundColor { get; set; }
        public Color? TextColor { get; set; }
        public FileImageSource BackgroundImage { get; set; }
    }

    public class CalendarButton : Button
    {
    }

    public class Calendar : View
    {
        DateTime startDate;

        public Calendar()
        {
            TitleLeftArrow.Clicked += (s, e) => StartDate = StartDate.AddMonths(-1);
            TitleRightArrow.Clicked += (s, e) => StartDate = StartDate.AddMonths(1);
            StartDate = DateTime.Today;
        }

        public event EventHandler<DateTimeEventArgs> DateClicked;

        /// <summary>The first day of the month shown.</summary>
        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                startDate = new DateTime(value.Year, value.Month, 1);
                TitleLabelText = startDate.ToString("MMM yyyy");
                OnPropertyChanged();
            }
        }

        public DateTime? SelectedDate { get; private set; }
        public List<SpecialDate> SpecialDates { get; } = new List<SpecialDate>();
        public string TitleLabelText { get; set; }
        public CalendarButton TitleLeftArrow { get; } = new CalendarButton { Text = "❰" };
        public CalendarButton TitleRightArrow { get; } = new CalendarButton { Text = "❱" };

        public bool EnableTitleMonthYearView { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public Color TitleLabelTextColor { get; set; }
        public double TitleLabelFontSize { get; set; }
        public Color TitleLeftArrowTextColor { get; set; }
        public Color TitleRightArrowTextColor { get; set; }
        public FontAttributes TitleLabelFontAttributes { get; set; }
        public Color DatesBackgroundColorOutsideMonth { get; set; }
        public Color DatesTextColorOutsideMonth { get; set; }
        public FontAttributes WeekdaysFontAttributes { get; set; }
        public Color WeekdaysTextColor { get; set; }
        public Color SelectedBorderColor { get; set; }
        public int SelectedBorderWidth { get; set; }

        /// <summary>Redraws the dates after SpecialDates changed.</summary>
        public void RaiseSpecialDatesChanged()
        {
            OnPropertyChanged(nameof(SpecialDates));
        }

        /// <summary>A tap on a date: selects it and raises DateClicked (with the date at midnight) unless a special date makes it not selectable.</summary>
        public void ClickDate(DateTime date)
        {
            if (SpecialDates.Any(s => s.Date.Date == date.Date && !s.Selectable))
                return;
            SelectedDate = date.Date;
            DateClicked?.Invoke(this, new DateTimeEventArgs { DateTime = date.Date });
        }
    }
}

namespace XamForms.Controls.Droid
{
    public static class Calendar
    {
        /// <summary>Registers the renderer on a phone; headless there is nothing to register.</summary>
        public static void Init()
        {
        }
    }
}
