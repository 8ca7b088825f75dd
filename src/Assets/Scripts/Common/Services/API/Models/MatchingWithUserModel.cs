/*
 * A matching seen from a user's side. The other party comes as friend, celeb or raw_user, and the
 * synastry horoscope travels with it. Absent keys leave their property null.
 */
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class MatchingWithUserModel : MatchingWithPersonModel
    {
        [JsonProperty("friend")]
        public PersonModel Friend { get; set; }

        [JsonProperty("celeb")]
        public PersonModel Celebrety { get; set; }

        [JsonProperty("raw_user")]
        public PersonModel RawPerson { get; set; }

        [JsonProperty("synastry")]
        public SynastryHoroscopeModel Synastry { get; set; }
    }
}
