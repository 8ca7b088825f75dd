/*
 * Message carrying a string payload; RXMessageBase stores it with no validation.
 */
namespace Assets.Scripts.Common.Messages
{
    public class LogToFileMessage : RXMessageBase<string>
    {
        public LogToFileMessage(string payload) : base(payload)
        {
        }
    }
}
