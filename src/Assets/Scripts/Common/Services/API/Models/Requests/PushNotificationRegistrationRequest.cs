/*
 * Request body registering a device for push messages, sending the token as "registration_id"
 * along with message type and advertising identifiers.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class PushNotificationRegistrationRequest
    {
        [JsonProperty("registration_id")]
        public string DeviceToken { get; set; }

        [JsonProperty("cloud_message_type")]
        public string CloudMessageType { get; set; }

        [JsonProperty("idfa")]
        public string IDFA { get; set; }

        [JsonProperty("advertising_id")]
        public string AdvertisingId { get; set; }

        /// <summary>
        /// Every string starts empty, so unset fields serialize as "" rather than null.
        /// </summary>
        public PushNotificationRegistrationRequest()
        {
            AdvertisingId = string.Empty;
            IDFA = string.Empty;
            DeviceToken = string.Empty;
            CloudMessageType = string.Empty;
        }
    }
}
