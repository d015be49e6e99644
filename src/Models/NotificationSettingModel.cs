/*
 * Carries one notification setting for a device: token type, platform, device ID and on/off value.
 */
namespace DalviTec.Models
{
    public class NotificationSettingModel
    {
        public string TokenType { get; set; }
        public string DevicePlatform { get; set; }
        public string DeviceID { get; set; }
        public bool SettingValue { get; set; }
    }
}
