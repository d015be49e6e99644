/*
 * Maps an OAuth-style token response, including custom "as:" fields, and tells whether the token
 * has expired.
 */
using Newtonsoft.Json;
using System;

namespace DalviTec.Models
{
    public class TokenModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresMinutes { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("as:client_id")]
        public string ClientId { get; set; }

        [JsonProperty(".issued")]
        public DateTime IssuedTime { get; set; }

        [JsonProperty(".expires")]
        public DateTime ExpiresTime { get; set; }

        [JsonProperty("as:servername")]
        public string ServerName { get; set; }

        [JsonProperty("as:userfullname")]
        public string UserFullName { get; set; }

        [JsonProperty("as:applozicappid")]
        public string AppLozicAppID { get; set; }

        public bool IsExpired()
        {
            // DateTime comparison ignores Kind and compares ticks, so this holds only when
            // ExpiresTime carries a UTC time; at the exact expiry instant the token still counts
            // as valid.
            return DateTime.UtcNow > this.ExpiresTime;
        }
    }
}
