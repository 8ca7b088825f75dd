/*
 * Sign-up request that extends AppsFlyerData with email and both password fields, serialized under
 * "email", "password1" and "password2".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class EmailSignUpRequest : AppsFlyerData
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password1")]
        public string Password { get; set; }

        [JsonProperty("password2")]
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// Copies attribution and device fields one by one from an existing AppsFlyerData; a field
        /// AppsFlyerData gains is not copied unless listed here. Email and passwords are left for
        /// the caller to set.
        /// </summary>
        public EmailSignUpRequest(AppsFlyerData data)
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
}
