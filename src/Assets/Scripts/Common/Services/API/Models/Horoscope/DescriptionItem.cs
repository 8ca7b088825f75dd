/*
 * Newtonsoft.Json model for one descriptive text block, each property bound to a snake_case JSON
 * key through JsonProperty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class DescriptionItem
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("short_text")]
        public string ShortText { get; set; }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Separate image URLs per gender sit beside the general ImageUrl; nothing here chooses
        /// between them.
        /// </summary>
        [JsonProperty("image_for_male")]
        public string ImageForMaleUrl { get; set; }

        [JsonProperty("image_for_female")]
        public string ImageForFemaleUrl { get; set; }

        [JsonProperty("planet")]
        public string PlanetName { get; set; }

        [JsonProperty("planet_one")]
        public string PlanetOne { get; set; }

        [JsonProperty("planet_two")]
        public string PlanetTwo { get; set; }

        /// <summary>
        /// Score is a non-nullable int, so a missing "score" key deserializes as 0.
        /// </summary>
        [JsonProperty("score")]
        public int Score { get; set; }

        [JsonProperty("house")]
        public string HouseName { get; set; }

        /// <summary>
        /// Recursive: an item may hold child DescriptionItem entries; with no constructor, Texts
        /// stays null when the key is absent.
        /// </summary>
        [JsonProperty("texts")]
        public List<DescriptionItem> Texts { get; set; }
    }
}
