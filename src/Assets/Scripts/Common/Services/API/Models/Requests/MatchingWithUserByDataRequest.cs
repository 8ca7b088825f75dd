/*
 * Request body describing a second person for matching: birth date and time split into integer
 * parts, timezone, coordinates, names, birthplace, gender and sign, under "second_"-prefixed or
 * plain snake_case keys. It can be filled by hand after the parameterless constructor or copied
 * from a UserProfileModel.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class MatchingWithUserByDataRequest
    {
        [JsonProperty("second_month")]
        public int Month { get; set; }

        [JsonProperty("second_day")]
        public int Day { get; set; }

        [JsonProperty("second_year")]
        public int Year { get; set; }

        [JsonProperty("second_hour")]
        public int Hour { get; set; }

        [JsonProperty("second_minute")]
        public int Minutes { get; set; }

        [JsonProperty("second_seconds")]
        public int Seconds { get; set; }

        [JsonProperty("second_timezone")]
        public float Timezone { get; set; }

        [JsonProperty("second_latitude")]
        public float Latitude { get; set; }

        [JsonProperty("second_longitude")]
        public float Longitude { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("birth_place_name")]
        public string PlaceName { get; set; }

        [JsonProperty("gender")]
        public UserGender Gender { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }

        /// <summary>
        /// Strings start empty and Gender as NotSpecified; numeric fields stay 0 and Sign stays
        /// null.
        /// </summary>
        public MatchingWithUserByDataRequest()
        {
            PlaceName = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
            Gender = UserGender.NotSpecified;
        }

        /// <summary>
        /// Needs DateOfBirth, UtcOffset, Latitude and Longitude all set, since .Value on an empty
        /// nullable throws InvalidOperationException.
        /// </summary>
        public MatchingWithUserByDataRequest(UserProfileModel userProfile)
        {
            PlaceName = userProfile.PlaceName;
            FirstName = userProfile.FirstName;
            LastName = userProfile.LastName;
            Gender = userProfile.Gender;
            // DateOfBirth is split into parts, e.g. 1990-05-14 08:30:15 gives Year 1990, Month 5,
            // Day 14, Hour 8, Minutes 30, Seconds 15.
            Day = userProfile.DateOfBirth.Value.Day;
            Month = userProfile.DateOfBirth.Value.Month;
            Year = userProfile.DateOfBirth.Value.Year;
            Hour = userProfile.DateOfBirth.Value.Hour;
            Minutes = userProfile.DateOfBirth.Value.Minute;
            Seconds = userProfile.DateOfBirth.Value.Second;
            Timezone = userProfile.UtcOffset.Value;
            Latitude = userProfile.Latitude.Value;
            Longitude = userProfile.Longitude.Value;
            Sign = userProfile.ZodiacSignName;
        }
    }
}
