using System.Collections.Generic;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.API.Models.PushNotifications;
using Firebase.Messaging;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.Common.Services
{
    /// <summary>
    /// Keeps the Firebase Messaging token and turns incoming pushes into the app's messages: a
    /// SendBird push carries a "sendbird" entry, any other is an Astro push.
    /// </summary>
    public class FirebaseService : MonoBehaviour
    {
        public static string NotificationsToken { get; private set; }

        private void Awake()
        {
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
        }

        private void OnDestroy()
        {
            FirebaseMessaging.TokenReceived -= OnTokenReceived;
            FirebaseMessaging.MessageReceived -= OnMessageReceived;
        }

        private void OnTokenReceived(object sender, TokenReceivedEventArgs args)
        {
            NotificationsToken = args.Token;
            MessageBroker.Default.Publish(new FCMTokenMessage(args.Token));
        }

        /// <summary>
        /// A push the user opened is stored for the Matching tab; one that arrives while the app is
        /// in front shows as an in-app banner.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            var data = args.Message.Data ?? new Dictionary<string, string>();
            string sendbird;
            if (data.TryGetValue("sendbird", out sendbird))
            {
                if (!args.Message.NotificationOpened)
                {
                    MessageBroker.Default.Publish(new ShowSendbirdInAppNotificationMessage(JsonConvert.DeserializeObject<SendbirdPushPayload>(sendbird)));
                }
                return;
            }

            var push = new AstroPushPayload(data);
            if (args.Message.Notification != null)
            {
                push.Title = args.Message.Notification.Title;
                push.Message = args.Message.Notification.Body;
            }

            if (args.Message.NotificationOpened)
            {
                MessageBroker.Default.Publish(push);
            }
            else
            {
                MessageBroker.Default.Publish(new ShowAstroInAppNotificationMessage(push));
            }
        }
    }
}
