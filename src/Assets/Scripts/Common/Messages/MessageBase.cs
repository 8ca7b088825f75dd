/*
 * Generic base whose payload is set once, in its constructor, plus three empty marker message
 * classes carrying no data.
 */
namespace Assets.Scripts.Common.Messages
{
    public abstract class RXMessageBase<T>
    {
        public T Payload { get; private set; }

        protected RXMessageBase(T payload)
        {
            Payload = payload;
        }
    }

    public class GoBackMessage
    {
    }

    public class ClearHistoryMessage
    {
    }

    public class TrackFirtsOpenMessage
    {
    }
}
