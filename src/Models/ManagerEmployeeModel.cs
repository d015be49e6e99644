/*
 * Holds one employee row for a manager's view, normalising the job name and the phone number as
 * they are written or read.
 */
using DalviTec.Helpers;
using System;

namespace DalviTec.Models
{
    public class ManagerEmployeeModel
    {
        private string _jobName, phoneNumber;

        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public string UnitName { get; set; }
        public int EmployeeID { get; set; }    

        public string JobName
        {
            get
            {
                return _jobName;
            }
            set
            {
                _jobName = value;

                // A single space stands in for a null or empty job name so bindings always receive
                // text.
                if (string.IsNullOrEmpty(_jobName))
                {
                    _jobName = " ";
                }
            }
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmployeeFullName { get; set; }
        public string MgrApps_Notes { get; set; }
        public string CellPhone {
            get
            {
                // Strips the opening parenthesis and turns the closing one and any spaces into
                // hyphens, e.g. "(555)123-4567" becomes "555-123-4567"; a null number reads as an
                // empty string.
                if (phoneNumber != null) 
                    return phoneNumber.Replace("(", "").Replace(')', '-').Replace(' ', '-');
                else
                    return "";
            }
            set
            {
                phoneNumber = value;
            }
        }
        public string IconSource
        {
            get
            {
                // Returns the no-phone icon only when no number is stored; note that this
                // property's setter writes the same phone field that CellPhone uses.
                if (string.IsNullOrEmpty(phoneNumber))
                {
                    return "nophone.png";
                }
                else
                {
                    return "";
                }
            }
            set
            {
                phoneNumber = value;
            }
        }
    }
}
