/*
 * JSON model for a horoscope subject: key, title and the "ico" value bound to IconUrl.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class HoroscopeSubjectModel
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("ico")]
        public string IconUrl { get; set; }
    }
}
