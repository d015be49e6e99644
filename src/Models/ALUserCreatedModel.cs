/*
 * Carries the result of creating a user: message, user and device keys, display name, sync and
 * current timestamps, deactivation flag, broker URL, pricing, encryption key, unread total, role,
 * notification state and whether the user is new.
 */
namespace DalviTec.Models
{
    public class ALUserCreatedModel
    {
        public string message { get; set; }
        public string userKey { get; set; }
        public string deviceKey { get; set; }
        public string userId { get; set; }
        public string displayName { get; set; }
        public long lastSyncTime { get; set; }
        public long currentTimeStamp { get; set; }
        public bool deactivate { get; set; }
        public string brokerUrl { get; set; }
        public int pricingPackage { get; set; }
        public string userEncryptionKey { get; set; }
        public int totalUnreadCount { get; set; }
        public int roleType { get; set; }
        public int notifyState { get; set; }
        public bool newUser { get; set; }
    }
}
