/*
 * Holds the attribution data for an app-open event: a link plus the campaign, media source, deep
 * link and user values. These can arrive as JSON keys or be pulled from the link's query string.
 * AppsFlyerData.SetData calls DeepInit before copying the values, so query parameters in Link
 * replace the JSON values of the same name.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.UI.Utils.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using URI = System.Uri;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class AFOpenAttributionData 
    {
        [JsonProperty("link")]
        public string Link { get; set; }
        [JsonProperty("user_uuid")]
        public string UserId { get; set; }
        [JsonProperty("pid")]
        public string MediaSource { get; set; }
        [JsonProperty("af_dp")]
        public string DeepLink { get; set; }
        [JsonProperty("af_web_dp")]
        public string WebDeepLink { get; set; }
        [JsonProperty("campaign_name")]
        public string CampaignName { get; set; }
        [JsonProperty("c")]
        public string CampaignId { get; set; }


        /// <summary>
        /// Every property except Link starts as an empty string, so a value missing from both the
        /// JSON and the query string reads as empty rather than null.
        /// </summary>
        public AFOpenAttributionData()
        {
            CampaignId = string.Empty;
            UserId = string.Empty;
            MediaSource = string.Empty;
            DeepLink = string.Empty;
            WebDeepLink = string.Empty;
            CampaignName = string.Empty;
        }

        public void DeepInit()
        {
            // Link has no default, so an object without a link keeps its deserialized values
            // untouched.
            if (string.IsNullOrEmpty(Link))
            {
                return;
            }

            Dictionary<string, string> qspairs;
            // System.Uri throws on a relative or malformed link; catching that leaves all
            // properties as they were instead of failing the caller.
            try
            {
                qspairs = new URI(Link).GetQueryParams();
            }
            catch (Exception)
            {
                return;
            }

            // Only keys present in the query overwrite a property. For example, a query of
            // pid=fb&c=spring sets MediaSource to "fb" and CampaignId to "spring" and leaves the
            // rest as deserialized.
            if (qspairs.ContainsKey("c"))
            {
                CampaignId = qspairs["c"];
            };

            if (qspairs.ContainsKey("pid"))
            {
                MediaSource = qspairs["pid"];
            };

            if (qspairs.ContainsKey("campaign_name"))
            {
                CampaignName = qspairs["campaign_name"];
            };
            if (qspairs.ContainsKey("af_web_dp"))
            {
                WebDeepLink = qspairs["af_web_dp"];
            };
            if (qspairs.ContainsKey("af_dp"))
            {
                DeepLink = qspairs["af_dp"];
            };

            if (qspairs.ContainsKey("user_uuid"))
            {
                UserId = qspairs["user_uuid"];
            };
          
        }

        public override string ToString()
        {
            var result = "AFOpenAttributionData :";
            foreach(var prop in this.GetType().GetProperties())
            {
                result += $" | {prop.Name} - {prop.GetValue(this)}";
            }

            return result;
        }

    }
}
