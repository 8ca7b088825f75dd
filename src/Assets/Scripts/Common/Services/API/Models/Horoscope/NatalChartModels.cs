/*
 * JSON models for a natal chart: NatalChartModel holds NatalMapItem lists for houses, angles and
 * objects, a DescriptionsModel of texts, and PlanetsRelations grouping string arrays by relation
 * kind. Both constructors pre-fill every collection and nested model, so Newtonsoft.Json fills
 * these existing instances from matching keys, and absent keys leave them empty rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class NatalChartModel
    {
        [JsonProperty("horoscope_name")]
        public string HoroscopeName { get; set; }

        [JsonProperty("houses")]
        public List<NatalMapItem> Houses { get; set; }

        [JsonProperty("angles")]
        public List<NatalMapItem> Angles { get; set; }

        [JsonProperty("objects")]
        public List<NatalMapItem> Objects { get; set; }

        [JsonProperty("texts")]
        public DescriptionsModel Texts { get; set; }

        [JsonProperty("relations")]
        public PlanetsRelations Relations { get; set; }

        [JsonProperty("share_url")]
        public string ShareUrl { get; set; }

        [JsonProperty("share_story_url")]
        public string ShareStoryUrl { get; set; }

        public NatalChartModel()
        {
            Angles = new List<NatalMapItem>();
            Houses = new List<NatalMapItem>();
            Objects = new List<NatalMapItem>();
            Texts = new DescriptionsModel();
            Relations = new PlanetsRelations();
        }
    }

    public class NatalMapItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Size, Lat, Lon, the speeds and SignLon are floats that default to 0 when their keys are
        /// absent, so 0 cannot be told apart from a missing value.
        /// </summary>
        [JsonProperty("size")]
        public float Size { get; set; }

        [JsonProperty("lat")]
        public float Lat { get; set; }

        [JsonProperty("lon")]
        public float Lon { get; set; }

        [JsonProperty("latspeed")]
        public float LatSpeed { get; set; }

        [JsonProperty("lonspeed")]
        public float LonSpeed { get; set; }

        [JsonProperty("signlon")]
        public float SignLon { get; set; }
    }

    public class PlanetsRelations
    {
        /// <summary>
        /// Each relation is one string array; the three JSON keys are spelt as given here, two
        /// capitalised and one not.
        /// </summary>
        [JsonProperty("Harmonizing")]
        public List<string[]> Harmonizing { get; set; }

        [JsonProperty("Discordant")]
        public List<string[]> Discordant { get; set; }

        [JsonProperty("blending")]
        public List<string[]> Blending { get; set; }

        public PlanetsRelations()
        {
            Discordant = new List<string[]>();
            Harmonizing = new List<string[]>();
            Blending = new List<string[]>();
        }
    }
}
