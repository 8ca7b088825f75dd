/*
 * Message carrying a single float payload, stored unchanged by RXMessageBase.
 */
namespace Assets.Scripts.Common.Messages
{
    public class BlockInputMessage : RXMessageBase<float>
    {
        public BlockInputMessage(float payload) : base(payload)
        {
        }
    }
}
