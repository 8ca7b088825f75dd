/*
 * Wraps the user's current country. Code and Name have no JsonProperty, so Newtonsoft matches them
 * by property name, ignoring case.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class Country
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class CountriesModel
    {
        [JsonProperty("current_country")]
        public Country Country { get; set; }
    }
}
