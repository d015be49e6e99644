/*
 * Maps a JSON response holding a database server name and an API URL.
 */
using Newtonsoft.Json;

namespace DalviTec.Models
{
    public class ServiceInfoModel
    {
        [JsonProperty("DatabaseServerName")]
        public string DatabaseServerName { get; set; }

        [JsonProperty("ApiUrl")]
        public string ApiUrl { get; set; }
    }
}
