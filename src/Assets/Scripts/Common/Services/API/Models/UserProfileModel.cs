/*
 * The signed-in user's profile: everything in PersonModel plus email, social account, birth place
 * id and coordinates, a subscription flag, registration flow, and invite and share links.
 * BaseUpdateProfileRequest copies only its email, first name and birth date into an update body.
 */
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.Common.Services.API.Models.Responses.Base;
using Assets.Scripts.Common.Services.API.Models.Responses;
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class UserProfileModel : PersonModel
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("social_id")]
        public string SocialId { get; set; }

        [JsonProperty("social_link")]
        public string SocialLink { get; set; }

        [JsonProperty("birth_place_id")]
        public string PlaceId { get; set; }

        /// <summary>
        /// Nullable, so a profile without birth coordinates can be told apart from one at latitude
        /// and longitude zero.
        /// </summary>
        [JsonProperty("birth_latitude")]
        public float? Latitude { get; set; }

        [JsonProperty("birth_longitude")]
        public float? Longitude { get; set; }

        /// <summary>
        /// Filled from the is_fake_subscription key, not from a key named after the property.
        /// </summary>
        [JsonProperty("is_fake_subscription")]
        public bool HasSubscription { get; set; } 

        /// <summary>
        /// Read as a plain integer; a missing key leaves it 0.
        /// </summary>
        [JsonProperty("registration_flow")]
        public int RegistrationFlow { get; set; } 

        [JsonProperty("invite_url")]
        public string InviteUrl { get; set; }

        [JsonProperty("touch_onelinks")]
        public TouchOnelinks TouchOnelinks { get; set; }

        //вропы только для локального использования
        [JsonIgnore]
        public bool IsBirthTimeSetted { get; set; }

        //вропы только для локального использования
        [JsonIgnore]
        public NatalChartModel NatalChart { get; set; }
    }
}
