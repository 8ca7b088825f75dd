/*
 * Base fields shared by the matching types: id, score, creation time, type string and share link,
 * each mapped from its snake_case key. Subclasses add the person or bundle being matched.
 */
using Newtonsoft.Json;
using System;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class MatchingWithPersonModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("score")]
        public float Score { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("matching_type")]
        public string MatchingType { get; set; }

        [JsonProperty("share_url")]
        public string ShareUrl { get; set; }

        /// <summary>
        /// Need for Matching List Screen
        /// </summary>
        public bool IsTop { get; set; }
    }
}
