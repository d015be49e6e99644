/*
 * Carries a device's push notification registration: token identifiers, device ID, platform and
 * the push token itself.
 */
namespace DalviTec.Models
{
    public class PushModel
    {
        public string TokenID { get; set; }
        public string TokenType { get; set; }
        public string DeviceID { get; set; }
        public string DevicePlatform { get; set; }
        public string PushNotificationToken { get; set; }
    }
}
