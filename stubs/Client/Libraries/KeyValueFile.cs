// Shared by the stand-ins for Plugin.Settings, Plugin.SecureStorage and Xamarin.Essentials SecureStorage:
// a JSON object of key/values kept in a file of the device folder, read on every call (the folder can change).
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Libraries
{
    internal static class KeyValueFile
    {
        static readonly object gate = new object();

        public static JToken Get(string file, string key)
        {
            lock (gate)
                return Load(file)[key];
        }

        /// <summary>Stores the value, or removes the key when it is null. Returns whether the key was there before.</summary>
        public static bool Set(string file, string key, JToken value)
        {
            lock (gate)
            {
                JObject all = Load(file);
                bool had = all.Remove(key);
                if (value != null)
                    all[key] = value;
                File.WriteAllText(Path.Combine(Headless.Phone.Folder, file), all.ToString());
                return had;
            }
        }

        static JObject Load(string file)
        {
            string path = Path.Combine(Headless.Phone.Folder, file);
            if (!File.Exists(path))
                return new JObject();
            return JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? new JObject();
        }
    }
}
