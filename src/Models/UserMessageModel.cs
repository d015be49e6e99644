/*
 * Plain data holder for a message's short identifier, title, URL and text.
 */
using System;

namespace DalviTec.Models
{
    public class UserMessageModel
    {
        public Int16 UserMessageID { get; set; }
        public String TitleText { get; set; }
        public String MessageURL { get; set; }
        public String MessageText { get; set; }
    }
}
