/*
 * Message carrying one string payload, kept by RXMessageBase without any checks.
 */
namespace Assets.Scripts.Common.Messages
{
    public class FCMTokenMessage : RXMessageBase<string>
    {
        public FCMTokenMessage(string payload) : base(payload)
        {
        }
    }
}
