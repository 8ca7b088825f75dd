/*
 * JSON model for one prediction text, tied to a horoscope by the numeric id under "horoscope" and
 * to a sign by name.
 */
using Newtonsoft.Json;
using System;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class HoroscopePredictionModel
    {
        [JsonProperty("horoscope")]
        public long HoroscopeId { get; set; }

        [JsonProperty("sign")]
        public string SignName { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("share_url")]
        public string ShareUrl { get; set; }
    }
}
