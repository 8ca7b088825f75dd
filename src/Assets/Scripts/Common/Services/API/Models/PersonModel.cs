/*
 * Describes a person as the API returns them, with birth data, avatar, score and country, plus
 * computed name and zodiac values for display. JsonIgnore properties never travel over JSON: they
 * are either derived from the mapped fields or, like AvatarImage, set by app code. The Short
 * properties return a string unchanged up to len characters and otherwise cut it to len-1
 * characters plus an ellipsis. For example, a 20-character first name becomes its first 13
 * characters and "…", 14 in all.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class PersonModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("gender")]
        public UserGender Gender { get; set; }

        [JsonProperty("birth_place_name")]
        public string PlaceName { get; set; }

        /// <summary>
        /// Nullable, but the constructor sets 0, so the value stays 0 when the key is missing and
        /// becomes null only on an explicit JSON null.
        /// </summary>
        [JsonProperty("birth_utcoffset")]
        public float? UtcOffset { get; set; }

        [JsonProperty("avatar")]
        public string AvatarUrl { get; set; }

        [JsonProperty("date_of_birth")]
        public DateTime? DateOfBirth { get; set; }

        [JsonProperty("score")]
        public int Score { get; set; }

        [JsonProperty("current_country")]
        public Country CurrentCountry { get; set; }

        [JsonProperty("match_id")]
        public long MatchId { get; set; }

        [JsonProperty("is_chat_member")]
        public bool IsChatMember { get; set; }

        /// <summary>
        /// Empty when there is no birth date; otherwise the name comes from
        /// AppStrings.GetZodiacSign, called with true.
        /// </summary>
        [JsonIgnore]
        public string ZodiacSignName => DateOfBirth == null
            ? string.Empty : AppStrings.GetZodiacSign(DateOfBirth.Value, true);

        [JsonIgnore]
        public Texture2D AvatarImage { get; set; }   
            
        /// <summary>
        /// Takes the first letter of each name part and skips a missing part, e.g. "Anna" and null
        /// give "A", while two empty names give an empty string.
        /// </summary>
        [JsonIgnore]
        public string Initials => (string.IsNullOrEmpty(FirstName) ? string.Empty : FirstName.Substring(0, 1))
            + (string.IsNullOrEmpty(LastName) ? string.Empty : LastName.Substring(0, 1));

        /// <summary>
        /// Null parts become empty, so the result always contains the middle space, e.g. "Anna" and
        /// null give "Anna ". ShortFullName shortens this value, so the space counts toward its
        /// 18-character limit.
        /// </summary>
        [JsonIgnore]
        public string FullName => (FirstName ?? string.Empty) + " " + (LastName ?? string.Empty);

        /// <summary>
        /// Возвращает имя, обрезанное до 13 символов + "…"
        /// </summary>
        [JsonIgnore]
        public string ShortFirstName => GetShort(FirstName, 14);

        /// <summary>
        /// Возвращает фамилию, обрезанную до 13 символов + "…"
        /// </summary>
        [JsonIgnore]
        public string ShortLastName => GetShort(LastName, 14);

        /// <summary>
        /// Возвращает полное имя, обрезанное до 17 символов + "…"
        /// </summary>
        [JsonIgnore]
        public string ShortFullName => GetShort(FullName, 18);

        /// <summary>
        /// Обрезает строку до len-1 символов + "…"
        /// </summary>
        /// <param name="src"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        private string GetShort(string src, int len) => src == null
            ? string.Empty
            : (src.Length <= len ? src : src.Substring(0, len - 1) + "…") ?? "";


        /// <summary>
        /// A fresh object, or a response without these keys, has empty names and place rather than
        /// null. An explicit JSON null still replaces them.
        /// </summary>
        public PersonModel()
        {
            FirstName = string.Empty;
            LastName = string.Empty;
            PlaceName = string.Empty;
            UtcOffset = 0.0f;
        }
    }
}
