/*
 * Holds message data: a titled list of broadcast messages, and a single message record with
 * sender, subject, body and status fields.
 */
using System;
using System.Collections.Generic;

namespace DalviTec.Models
{
    /// <summary>
    /// Pairs a message list with its title; the constructor keeps a reference to the given list, so
    /// later changes to it show here.
    /// </summary>
    public class BroadcastMessageDayModel
    {
        public List<BroadcastMessageModel> messages;
        public string Title;

        public BroadcastMessageDayModel(List<BroadcastMessageModel> msg, string title)
        {
            messages = msg;
            Title = title;
        }
    }

    public class MessageModel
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
        public string EmployeeName { get; set; }

        public bool Visible
        {
            get
            {
                // Visible is true only when New holds exactly "N"; any other value, including
                // null, gives false.
                if (New == "N") return true;

                return false;
            }
        }
    }
}
