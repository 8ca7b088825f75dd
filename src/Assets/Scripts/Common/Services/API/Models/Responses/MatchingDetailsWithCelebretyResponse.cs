/*
 * Details of a celebrity matching. Details is itself a SynastryHoroscopeResponse, so the synastry
 * data sits under result inside result.
 */
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Responses
{
    public class MatchingDetailsWithCelebretyResponse 
    {
        [JsonProperty("id")]
        public long MatchingId { get; set; }

        [JsonProperty("result")]
        public SynastryHoroscopeResponse Details { get; set; }

        [JsonProperty("share_url")]
        public string ShareUrl { get; set; }
    }
}
