/*
 * Describes a purchasable bundle of celebrities as returned by the API. It refers to its
 * celebrities only by their ids in celeb_ids.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Scripts.Common.Services.API.Models
{
    public class CelebretiesBundleModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("image")]
        public string ImageUrl { get; set; }
        [JsonProperty("price")]
        public float Price { get; set; }
        [JsonProperty("celeb_ids")]
        public List<long> CelebretiesIds { get; set; }
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("share_url")]
        public string ShareUrl { get; set; }


        /// <summary>
        /// Excluded from JSON, so only app code ever sets it, never a response.
        /// </summary>
        [JsonIgnore]
        public Texture2D Image { get; set; }


        /// <summary>
        /// The list starts empty, so a response without celeb_ids still gives an empty list rather
        /// than null.
        /// </summary>
        public CelebretiesBundleModel()
        {
            CelebretiesIds = new List<long>();
        }
    }
}
