/*
 * Message carrying a System.Type payload, stored by RXMessageBase as given.
 */
using System;

namespace Assets.Scripts.Common.Messages
{
    public class PushScreenToHistoryMessage : RXMessageBase<Type>
    {
        public PushScreenToHistoryMessage(Type payload) : base(payload)
        {
        }
    }
}
