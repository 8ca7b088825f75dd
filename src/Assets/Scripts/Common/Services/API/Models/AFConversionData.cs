/*
 * Holds the conversion data the app receives as JSON. Each JsonProperty maps a snake_case key to a
 * string property, including numbers and times, so every value keeps the text form it arrived in.
 * A missing key leaves its property null. AppsFlyerData.SetData reads only the campaign, user and
 * media source values from it. ToString dumps every property in one line for logging.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class AFConversionData
    {
        [JsonProperty("media_source")]
        public string Media_source { get; set; }
        [JsonProperty("user_uuid")]
        public string User_uuid { get; set; }
        [JsonProperty("campaign")]
        public string Campaign { get; set; }
        [JsonProperty("adset")]
        public string Adset { get; set; }
        [JsonProperty("clickid")]
        public string Clickid { get; set; }
        [JsonProperty("adgroup")]
        public string Adgroup { get; set; }
        [JsonProperty("af_cost_currency")]
        public string Af_cost_currency { get; set; }
        [JsonProperty("af_status")]
        public string Af_status { get; set; }
        [JsonProperty("af_sub_siteid")]
        public string Af_sub_siteid { get; set; }
        [JsonProperty("agency")]
        public string Agency { get; set; }
        [JsonProperty("af_sub1")]
        public string Af_sub1 { get; set; }
        [JsonProperty("af_sub2")]
        public string Af_sub2 { get; set; }
        [JsonProperty("af_sub3")]
        public string Af_sub3 { get; set; }
        [JsonProperty("af_sub4")]
        public string Af_sub4 { get; set; }
        [JsonProperty("af_cost_model")]
        public string Af_cost_model { get; set; }
        [JsonProperty("af_siteid")]
        public string Af_siteid { get; set; }
        [JsonProperty("af_dp")]
        public string Af_dp { get; set; }
        [JsonProperty("adset_id")]
        public string Adset_id { get; set; }
        [JsonProperty("click_time")]
        public string Click_time { get; set; }
        [JsonProperty("install_time")]
        public string Install_time { get; set; }
        [JsonProperty("cost_cents_USD")]
        public string Cost_cents_USD { get; set; }
        [JsonProperty("iscache")]
        public string Iscache { get; set; }
        [JsonProperty("af_cpi")]
        public string Af_cpi { get; set; }
        [JsonProperty("af_cost_value")]
        public string Af_cost_value { get; set; }
        [JsonProperty("af_click_lookback")]
        public string Af_click_lookback { get; set; }
        [JsonProperty("site_id")]
        public string Site_id { get; set; }
        [JsonProperty("adgroup_id")]
        public string Adgroup_id { get; set; }
        [JsonProperty("tag")]
        public string Tag { get; set; }
        [JsonProperty("orig_cost")]
        public string Orig_cost { get; set; }
        [JsonProperty("af_prt")]
        public string Af_prt { get; set; }

        /// <summary>
        /// Builds the line by reflection over the public instance properties, so a property added
        /// to the class shows up here without changing this method. The order is whatever
        /// GetProperties returns, which is not guaranteed to match declaration order. A null value
        /// prints as nothing, e.g. " | Campaign - ".
        /// </summary>
        public override string ToString()
        {                
            var result = "AFConversionData :";
            foreach (var prop in this.GetType().GetProperties())
            {
                // Each += creates a new string, one per property, which is 30 with the current
                // class.
                result += $" | {prop.Name} - {prop.GetValue(this)}";
            }

            return result;      
        }
    }
}
