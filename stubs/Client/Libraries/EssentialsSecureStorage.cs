// Stand-in for Xamarin.Essentials.SecureStorage: key/values kept in essentials-securestorage.json in the device
// folder. Plain JSON, not encrypted: this is a stand-in. (The device's file has the other Essentials members.)
using System.Threading.Tasks;
using Libraries;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string File = "essentials-securestorage.json";

        public static Task SetAsync(string key, string value)
        {
            KeyValueFile.Set(File, key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            return KeyValueFile.Set(File, key, null);
        }
    }
}
