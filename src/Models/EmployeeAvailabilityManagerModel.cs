/*
 * Carries one employee's availability request as a manager sees it: the requester's name, the
 * request time, the manager's comment, the approval state and the requested availability rows.
 * RequestedAt takes a labelled timestamp and stores only its time part, converted by
 * Utility.ConvertTimeZone, in RequestTime. Reading RequestedAt puts a fixed label back in front of
 * it.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;
using System;
using System.Collections.Generic;

namespace DalviTec.Models
{
    public class EmployeeAvailabilityManagerModel
    {
        public string EmployeeName { get; set; }
        public string RequestTime { get; set; }
        public string RequestedAt
        {
            set
            {
                try
                {
                    // Input without ": " leaves RequestTime unchanged; "Requested at: X" splits
                    // into two parts, and only the part after the separator is converted.
                    if (value.Contains(": "))
                    {
                        var requestTimeList = value.Split(new string[] { ": " }, StringSplitOptions.None);
                        if (!string.IsNullOrEmpty(requestTimeList[1]))
                        {
                            this.RequestTime = Utility.ConvertTimeZone(requestTimeList[1]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed split or conversion is written to the console and swallowed, so
                    // RequestTime keeps its earlier value.
                    Console.WriteLine("Error in EmployeeAvailabilityManagerModel: " + ex);
                }

            }

            get
            {
                return "Requested at: " + this.RequestTime;
            }
        }
        public string ManagerComment { get; set; }

        public bool Approved { get; set; }

        public List<EmployeeAvailabilityModel> AvailabilityListModel { get; set; }
    }
}
