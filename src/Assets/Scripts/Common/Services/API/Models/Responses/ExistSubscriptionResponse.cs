/*
 * Reads the exist_subscription flag; if the key is absent, it stays false.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Responses
{
    public class ExistSubscriptionResponse
    {
        [JsonProperty("exist_subscription")]
        public bool IsSubscriptionExist { get; set; }
    }
}
