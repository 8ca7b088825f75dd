/*
 * A matching with a user. The user key may be null, and IsNew has no JsonProperty, so it
 * serializes under its own name.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class MatchingRequestModel : MatchingWithPersonModel
    {
        [JsonProperty("user")]
        public long? UserId { get; set; }

        [JsonProperty("friend")]
        public PersonModel Person { get; set; }

        public bool IsNew { get; set; }
    }
}
