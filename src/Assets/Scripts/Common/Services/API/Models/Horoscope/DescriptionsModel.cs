/*
 * Wrapper mapping the JSON key "house" to a single DescriptionItem.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class DescriptionsModel
    {
        [JsonProperty("house")]
        public DescriptionItem House { get; set; }
    }
}
