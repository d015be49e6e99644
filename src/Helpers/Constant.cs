/*
 * Holds app-wide configuration values: a storage key, client credentials, a table mapping database
 * server names to API base addresses, and the default server plus its address.
 */
using System.Collections.Generic;

namespace DalviTec.Helpers
{
    public static class Constant
    {

        public static readonly string StorageKey = "dalvitec";
        public static readonly string ClientId = "YOUR_CLIENT_ID";
        public static readonly string ClientSecret = "YOUR_CLIENT_SECRET";
       

        public static readonly Dictionary<string, string> ApiUrlByDatabaseServerName = new Dictionary<string, string>()
        {
            { "H101", "https://www.service.example/mobileapi/"},
            { "H102", "https://www5.service.example/mobileapi/"},
            { "H103", "https://www7.service.example/mobileapi/"},
            { "H104", "https://www1.service.example/mobileapi/"},
            { "TP01", "https://son.service.example/mobileapi/"},
    };

        public static readonly string DefaultDatabaseServerName = "H102";
        /// <summary>
        /// Static initializers run in textual order, so the dictionary must stay above this line,
        /// and a default name missing from it makes the type initializer throw.
        /// </summary>
        public static readonly string DefaultApiUrl = ApiUrlByDatabaseServerName[DefaultDatabaseServerName];

        public static readonly int SHARE_REQUEST_CODE = 1;

        public static readonly string first8DigitsOfHostChangeCode = "36100000";
    }
}
