/*
 * Token response from the auth endpoint. ExpireDateUTC has no JsonProperty and nothing here
 * computes it from ExpiresIn, so it reads from and writes to a key with its own name.
 */
using Newtonsoft.Json;
using System;

namespace Assets.Scripts.Common.Services.API.Models.Responses
{
    public class AuthResponse
    {

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        public DateTime ExpireDateUTC { get; set; }
    }
}
