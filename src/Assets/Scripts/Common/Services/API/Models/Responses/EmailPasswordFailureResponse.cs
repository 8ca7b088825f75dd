/*
 * Error body of a failed email or password request. It holds per-field message lists for email and
 * password1, or a single error code with its description; keys the server omits stay null.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Responses
{
    public class EmailPasswordFailureResponse
    {
        [JsonProperty("email")]
        public string[] EmailErrors { get; set; }

        [JsonProperty("password1")]
        public string[] PasswordErrors { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
