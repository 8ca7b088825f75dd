/*
 * Message carrying NavigationArgs as its payload, stored by RXMessageBase exactly as passed.
 */
using Assets.Scripts.Common.Services.Navigation;

namespace Assets.Scripts.Common.Messages
{
    public class ShowScreenMessage : RXMessageBase<NavigationArgs>
    {
        public ShowScreenMessage(NavigationArgs payload) : base(payload)
        {
        }
    }
}
