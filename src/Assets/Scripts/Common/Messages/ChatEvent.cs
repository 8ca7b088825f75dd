/*
 * Chat event types built on the SendBird SDK; every class except ChatConnectionStateChanged
 * derives from ChatEvent and so carries the BaseChannel it concerns. Subclasses add only what
 * differs: a received BaseMessage or a deleted message id, while typing, read-receipt, marked-read
 * and property-change events carry the channel alone.
 */
using SendBird;

namespace Assets.Scripts.Common.Messages
{
    public abstract class ChatEvent
    {
        public BaseChannel Channel { get; set; }

        /// <summary>
        /// Protected, so only subclasses set the channel at construction; the public setter still
        /// allows later reassignment.
        /// </summary>
        protected ChatEvent(BaseChannel channel)
        {
            Channel = channel;
        }
    }
    
    public class ChatMessageReceived : ChatEvent
    {
        public BaseMessage Message { get; set; }

        public ChatMessageReceived(BaseChannel channel, BaseMessage message) : base(channel)
        {
            Message = message;
        }
    }
    
    public class ChatMessageDeleted : ChatEvent
    {
        public long MessageId { get; set; }

        public ChatMessageDeleted(BaseChannel channel, long messageId) : base(channel)
        {
            MessageId = messageId;
        }
    }
    
    public class ChatTypingStatusUpdated : ChatEvent
    {
        public ChatTypingStatusUpdated(BaseChannel channel) : base(channel)
        {
        }
    }
    
    public class ChatReadReceiptUpdated : ChatEvent
    {
        public ChatReadReceiptUpdated(BaseChannel channel) : base(channel)
        {
        }
    }

    public class ChatMarkedAsRead : ChatEvent
    {
        public ChatMarkedAsRead(BaseChannel channel) : base(channel)
        {
        }
    }
    
    /// <summary>
    /// Stands apart from ChatEvent and holds no Channel, only the client-wide
    /// SendBirdClient.ConnectionState.
    /// </summary>
    public class ChatConnectionStateChanged
    {
        public SendBirdClient.ConnectionState NewState { get; set; }

        public ChatConnectionStateChanged(SendBirdClient.ConnectionState newState)
        {
            NewState = newState;
        }
    }
    
    public class ChatChannelPropertiesChanged : ChatEvent
    {
        public ChatChannelPropertiesChanged(BaseChannel channel) : base(channel)
        {
        }
    }
}
