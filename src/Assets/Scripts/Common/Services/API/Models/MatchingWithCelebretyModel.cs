/*
 * A matching against a celebrity, tied to the bundle whose id comes from the package key.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class MatchingWithCelebretyModel : MatchingWithPersonModel
    {
        [JsonProperty("package")]
        public long BundleId { get; set; }

        [JsonProperty("celeb")]
        public PersonModel Person { get; set; }
    }
}
