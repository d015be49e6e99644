/*
 * Describes one group chat: identifiers, name, admin, member id lists, counts, type, creation and
 * deletion times, per-member records, user records and child group keys.
 */
using System;
using System.Collections.Generic;

namespace DalviTec.Models
{
    public class ALGroupChatInfoModel
    {
        public int id { get; set; }
        public string clientGroupId { get; set; }

        public string name { get; set; }


        public string adminId { get; set; }

        public List<string> memberUserKeys { get; set; }

        public List<string> membersId { get; set; }

        public List<string> removedMembersId { get; set; }

        public int unreadCount { get; set; }

        public int type { get; set; }

        public long createdAtTime { get; set; }

        public long deletedAtTime { get; set; }

        public int userCount { get; set; }
        public List<ALGroupUserModel> groupUsers { get; set; }
        public List<ALUserModel> users { get; set; }

        /// <summary>
        /// childKeys and childClientGroupIds are separate lists, and nothing in this class keeps
        /// them aligned or of equal length.
        /// </summary>
        public List<String> childKeys { get; set; }
        public List<String> childClientGroupIds { get; set; }
    }
}
