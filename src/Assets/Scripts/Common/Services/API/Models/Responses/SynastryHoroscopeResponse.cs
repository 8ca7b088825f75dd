/*
 * Unwraps the synastry horoscope model from the result key of a response.
 */
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Responses
{
    public class SynastryHoroscopeResponse
    {
        [JsonProperty("result")]
        public SynastryHoroscopeModel Synastry { get; set; }
    }
}
