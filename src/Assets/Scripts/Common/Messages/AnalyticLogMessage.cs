/*
 * Message wrapping an AnalyticLog payload, passed through the constructor to RXMessageBase.
 */
using Assets.Scripts.Common.Models;

namespace Assets.Scripts.Common.Messages
{
    public class AnalyticLogMessage : RXMessageBase<AnalyticLog>
    {
        public AnalyticLogMessage(AnalyticLog payload) : base(payload)
        {
        }
    }
}
