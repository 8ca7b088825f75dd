/*
 * Maps the JSON payload of a Google Play purchase; the keys keep the payload's camelCase spelling.
 * PurchaseTime and PurchaseState are read as integers, and AutoRenewing stays false when its key
 * is absent.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class GooglePurchasePayload
    {
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("packageName")]
        public string PackageName { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("purchaseTime")]
        public int PurchaseTime { get; set; }

        [JsonProperty("purchaseState")]
        public int PurchaseState { get; set; }

        [JsonProperty("purchaseToken")]
        public string PurchaseToken { get; set; }

        [JsonProperty("autoRenewing")]
        public bool AutoRenewing { get; set; }
    }
}
