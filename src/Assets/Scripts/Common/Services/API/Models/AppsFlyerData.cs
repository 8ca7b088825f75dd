/*
 * Gathers the attribution and device details sent with a social sign-in. The constructor fills the
 * AppsFlyer id and the Unity SystemInfo values. One of the two SetData overloads then copies the
 * campaign, media source and user values from either an open-attribution or a conversion payload.
 * FacebookSignInRequest copies every property from here into its request body. The string.Empty
 * fallbacks keep the SystemInfo and attribution strings non-null.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Common.Services.API.Models
{
    public class AppsFlyerData
    {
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
        /// Device data is read at construction time, so the object must be created where AppsFlyer
        /// and SystemInfo can be called. DeviceGeneration stays empty because nothing here fills
        /// it.
        /// </summary>
        public AppsFlyerData()
        {
            DeviceGeneration = string.Empty;
            CampaignName = string.Empty;
            UserUUID = string.Empty;
            MediaSource = string.Empty;
            CampaignId = string.Empty;
            // Unlike the SystemInfo strings, this value has no empty-string fallback.
            AppsFlyerId = AppsFlyer.getAppsFlyerId();

            DeviceModel = SystemInfo.deviceModel ?? string.Empty;
            DeviceName = SystemInfo.deviceName ?? string.Empty;
            // Enum values are stored as their names, e.g. DeviceType.Handheld becomes "Handheld".
            DeviceType = SystemInfo.deviceType.ToString();
            DeviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier ?? string.Empty;
            OperatingSystem = SystemInfo.operatingSystem ?? string.Empty;
            OperatingSystemFamily = SystemInfo.operatingSystemFamily.ToString();
            ProcessorCount = SystemInfo.processorCount;
            ProcessorFrequency = SystemInfo.processorFrequency;
        }

        /// <summary>
        /// A null payload is ignored and leaves the four attribution fields as they were. If both
        /// overloads are called, the values from the last call remain.
        /// </summary>
        public void SetData(AFOpenAttributionData data)
        {
            if (data  == null)
            {
                return;
            }
            // Any exception is swallowed; fields assigned before the failure keep their new
            // values.
            try
            {

                // DeepInit changes the passed object itself, replacing its fields with any
                // matching query parameters from its Link before they are read here.
                data.DeepInit();
                CampaignName = data.CampaignName ?? string.Empty;
                CampaignId = data.CampaignId ?? string.Empty;
                UserUUID = data.UserId ?? string.Empty;
                MediaSource = data.MediaSource ?? string.Empty;
            }
            catch (System.Exception)
            {
            }

        }

        public void SetData(AFConversionData data)
        {
            if (data == null)
            {
                return;
            }
            try
            {
                // The Campaign value is used for both CampaignName and CampaignId in this
                // overload.
                CampaignName = data.Campaign ?? string.Empty;
                CampaignId = data.Campaign ?? string.Empty;
                UserUUID = data.User_uuid ?? string.Empty;
                MediaSource = data.Media_source ?? string.Empty;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
