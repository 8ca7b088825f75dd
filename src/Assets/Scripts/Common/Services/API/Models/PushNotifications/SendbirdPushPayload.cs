/*
 * JSON model for a SendBird push payload, with nested Channel and User types for the channel,
 * sender and recipient.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Assets.Scripts.Common.Services.API.Models.PushNotifications
{
    public class SendbirdPushPayload
    {
        /// <summary>
        /// Properties without JsonProperty, such as Category, Message, Data, Files, Sender and
        /// Recipient, bind by their own names, which Newtonsoft.Json matches case-insensitively.
        /// </summary>
        public string Category { get; set; }
        public string Message { get; set; }
        public string Data { get; set; }

        [JsonProperty("mentioned_users")]
        public List<string> MentionedUsers { get; set; }
        public List<string> Files { get; set; }

        /// <summary>
        /// An int, so an absent count reads as 0.
        /// </summary>
        [JsonProperty("unread_message_count")]
        public int UnreadMessageCount { get; set; }

        [JsonProperty("channel_type")]
        public string ChannelType { get; set; }

        [JsonProperty("channel")]
        public Channel ChatChannel { get; set; }


        public User Sender { get; set; }
        public User Recipient { get; set; }

        public class Channel
        {
            public string CustomType { get; set; }
            public string Name { get; set; }
            public string Url { get; set; }
        }

        public class User
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }
    }
}
