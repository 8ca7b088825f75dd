/*
 * Request body carrying only a celebrity id under the key "celeb_id".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class MatchingWithCelebretyRequest
    {
        [JsonProperty("celeb_id")]
        public long Id { get; set; }
    }
}
