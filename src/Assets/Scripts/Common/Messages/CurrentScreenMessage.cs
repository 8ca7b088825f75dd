/*
 * Message carrying a System.Type payload, stored as given by RXMessageBase.
 */
using System;

namespace Assets.Scripts.Common.Messages
{
    public class CurrentScreenMessage : RXMessageBase<Type>
    {
        public CurrentScreenMessage(Type payload) : base(payload)
        {
        }
    }
}
