/*
 * Describes a user's profile and presence: ids and names, connection and activity state, unread
 * and client counts, role, and several timestamps.
 */
namespace DalviTec.Models
{
    public class ALUserModel
    {
        public string userId { get; set; }

        public string userName { get; set; }

        public bool connected { get; set; }

        public int status { get; set; }

        public int statusByte { get; set; }
        public string lastSeenAt { get; set; }

        /// <summary>
        /// Typed as object, so it can hold a value of any shape, and code reading it must check the
        /// runtime type before use.
        /// </summary>
        public object lastSeenAtTime { get; set; }
        public string createdAt { get; set; }

        public object createdAtTime { get; set; }
        public int unreadCount { get; set; }
        public string displayName { get; set; }
        public bool deactivated { get; set; }
        public int connectedClientCount { get; set; }

        public string lastMessageAt { get; set; }

        public int connectedStatus { get; set; }

        public int activeStatus { get; set; }
        public bool active { get; set; }
        public string lastLoggedInAt { get; set; }

        public object lastLoggedInAtTime { get; set; }

        public object lastMessageAtTime { get; set; }
        public string roleKey { get; set; }
        public int roleType { get; set; }

        /// <summary>
        /// Stored as a double, unlike the other time fields, which are strings or objects.
        /// </summary>
        public double connectedLastSeenTime { get; set; }
    }
}
