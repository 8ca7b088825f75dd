/*
 * Wraps the SendBird chat client for the app. Awake initializes the client and its Unity
 * dispatcher. Connect logs in with the current user's profile id, then installs handlers that
 * republish channel events on the UniRx MessageBroker. Public calls such as CreateChat and
 * GetChannelsList go through CheckConnection first, which resolves at once when the connection is
 * open, waits out an attempt in progress, or starts one. A half-second poll compares the client's
 * connection state with the last value seen and publishes each change, so other code learns of
 * drops and reconnects without holding SendBird handlers itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using RSG;
using SendBird;
using UnityEngine;
using UniRx;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Common.Services.ChatService
{
    public class ChatService : MonoBehaviour
    {
        private readonly string sendbirdAppId = "YOUR_SENDBIRD_APP_ID";
        private string channelHandlerKey = "channelHandler";
        private string connectionHandlerKey = "connectionHandler";
        /// <summary>
        /// Starts as CLOSED, so polls publish nothing until the client first leaves that state.
        /// </summary>
        private SendBirdClient.ConnectionState currentConnectionState = SendBirdClient.ConnectionState.CLOSED;

        public static ChatService Instance { get; private set; }

        void Awake()
        {
            // Whichever ChatService wakes last becomes the instance that static callers reach.
            Instance = this;

            // The dispatcher is set up and its coroutine started on this GameObject before Init,
            // so the coroutine stops if this object is destroyed or deactivated.
            SendBirdClient.SetupUnityDispatcher(gameObject);
            StartCoroutine(SendBirdClient.StartUnityDispatcher);
            SendBirdClient.Init(sendbirdAppId);
        }

        void Start()
        {
            // Calls WatchConnectionState every 0.5 s, the first time 0.5 s after Start.
            this.InvokeRepeatingAction(WatchConnectionState, .5f, .5f);
        }

        /// <summary>
        /// Runs after every successful Connect, and registers both handlers under the fixed keys
        /// above each time.
        /// </summary>
        void SetHandlers()
        {
            SendBirdClient.Log = (message) =>
            {
                print($"CHAT LOG: {message}");
            };

            SendBirdClient.LoggerLevel = SendBirdClient.LOGGER_INFO;

            // Each SendBird channel event becomes a typed message on MessageBroker.Default,
            // carrying the channel and, where the event has one, the message or its id.
            SendBirdClient.ChannelHandler channelHandler = new SendBirdClient.ChannelHandler();

            channelHandler.OnMessageDeleted += (BaseChannel bc, long id) =>
            {
                MessageBroker.Default.Publish(new ChatMessageDeleted(bc, id));
            };

            channelHandler.OnMessageReceived += (BaseChannel bc, BaseMessage bm) =>
            {
                MessageBroker.Default.Publish(new ChatMessageReceived(bc, bm));
            };

            channelHandler.OnTypingStatusUpdated += (GroupChannel c) =>
            {
                MessageBroker.Default.Publish(new ChatTypingStatusUpdated(c));
            };

            channelHandler.OnReadReceiptUpdated += (GroupChannel c) =>
            {
                MessageBroker.Default.Publish(new ChatReadReceiptUpdated(c));
            };

            channelHandler.OnChannelChanged += (BaseChannel c) =>
            {
                MessageBroker.Default.Publish(new ChatChannelPropertiesChanged(c));
            };

            SendBirdClient.AddChannelHandler(channelHandlerKey, channelHandler);

            SendBirdClient.ConnectionHandler connectionHandler = new SendBirdClient.ConnectionHandler();

            // A failed automatic reconnect starts a fresh Connect, and its success runs
            // SetHandlers again.
            connectionHandler.OnReconnectFailed += () =>
            {
                Connect();
            };

            SendBirdClient.AddConnectionHandler(connectionHandlerKey, connectionHandler);
        }

        void OnApplicationQuit()
        {
            Disconnect();
        }

        /// <summary>
        /// Publishes only on a change: polls reading CLOSED, CONNECTING, CONNECTING, OPEN publish
        /// twice, once for CONNECTING and once for OPEN.
        /// </summary>
        void WatchConnectionState()
        {
            var connState = SendBirdClient.GetConnectionState();
            if (connState == currentConnectionState)
                return;

            currentConnectionState = connState;
            print($"{name} CONNECTION state = {connState}");
            MessageBroker.Default.Publish(new ChatConnectionStateChanged(connState));
        }

        public void Disconnect()
        {
            // Any state other than OPEN, CONNECTING included, returns without disconnecting.
            if (SendBirdClient.GetConnectionState() != SendBirdClient.ConnectionState.OPEN)
                return;

            SendBirdClient.Disconnect(() => { });
        }

        /// <summary>
        /// Needs SharedContent.Instance.UserProfile to be set, since its Id becomes the SendBird
        /// user id. A SendBird error is logged and rejects the promise. On success the setup steps
        /// below are started and the promise resolves without waiting for them to finish.
        /// </summary>
        public IPromise Connect()
        {
            var prom = new Promise();

            SendBirdClient.Connect(
                SharedContent.Instance.UserProfile.Id.ToString(),
                (user, e) =>
                {
                    if (e != null)
                    {
                        this.PrintFormatedException(e);
                        prom.Reject(e);
                        return;
                    }

                    SetHandlers();
                    // Clears the push tokens already stored for this user;
                    // WaitForPushNotificationToken later registers the current one.
                    SendBirdClient.UnregisterPushTokenAllForCurrentUser(this.PrintFormatedException);
                    UpdateUserInfo();
                    StartCoroutine(WaitForPushNotificationToken());
                    prom.Resolve();
                });

            return prom;
        }

        /// <summary>
        /// Sends the display name and avatar to SendBird, then marks the profile as a chat member
        /// and reports that to the API. Nothing happens without a profile or a non-empty short
        /// name. The SendBird result is only logged, so the membership flag is set whatever that
        /// update returns.
        /// </summary>
        public void UpdateUserInfo()
        {
            if (SharedContent.Instance.UserProfile == null ||
                string.IsNullOrEmpty(SharedContent.Instance.UserProfile.ShortFullName))
                return;

            SendBirdClient.UpdateCurrentUserInfo(SharedContent.Instance.UserProfile.ShortFullName,
                SharedContent.Instance.UserProfile.AvatarUrl, this.PrintFormatedException);

            SharedContent.Instance.UserProfile.IsChatMember = true;
            APIService.Instance.UpdateUserChatMembership(SharedContent.Instance.UserProfile);
        }

        /// <summary>
        /// Creates a group channel holding the current user and personId once the connection is
        /// ready. If the connection fails, the returned promise rejects before any channel call is
        /// made.
        /// </summary>
        public IPromise<GroupChannel> CreateChat(long personId)
        {
            return CheckConnection()
                .Then(() =>
                {
                    var prom = new Promise<GroupChannel>();

                    List<string> userIds = new List<string>();
                    userIds.Add(SharedContent.Instance.UserProfile.Id.ToString());
                    userIds.Add(personId.ToString());

                    // The name joins both ids with a dash, so user 42 and person 17 give "42-17".
                    string name = SharedContent.Instance.UserProfile.Id + "-" + personId;

                    GroupChannel.CreateChannelWithUserIds(userIds, false, name, null, string.Empty,
                        (channel, e) =>
                        {
                            if (e != null)
                            {
                                this.PrintFormatedException(e);
                                prom.Reject(e);
                                return;
                            }

                            prom.Resolve(channel);
                        });

                    return prom;
                });
        }

        /// <summary>
        /// Makes a single Next call, so it resolves with one page of at most 100 of the current
        /// user's channels, including channels with no messages.
        /// </summary>
        public IPromise<List<GroupChannel>> GetChannelsList(List<string> usersIds = null)
        {
            return CheckConnection()
                .Then(() =>
                {
                    var prom = new Promise<List<GroupChannel>>();

                    GroupChannelListQuery query = GroupChannel.CreateMyGroupChannelListQuery();
                    query.Limit = 100;
                    query.IncludeEmpty = true;

                    // A null or empty list applies no filter. Otherwise AND keeps only the
                    // channels that contain every listed user.
                    if (usersIds != null && usersIds.Any())
                        query.SetUserIdsIncludeFilter(usersIds, GroupChannelListQuery.QueryType.AND);

                    query.Next((channels, e) =>
                    {
                        if (e != null)
                        {
                            this.PrintFormatedException(e);
                            prom.Reject(e);
                            return;
                        }

                        prom.Resolve(channels);
                    });

                    return prom;
                });
        }

        /// <summary>
        /// Returns on null, so it can serve as a completion callback whose error argument may be
        /// null.
        /// </summary>
        void PrintFormatedException(SendBirdException e)
        {
            if (e == null)
                return;
            Debug.LogError($"SendbirdChat CODE-{e.Code}\n\t{e.Message}");
        }

        /// <summary>
        /// Waits 5 s, then checks once a second, with no limit, until
        /// FirebaseService.NotificationsToken is non-empty. It then registers that token with
        /// SendBird as an FCM token.
        /// </summary>
        IEnumerator WaitForPushNotificationToken()
        {
            yield return new WaitForSeconds(5);

            while (string.IsNullOrEmpty(FirebaseService.NotificationsToken))
            {
                yield return new WaitForSeconds(1);
            }

            SendBirdClient.RegisterFCMPushTokenForCurrentUser(FirebaseService.NotificationsToken,
                (status, exception) =>
                {
                    this.PrintFormatedException(exception);
                });
        }

        /// <summary>
        /// Without the saved auth key in PlayerPrefs it rejects with TokenException and never
        /// touches SendBird. With the key, CONNECTING waits for the attempt to end, OPEN resolves
        /// at once, and CLOSED calls Connect and passes on its outcome. Any other state leaves the
        /// promise unsettled.
        /// </summary>
        public IPromise CheckConnection()
        {
            var promise = new Promise();

            if (PlayerPrefs.HasKey(AppStrings.AUTH_INFO_KEY))
            {
                switch (SendBirdClient.GetConnectionState())
                {
                    case SendBirdClient.ConnectionState.CONNECTING:
                        StartCoroutine(this.WaitWhileConnecting(promise));
                        break;
                    case SendBirdClient.ConnectionState.OPEN:
                        promise.Resolve();
                        break;
                    case SendBirdClient.ConnectionState.CLOSED:
                        this.Connect().Then(() => { promise.Resolve(); }).Catch(promise.Reject);
                        break;
                }
            }
            else
                promise.Reject(new TokenException());

            return promise;
        }

        IEnumerator WaitWhileConnecting(Promise promise)
        {
            // WaitWhile re-reads the state each frame and continues once it is anything but
            // CONNECTING.
            yield return new WaitWhile(() =>
                SendBirdClient.GetConnectionState() == SendBirdClient.ConnectionState.CONNECTING);

            // A connection attempt that ends closed rejects, so callers hear of the failure.
            if (SendBirdClient.GetConnectionState() == SendBirdClient.ConnectionState.OPEN)
                promise.Resolve();
            else
                promise.Reject(new System.Exception("Connection to the chat server failed."));
        }
    }
}
