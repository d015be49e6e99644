/*
 * Groups token refresh fields, device identity, a server name and a web service status code, all
 * held as strings.
 */
namespace DalviTec.Models
{
    public class ErrorModel
    {
        public string RefreshToken { get; set; }
        public string GrantType { get; set; }
        public string ClientID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceModel { get; set; }
        public string DevicePlatform { get; set; }
        public string ServerName { get; set; }
        /// <summary>
        /// The status code is stored as text, not as a number.
        /// </summary>
        public string WebServiceResponseStatusCode { get; set; }


    }
}
