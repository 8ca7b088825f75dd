/*
 * Message carrying a BaseScreen instance as payload, stored by RXMessageBase as given.
 */
using Assets.Scripts.UI.Base;

namespace Assets.Scripts.Common.Messages
{
    public class RegisterScreenMessage : RXMessageBase<BaseScreen>
    {
        public RegisterScreenMessage(BaseScreen payload) : base(payload)
        {
        }
    }
}
