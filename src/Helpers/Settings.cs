/*
 * Exposes typed app preferences kept in the Plugin.Settings store: each static property reads its
 * key with a fixed default and writes by adding or replacing the stored value. Nothing is cached
 * here, so every get and set goes straight to the store. Keys and defaults are private constants
 * paired one to one with the properties.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace DalviTec.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Fetches the plugin's current instance on every access instead of holding a reference.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        /// <summary>
        /// The key strings are what is stored; renaming one leaves existing saved values behind
        /// under the old key, and reads fall back to the default.
        /// </summary>
        private const string UsernameKey = "username_key";
        private static readonly string UsernameDefault = string.Empty;

       

        private const string FirstTimeInstallKey = "firstTimeInstall_key";
        /// <summary>
        /// Reads as true until something stores false, so a fresh install reports true without any
        /// setup.
        /// </summary>
        private static readonly bool FirstTimeInstallDefault = true;

        private const string CountsheetChangesKey = "countsheetchanges_key";
        /// <summary>
        /// Holds whatever string callers put there; this class neither parses nor formats its
        /// content.
        /// </summary>
        private static readonly string CountsheetChangesDefault = string.Empty;

        private const string UtcHourOffsetKey = "utchouroffset_key";
        /// <summary>
        /// The offset is kept as text, so callers must parse it; an empty result can mean nothing
        /// has been saved yet.
        /// </summary>
        private static readonly string UtcHourOffsetDefault = string.Empty;

        private const string RedirectPageKey = "redirectPage_key";
        /// <summary>
        /// RedirectPage and RedirectParams live under separate keys and are written independently;
        /// nothing here ties one to the other.
        /// </summary>
        private static readonly string RedirectPageDefault = string.Empty;

        private const string RedirectParamsKey = "redirectParams_key";
        private static readonly string RedirectParamsDefault = string.Empty;

        private const string SettingSchedulePushNotificationSwitchKey = "settingSchedulePushNotificationSwitch_key";
        /// <summary>
        /// Both push notification switches read as on until a value is stored.
        /// </summary>
        private static readonly bool SettingSchedulePushNotificationSwitchDefault = true;

        private const string SettingChatPushNotificationSwitchKey = "settingChatPushNotificationSwitch_key";
        private static readonly bool SettingChatPushNotificationSwitchDefault = true;

        private const string CountLoginTimesKey = "countLoginTimes_key";
        /// <summary>
        /// Starts at 0 when nothing is stored; the setter stores only what it is given, so
        /// incrementing is a read, add and write done by the caller, not a single atomic step.
        /// </summary>
        private static readonly int CountLoginTimesDefault = 0;

        #endregion


        public static string Username
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(UsernameKey, UsernameDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(UsernameKey, value);
            }
        }

       

        public static bool FirstTimeInstall
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(FirstTimeInstallKey, FirstTimeInstallDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(FirstTimeInstallKey, value);
            }
        }

        public static string CountsheetChanges
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(CountsheetChangesKey, CountsheetChangesDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(CountsheetChangesKey, value);
            }
        }

        public static string UtcHourOffset
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(UtcHourOffsetKey, UtcHourOffsetDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(UtcHourOffsetKey, value);
            }
        }

        public static string RedirectPage
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(RedirectPageKey, RedirectPageDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(RedirectPageKey, value);
            }
        }

        public static string RedirectParams
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(RedirectParamsKey, RedirectParamsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(RedirectParamsKey, value);
            }
        }

        public static bool SettingSchedulePushNotificationSwitch
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(SettingSchedulePushNotificationSwitchKey, SettingSchedulePushNotificationSwitchDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(SettingSchedulePushNotificationSwitchKey, value);
            }
        }
        public static bool SettingChatPushNotificationSwitch
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(SettingChatPushNotificationSwitchKey, SettingChatPushNotificationSwitchDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(SettingChatPushNotificationSwitchKey, value);
            }
        }

        public static int CountLoginTimes
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(CountLoginTimesKey, CountLoginTimesDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(CountLoginTimesKey, value);
            }
        }



    }
}
