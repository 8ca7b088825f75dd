/*
 * Password sign-in body. The email is sent under the username key, alongside the inherited client
 * fields.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class EmailLoginRequest : BaseAuthRequest
    {
        [JsonProperty("username")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
