// Stand-in for Xam.Plugins.Settings 2.x (Plugin.Settings): the app's preferences, kept in settings.json in the
// device folder so that they last across app starts. Setting a null value removes the key, as the plugin does.
using Libraries;
using Newtonsoft.Json.Linq;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation : ISettings
    {
        const string File = "settings.json";

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            JToken value = KeyValueFile.Get(File, key);
            return value == null ? defaultValue : value.ToObject<T>();
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            KeyValueFile.Set(File, key, value == null ? null : JToken.FromObject(value));
            return true;
        }
    }
}
