/*
 * Profile update request copying name, gender, birthplace, coordinates and UTC offset from a
 * UserProfileModel, and deriving the zodiac sign from the birth date.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class UpdateUserProfileRequest : BaseUpdateProfileRequest
    {
        [JsonProperty("last_name")]
        public string LastName { get; private set; }

        [JsonProperty("gender")]
        public UserGender Gender { get; private set; }

        [JsonProperty("birth_place_name")]
        public string PlaceName { get; private set; }

        [JsonProperty("birth_place_id")]
        public string PlaceId { get; private set; }

        /// <summary>
        /// Nullable, so with default serializer settings an unset coordinate is sent as null rather
        /// than 0.
        /// </summary>
        [JsonProperty("birth_latitude")]
        public float? Latitude { get; private set; }

        [JsonProperty("birth_longitude")]
        public float? Longitude { get; private set; }

        /// <summary>
        /// UtcOffset alone has a public setter, so it can be changed after construction.
        /// </summary>
        [JsonProperty("birth_utcoffset")]
        public float? UtcOffset { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; private set; }

        public UpdateUserProfileRequest(UserProfileModel model) : base(model)
        {
            Gender = model.Gender;
            LastName = model.LastName;
            Latitude = model.Latitude;
            Longitude = model.Longitude;
            PlaceId = model.PlaceId;
            PlaceName = model.PlaceName;
            UtcOffset = model.UtcOffset;

            // Without a birth date the sign is an empty string, and the default zodiacDate is
            // never passed to GetZodiacSign; with one, the sign comes from GetZodiacSign with
            // false as its second argument.
            var zodiacDate = model.DateOfBirth.HasValue ? model.DateOfBirth.Value : default;
            Sign = model.DateOfBirth.HasValue ? AppStrings.GetZodiacSign(zodiacDate, false) : string.Empty;
        }
    }
}
