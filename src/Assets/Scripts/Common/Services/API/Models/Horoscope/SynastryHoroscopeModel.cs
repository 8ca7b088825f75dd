/*
 * JSON model for a synastry reading: name, description, aspect texts from "texts" and
 * NatalChartModel entries from "charts"; both lists start empty, so a missing key leaves an empty
 * list, not null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class SynastryHoroscopeModel
    {
        [JsonProperty("name")]
        public string HoroscopeName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("texts")]
        public List<DescriptionItem> Aspects { get; set; }

        [JsonProperty("charts")]
        public List<NatalChartModel> NatalCharts { get; set; }

        public SynastryHoroscopeModel()
        {
            Aspects = new List<DescriptionItem>();
            NatalCharts = new List<NatalChartModel>();
        }
    }
}
