/*
 * Push notification payload, built either empty or from a string dictionary of notification data.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Common.Services.API.Models.PushNotifications
{
    public class AstroPushPayload
    {
        public string Message;
        public string Title;
        public PayloadType PayloadType;
        public string Data;

        public AstroPushPayload()
        {
        }

        public AstroPushPayload(IDictionary<string, string> src)
        {
            // A missing "data" key sets Data to an empty string instead of the null that
            // TryGetValue leaves.
            if (!src.TryGetValue("data", out Data))
            {
                Data = string.Empty;
            }

            string payloadType = string.Empty;
            // int.Parse throws on a non-numeric value; with no "payload_type" key, PayloadType
            // keeps the enum's default value 0.
            if (src.TryGetValue("payload_type", out payloadType))
            {
                PayloadType = (PayloadType)int.Parse(payloadType);
            }
        }
    }
}
