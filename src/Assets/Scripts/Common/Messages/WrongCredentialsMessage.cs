/*
 * Message carrying an EmailPasswordFailureResponse as its payload, stored by RXMessageBase exactly
 * as passed in.
 */
using Assets.Scripts.Common.Services.API.Models.Responses;

namespace Assets.Scripts.Common.Messages
{
    public class WrongCredentialsMessage : RXMessageBase<EmailPasswordFailureResponse>
    {
        public WrongCredentialsMessage(EmailPasswordFailureResponse payload) : base(payload)
        {
        }
    }
}
