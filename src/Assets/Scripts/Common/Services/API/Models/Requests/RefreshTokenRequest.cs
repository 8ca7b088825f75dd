/*
 * Extends BaseAuthRequest with the refresh token sent under "refresh_token".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class RefreshTokenRequest : BaseAuthRequest
    {
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
