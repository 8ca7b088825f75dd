/*
 * Message carrying a SendbirdPushPayload as its payload, stored by RXMessageBase exactly as passed
 * in.
 */
using Assets.Scripts.Common.Services.API.Models.PushNotifications;

namespace Assets.Scripts.Common.Messages
{
    public class ShowSendbirdInAppNotificationMessage : RXMessageBase<SendbirdPushPayload>
    {
        public ShowSendbirdInAppNotificationMessage(SendbirdPushPayload payload) : base(payload)
        {
        }
    }
}
