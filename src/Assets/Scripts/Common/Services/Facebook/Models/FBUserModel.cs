/*
 * Holds a Facebook user's id, name and email, each filled by Newtonsoft.Json from the JSON field
 * named in its attribute.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.Facebook.Models
{
    public class FBUserModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
