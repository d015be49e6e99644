/*
 * Holds one business date's labour forecast for a company unit within a week: scheduled regular,
 * overtime and total hours and dollars, plus forecast sales. The totals are stored fields, not
 * computed from their parts.
 */
using System;

namespace DalviTec.Models
{
    public class LaborForecastModel
    {
        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public DateTime WeekStartDate { get; set; }
        public DateTime BusinessDate { get; set; }
        public double ScheduledRegularHours { get; set; }
        public double ScheduledOvertimeHours { get; set; }
        public double ScheduledTotalHours { get; set; }
        public double ScheduledRegularDollars { get; set; }
        public double ScheduledOvertimeDollars { get; set; }
        public double ScheduledTotalDollars { get; set; }
        public double ForeCastSales { get; set; }
    }
}
