/*
 * Holds the share links for the dashboard, matchings, profile and natal chart, as read from
 * touch_onelinks in UserProfileModel. Any link the server omits stays null.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class TouchOnelinks
    {
        [JsonProperty("dashboard_link")]
        public string DashboardLink { get; set; }
        [JsonProperty("matching_details_link")]
        public string MatchingDetailsLink { get; set; }
        [JsonProperty("bundle_matching_details_link")]
        public string BundleMatchingDetailsLink { get; set; }
        [JsonProperty("profile_link")]
        public string ProfileLink { get; set; }
        [JsonProperty("natal_chart_link")]
        public string NatalChartLink { get; set; }
    }
}
