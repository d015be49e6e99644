/*
 * Wraps a status string, a generation timestamp and a list of group chat entries.
 */
using System.Collections.Generic;

namespace DalviTec.Models
{
    public class ALGroupChatExistingModel
    {
        public string status { get; set; }
        public long generatedAt { get; set; }
        public List<ALGroupChatInfoModel> response { get; set; }
    }
}
