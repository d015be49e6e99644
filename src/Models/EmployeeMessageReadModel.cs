/*
 * Data shape for one employee message as read back: the IDs that locate the message and its
 * recipient, sender details, the sent date, subject and body, and new and status markers held as
 * text.
 */
using System;

namespace DalviTec.Models
{
    public class EmployeeMessageReadModel
    {
        public int MessageID { get; set; }
        public int CompanyID { get; set; }
        public int UnitID { get; set; }
        public int EmployeeID { get; set; }
        public string From { get; set; }
        public DateTime SentDate { get; set; }

        public string New { get; set; }
        public string MsgSubject { get; set; }
        public string MsgBody { get; set; }
        public string SenderName { get; set; }
        public string Status { get; set; }

        public int FromSSN { get; set; }
        public string EmployeeName { get; set; }
    }
}
