/*
 * JSON model for a horoscope record: id, title, subject key, type and the date range it covers.
 */
using Newtonsoft.Json;
using System;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class HoroscopeModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("horoscope_subject")]
        public string SubjectKey { get; set; }

        [JsonProperty("horoscope_type")]
        public string Type { get; set; }

        /// <summary>
        /// Non-nullable DateTime, so an absent date deserializes as DateTime.MinValue rather than
        /// null.
        /// </summary>
        [JsonProperty("first_date")]
        public DateTime FirstDate { get; set; }

        [JsonProperty("last_date")]
        public DateTime LastDate { get; set; }
    }
}
