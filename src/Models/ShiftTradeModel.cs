/*
 * Holds a shift trade record: employee and requester identities, job, times, hour figures and up
 * to five break slots, plus computed display strings. DisplayTime formats the shift span,
 * BreakDetail summarizes the breaks and, as a side effect, sets ShowMoreDetails, and BreakVisible
 * reports whether any break time exists.
 */
using System;
using System.Collections.Generic;

namespace DalviTec.Models
{
    public class ShiftTradeModel
    {
        public Int16 CompanyID { get; set; }
        public Int16 UnitID { get; set; }
        public Int32 EmployeeID { get; set; }
        public Int32 RequestingEmployeeID { get; set; }
        public String JobName { get; set; }
        public Int32 JobID { get; set; }
        public String Comments { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime DatePosted { get; set; }
        public DateTime DateRequested { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String RequestingFirstName { get; set; }
        public String RequestingLastName { get; set; }
        public Double EmployeeTradingHourTotal { get; set; }
        public Double EmployeeTradingHourSofar { get; set; }
        public Double EmployeeTradingHourRemaining { get; set; }
        public Double EmployeeRequestingHourTotal { get; set; }
        public Double EmployeeRequestingHourSofar { get; set; }
        public Double EmployeeRequestingHourRemaining { get; set; }
        public String OverlapMessage { get; set; }
        /// <summary>
        /// Uses the current culture's "t" short-time pattern, e.g. "9:00 AM to 5:00 PM" under
        /// en-US; dates are dropped, so an overnight shift shows only the clock times.
        /// </summary>
        public String DisplayTime
        {
            get
            {
                return String.Format("{0} to {1}", this.StartTime.ToString("t"), this.EndTime.ToString("t"));
            }
        }
        /// <summary>
        /// Tells us what the List View is bound to, so we can edit it
        /// </summary>
        public String ListBoxName { get; set; }
        /// <summary>
        /// When true, BreakDetail omits break clock times and never sets ShowMoreDetails.
        /// </summary>
        public Boolean HideBreakTimes { get; set; }
        public Int32 NumberOfBreaks { get; set; }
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

        /// <summary>
        /// BreakDetail and BreakVisible sum all five lengths as minutes regardless of
        /// NumberOfBreaks, so unused slots must stay 0 to keep totals right.
        /// </summary>
        public Int32 Break1Length { get; set; }
        public Int32 Break2Length { get; set; }
        public Int32 Break3Length { get; set; }
        public Int32 Break4Length { get; set; }
        public Int32 Break5Length { get; set; }
        public Boolean Break1IsPaid { get; set; }
        public Boolean Break2IsPaid { get; set; }
        public Boolean Break3IsPaid { get; set; }
        public Boolean Break4IsPaid { get; set; }
        public Boolean Break5IsPaid { get; set; }

        public String BreakDetail
        {
            get
            {
                // Worked example: lengths 15 and 30 with only break 1 paid give total 45 and paid
                // 15, so the text is "Break: 45 min(15 min paid)"; with both paid it reads "Break:
                // 45 min, paid", and with none paid "Break: 45 min".
                Int32 TotalBreakTime = Break1Length + Break2Length + Break3Length + Break4Length + Break5Length;
                Int32 TotalPaidBreakTime = (Break1IsPaid ? Break1Length : 0) + (Break2IsPaid ? Break2Length : 0) + (Break3IsPaid ? Break3Length : 0) + (Break4IsPaid ? Break4Length : 0) + (Break5IsPaid ? Break5Length : 0);
                String paid = "";
                String result = "";
                // Reset on every read and set true only in the visible multi-break case, so
                // ShowMoreDetails is current only after BreakDetail has been read.
                ShowMoreDetails = false;
                if (TotalBreakTime != 0)
                {
                    if (TotalBreakTime == TotalPaidBreakTime)
                    {
                        paid = ", paid";
                    }
                    else if (TotalPaidBreakTime == 0)
                    {
                        paid = "";
                    }
                    else if (TotalPaidBreakTime < TotalBreakTime)
                    {
                        paid = "(" + TotalPaidBreakTime.ToString() + " min paid)";
                    }
                    result = "Break: " + TotalBreakTime.ToString() + " min" + paid;
                    // With exactly one break its range is appended, e.g. "(10:00 AM - 10:15 AM)";
                    // with any other count, including 0 while lengths are nonzero, the range is
                    // left out and ShowMoreDetails becomes true.
                    if (!HideBreakTimes)
                    {
                        if (NumberOfBreaks == 1)
                        {
                            result = result + "(" + Break1StartMinute.ToString("t") + " - " + Break1EndMinute.ToString("t") + ")";
                        }
                        else
                        {
                            ShowMoreDetails = true;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Not computed itself; holds what the last BreakDetail read decided.
        /// </summary>
        public Boolean ShowMoreDetails
        {
            get;
            private set;
        }

        /// <summary>
        /// Independent of HideBreakTimes and NumberOfBreaks; only the five lengths count.
        /// </summary>
        public Boolean BreakVisible
        {
            get
            {
                if ((Break1Length + Break2Length + Break3Length + Break4Length + Break5Length) > 0)
                    return true;
                else
                    return false;
            }
        }

    }
}
