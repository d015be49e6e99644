// Stand-in for sameerIOTApps Plugin.SecureStorage (Android build): key/values kept in securestorage.json in the
// device folder. Plain JSON, not encrypted: this is a stand-in, whichever StorageType the app picks.
using Libraries;

namespace Plugin.SecureStorage
{
    public enum StorageTypes
    {
        AndroidKeyStore,
        PasswordProtectedFile
    }

    public static class CrossSecureStorage
    {
        public static SecureStorageImplementation Current { get; } = new SecureStorageImplementation();
    }

    public class SecureStorageImplementation
    {
        const string File = "securestorage.json";

        /// <summary>Where the values are kept on Android; set by the app before the first use.</summary>
        public static StorageTypes StorageType { get; set; }

        /// <summary>The stored value, or defaultValue (null) when the key is absent.</summary>
        public string GetValue(string key, string defaultValue = null)
        {
            return (string)KeyValueFile.Get(File, key) ?? defaultValue;
        }

        public bool SetValue(string key, string value)
        {
            KeyValueFile.Set(File, key, value);
            return true;
        }
    }
}
