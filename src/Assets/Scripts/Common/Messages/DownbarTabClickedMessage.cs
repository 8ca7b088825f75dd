/*
 * Message carrying a DownbarTabs value as its payload, held by RXMessageBase after construction.
 */
using Assets.Scripts.UI.Utils.Enums;

namespace Assets.Scripts.Common.Messages
{
    public class DownbarTabClickedMessage : RXMessageBase<DownbarTabs>
    {
        public DownbarTabClickedMessage(DownbarTabs payload) : base(payload)
        {
        }
    }
}
