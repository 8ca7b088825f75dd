/*
 * Message carrying a string payload, stored by RXMessageBase as given.
 */
namespace Assets.Scripts.Common.Messages
{
    public class RegisterUserIdForAnalyticMessage : RXMessageBase<string>
    {
        public RegisterUserIdForAnalyticMessage(string payload) : base(payload)
        {
        }
    }
}
