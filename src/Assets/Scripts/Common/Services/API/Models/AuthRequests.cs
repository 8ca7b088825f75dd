/*
 * Defines the JSON bodies for token requests and two exception types for the auth flow.
 * BaseAuthRequest carries the client credentials and grant type shared by the sign-in bodies.
 * FacebookSignInRequest adds the provider backend and token plus a copy of all AppsFlyerData
 * attribution and device values, so the server receives them with the sign-in itself.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models
{

    /// <summary>
    /// Nothing here sets ClientId, ClientSecret or GrantType. The caller must fill them before
    /// serializing; with default serializer settings they are otherwise written as null.
    /// </summary>
    public class BaseAuthRequest
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty("grant_type")]
        public string GrantType { get; set; }
    }

    public class FacebookSignInRequest : BaseAuthRequest
    {
        [JsonProperty("backend")]
        public string Backend { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("appsflyer_id")]
        public string AppsFlyerId { get; set; }

        [JsonProperty("media_source")]
        public string MediaSource { get; set; }

        [JsonProperty("campaign_id")]
        public string CampaignId { get; set; }

        [JsonProperty("campaign_name")]
        public string CampaignName { get; set; }

        [JsonProperty("user_uuid")]
        public string UserUUID { get; set; }

        [JsonProperty("device_type")]
        public string DeviceType { get; set; }

        [JsonProperty("device_model")]
        public string DeviceModel { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("device_unique_identifier")]
        public string DeviceUniqueIdentifier { get; set; }

        [JsonProperty("operating_system")]
        public string OperatingSystem { get; set; }

        [JsonProperty("operating_system_family")]
        public string OperatingSystemFamily { get; set; }

        [JsonProperty("processor_count")]
        public int ProcessorCount { get; set; }

        [JsonProperty("processor_frequency")]
        public int ProcessorFrequency { get; set; }

        [JsonProperty("device_generation")]
        public string DeviceGeneration { get; set; }

        /// <summary>
        /// Copies values at construction, so later changes to the AppsFlyerData do not reach the
        /// request. A null data throws NullReferenceException. Backend and Token are left for the
        /// caller to set.
        /// </summary>
        public FacebookSignInRequest(AppsFlyerData data)
        {
            AppsFlyerId = data.AppsFlyerId;
            CampaignId = data.CampaignId;
            CampaignName = data.CampaignName;
            MediaSource = data.MediaSource;
            UserUUID = data.UserUUID;

            DeviceGeneration = data.DeviceGeneration;
            DeviceModel = data.DeviceModel;
            DeviceName = data.DeviceName;
            DeviceType = data.DeviceType;
            DeviceUniqueIdentifier = data.DeviceUniqueIdentifier;
            OperatingSystem = data.OperatingSystem;
            OperatingSystemFamily = data.OperatingSystemFamily;
            ProcessorCount = data.ProcessorCount;
            ProcessorFrequency = data.ProcessorFrequency;
        }

    }

    /// <summary>
    /// Adds nothing beyond a message, so only the type separates a token failure from a bad request
    /// when the exception is caught.
    /// </summary>
    public class TokenException : System.Exception
    {
        public TokenException() { }
        public TokenException(string msg) : base(msg) { }
    }

    public class BadRequestException : System.Exception
    {
        public BadRequestException() { }
        public BadRequestException(string msg) : base(msg) { }
    }

}
