/*
 * Holds one member's record within a group: ids, numeric status and role codes, deleted, connected
 * and deactivated flags, creation time and unread count.
 */
namespace DalviTec.Models
{
    public class ALGroupUserModel
    {
        public string id { get; set; }

        public int status { get; set; }

        public int role { get; set; }
        public string userId { get; set; }
        public bool deleted { get; set; }
        public bool connected { get; set; }

        public long createdAtTime { get; set; }

        public int unreadCount { get; set; }
        public bool deactivated { get; set; }
    }
}
