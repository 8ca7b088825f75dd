/*
 * Message carrying an AstroPushPayload as its payload, stored by RXMessageBase exactly as passed
 * in.
 */
using Assets.Scripts.Common.Services.API.Models.PushNotifications;

namespace Assets.Scripts.Common.Messages
{
    public class ShowAstroInAppNotificationMessage : RXMessageBase<AstroPushPayload>
    {
        public ShowAstroInAppNotificationMessage(AstroPushPayload payload) : base(payload)
        {
        }
    }
}
