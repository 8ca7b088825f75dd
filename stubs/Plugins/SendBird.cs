// Stand-in for the SendBird chat SDK (namespace SendBird): a small in-process chat server (ChatServer)
// behind the SDK members the app calls: users, group channels with members, user and file messages,
// previous-message queries, read receipts, typing, hide, delete, and the channel handlers fired on
// changes. Callbacks come back on the engine stand-in's frame loop. ChatServer's public members let a
// test or a run act as another user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SendBird
{
    /// <summary>
    /// All state lives in ChatServer's static lists and every callback is posted to the engine
    /// frame loop, so nothing leaves the process, unlike the SendBird SDK, which exchanges every
    /// call with the SendBird service over the network.
    /// </summary>
    public class SendBirdException : Exception
    {
        public SendBirdException(int code, string message) : base(message) { Code = code; }
        public int Code { get; }
    }

    public class User
    {
        public enum UserConnectionStatus { NonAvailable, Online, Offline }

        internal User(string userId) { UserId = userId; }
        public string UserId { get; }
        public string Nickname { get; internal set; } = string.Empty;
        public string ProfileUrl { get; internal set; } = string.Empty;
        public UserConnectionStatus ConnectionStatus => SendBirdClient.CurrentUserId == UserId && SendBirdClient.GetConnectionState() == SendBirdClient.ConnectionState.OPEN
            ? UserConnectionStatus.Online : UserConnectionStatus.Offline;
        public long LastSeenAt { get; internal set; }
    }

    public class Member : User { internal Member(User u) : base(u.UserId) { Nickname = u.Nickname; ProfileUrl = u.ProfileUrl; LastSeenAt = u.LastSeenAt; } }
    public class Sender : User { internal Sender(User u) : base(u.UserId) { Nickname = u.Nickname; ProfileUrl = u.ProfileUrl; LastSeenAt = u.LastSeenAt; } }

    public class BaseMessage
    {
        public long MessageId { get; internal set; }
        public string ChannelUrl { get; internal set; }
        public long CreatedAt { get; internal set; }
    }

    public class UserMessage : BaseMessage
    {
        public string Message { get; internal set; }
        public Sender Sender { get; internal set; }
    }

    public class FileMessage : BaseMessage
    {
        public string Url { get; internal set; }
        public string Name { get; internal set; }
        public string Type { get; internal set; }
        public int Size { get; internal set; }
        public Sender Sender { get; internal set; }
    }

    public class AdminMessage : BaseMessage
    {
        public string Message { get; internal set; }
    }

    public class SBFile
    {
        public SBFile(string path) { Path = path; }
        public string Path { get; }
        public string FileName => System.IO.Path.GetFileName(Path);
        public long Length => File.Exists(Path) ? new FileInfo(Path).Length : 0;
    }

    /// <summary>The in-process chat server: its state and the acts of users other than the connected one.</summary>
    public static class ChatServer
    {
        internal class ChannelState
        {
            public string Url;
            public string Name;
            public bool Distinct;
            public readonly List<string> Members = new List<string>();
            public readonly List<BaseMessage> Messages = new List<BaseMessage>();
            public readonly Dictionary<string, long> ReadAt = new Dictionary<string, long>();
            public readonly HashSet<string> Typing = new HashSet<string>();
            public readonly HashSet<string> HiddenFor = new HashSet<string>();
            public readonly Dictionary<string, bool> PushOn = new Dictionary<string, bool>();
            public long CreatedAt;
        }

        static ChatServer() => EngineLoop.Resetting += Reset;

        internal static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        internal static readonly List<ChannelState> Channels = new List<ChannelState>();
        private static long nextMessageId = 1;
        private static long lastStamp;

        internal static long Now() => lastStamp = Math.Max(lastStamp + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        internal static User UserOf(string id) => Users.TryGetValue(id, out var u) ? u : Users[id] = new User(id);

        /// <summary>Forgets every user, channel and message.</summary>
        public static void Reset()
        {
            Users.Clear();
            Channels.Clear();
            SendBirdClient.Disconnect(null);
            SendBirdClient.PushTokens.Clear();
        }

        internal static UserMessage AddUserMessage(ChannelState c, string userId, string text)
        {
            var m = new UserMessage { MessageId = nextMessageId++, ChannelUrl = c.Url, CreatedAt = Now(), Message = text, Sender = new Sender(UserOf(userId)) };
            Add(c, m, userId);
            return m;
        }

        internal static FileMessage AddFileMessage(ChannelState c, string userId, string url, string name, string type, int size)
        {
            var m = new FileMessage { MessageId = nextMessageId++, ChannelUrl = c.Url, CreatedAt = Now(), Url = url, Name = name, Type = type, Size = size, Sender = new Sender(UserOf(userId)) };
            Add(c, m, userId);
            return m;
        }

        private static void Add(ChannelState c, BaseMessage m, string senderId)
        {
            c.Messages.Add(m);
            c.ReadAt[senderId] = m.CreatedAt;
            c.HiddenFor.Clear();
            c.Typing.Remove(senderId);
        }

        /// <summary>Another user sends a text; the connected client's handlers hear of it.</summary>
        public static void SendAs(string userId, string channelUrl, string text)
        {
            var c = Channels.First(x => x.Url == channelUrl);
            var m = AddUserMessage(c, userId, text);
            SendBirdClient.Notify(c, h => h.OnMessageReceived?.Invoke(new GroupChannel(c), m));
        }

        /// <summary>Another user reads the channel up to now.</summary>
        public static void MarkReadAs(string userId, string channelUrl)
        {
            var c = Channels.First(x => x.Url == channelUrl);
            c.ReadAt[userId] = Now();
            SendBirdClient.Notify(c, h => h.OnReadReceiptUpdated?.Invoke(new GroupChannel(c)));
        }

        /// <summary>Another user starts or stops typing.</summary>
        public static void SetTypingAs(string userId, string channelUrl, bool typing)
        {
            var c = Channels.First(x => x.Url == channelUrl);
            if (typing) c.Typing.Add(userId); else c.Typing.Remove(userId);
            SendBirdClient.Notify(c, h => h.OnTypingStatusUpdated?.Invoke(new GroupChannel(c)));
        }

        /// <summary>Another user sets their nickname and picture, as their app does on connecting.</summary>
        public static void UpdateUserInfoAs(string userId, string nickname, string profileUrl)
        {
            var user = UserOf(userId);
            user.Nickname = nickname;
            user.ProfileUrl = profileUrl;
            user.LastSeenAt = Now();
        }

        /// <summary>The urls of the channels a user is a member of.</summary>
        public static IEnumerable<string> ChannelsOf(string userId) => Channels.Where(c => c.Members.Contains(userId)).Select(c => c.Url);
    }

    public class SendBirdClient
    {
        public enum ConnectionState { CONNECTING, OPEN, CLOSED }
        public enum PushTokenRegistrationStatus { SUCCESS, PENDING, ERROR }
        public const int LOGGER_INFO = 3;

        public delegate void Logger(string message);
        public delegate void ConnectHandler(User user, SendBirdException e);
        public delegate void DisconnectHandler();
        public delegate void UserInfoUpdateHandler(SendBirdException e);
        public delegate void RegisterPushTokenWithStatusHandler(PushTokenRegistrationStatus status, SendBirdException e);
        public delegate void UnregisterPushTokenHandler(SendBirdException e);

        public class ChannelHandler
        {
            public delegate void MessageReceived(BaseChannel channel, BaseMessage message);
            public delegate void MessageDeleted(BaseChannel channel, long messageId);
            public delegate void TypingStatusUpdated(GroupChannel channel);
            public delegate void ReadReceiptUpdated(GroupChannel channel);
            public delegate void ChannelChanged(BaseChannel channel);
            public MessageReceived OnMessageReceived;
            public MessageDeleted OnMessageDeleted;
            public TypingStatusUpdated OnTypingStatusUpdated;
            public ReadReceiptUpdated OnReadReceiptUpdated;
            public ChannelChanged OnChannelChanged;
        }

        /// <summary>
        /// Reconnect events never happen in this stub, because there is no network connection to
        /// lose; the SDK fires these after a dropped connection.
        /// </summary>
        public class ConnectionHandler
        {
            public delegate void ReconnectStarted();
            public delegate void ReconnectSucceeded();
            public delegate void ReconnectFailed();
            public ReconnectStarted OnReconnectStarted;
            public ReconnectSucceeded OnReconnectSucceeded;
            public ReconnectFailed OnReconnectFailed;
        }

        private static readonly Dictionary<string, ChannelHandler> channelHandlers = new Dictionary<string, ChannelHandler>();
        private static readonly Dictionary<string, ConnectionHandler> connectionHandlers = new Dictionary<string, ConnectionHandler>();
        private static ConnectionState state = ConnectionState.CLOSED;
        internal static string CurrentUserId { get; private set; }
        internal static readonly Dictionary<string, List<string>> PushTokens = new Dictionary<string, List<string>>();

        public static Logger Log;
        public static int LoggerLevel;

        public static bool Init(string applicationId) => !string.IsNullOrEmpty(applicationId);
        /// <summary>
        /// The body is empty here, whereas the SDK uses this GameObject to hand its callbacks back
        /// to Unity; the stub needs no dispatcher because Reply already posts each callback to
        /// EngineLoop.
        /// </summary>
        public static void SetupUnityDispatcher(GameObject gameObject) { }

        /// <summary>Callbacks already run on the frame loop; the dispatcher only keeps running.</summary>
        public static IEnumerator StartUnityDispatcher
        {
            get { while (true) yield return null; }
        }

        public static ConnectionState GetConnectionState() => state;
        public static User GetCurrentUser() => CurrentUserId == null ? null : ChatServer.UserOf(CurrentUserId);

        internal static void Reply(Action callback) => EngineLoop.Post(callback);

        internal static void Notify(ChatServer.ChannelState c, Action<ChannelHandler> fire)
        {
            if (state != ConnectionState.OPEN || !c.Members.Contains(CurrentUserId)) return;
            Reply(() => { foreach (var h in channelHandlers.Values.ToArray()) fire(h); });
        }

        internal static SendBirdException NotConnected() => state == ConnectionState.OPEN ? null : new SendBirdException(800101, "Connection must be made before you send message.");

        /// <summary>
        /// Any non-empty id connects on the next frame with no access token and no server check,
        /// and the user record is created on first use through ChatServer.UserOf.
        /// </summary>
        public static void Connect(string userId, ConnectHandler handler)
        {
            if (string.IsNullOrEmpty(userId))
            {
                Reply(() => handler?.Invoke(null, new SendBirdException(400108, "Invalid user id.")));
                return;
            }
            state = ConnectionState.CONNECTING;
            Reply(() =>
            {
                state = ConnectionState.OPEN;
                CurrentUserId = userId;
                var user = ChatServer.UserOf(userId);
                user.LastSeenAt = ChatServer.Now();
                handler?.Invoke(user, null);
            });
        }

        public static void Disconnect(DisconnectHandler handler)
        {
            if (CurrentUserId != null) ChatServer.UserOf(CurrentUserId).LastSeenAt = ChatServer.Now();
            state = ConnectionState.CLOSED;
            CurrentUserId = null;
            if (handler != null) Reply(() => handler());
        }

        public static void UpdateCurrentUserInfo(string nickname, string profileUrl, UserInfoUpdateHandler handler)
        {
            var e = NotConnected();
            if (e == null)
            {
                var user = ChatServer.UserOf(CurrentUserId);
                user.Nickname = nickname ?? string.Empty;
                user.ProfileUrl = profileUrl ?? string.Empty;
            }
            Reply(() => handler?.Invoke(e));
        }

        public static void RegisterFCMPushTokenForCurrentUser(string gcmRegToken, RegisterPushTokenWithStatusHandler handler)
        {
            var e = NotConnected();
            if (e == null)
            {
                if (!PushTokens.TryGetValue(CurrentUserId, out var tokens)) PushTokens[CurrentUserId] = tokens = new List<string>();
                if (!tokens.Contains(gcmRegToken)) tokens.Add(gcmRegToken);
            }
            Reply(() => handler?.Invoke(e == null ? PushTokenRegistrationStatus.SUCCESS : PushTokenRegistrationStatus.ERROR, e));
        }

        public static void UnregisterPushTokenAllForCurrentUser(UnregisterPushTokenHandler handler)
        {
            var e = NotConnected();
            if (e == null) PushTokens.Remove(CurrentUserId);
            Reply(() => handler?.Invoke(e));
        }

        public static void AddChannelHandler(string identifier, ChannelHandler handler) => channelHandlers[identifier] = handler;
        public static void RemoveChannelHandler(string identifier) => channelHandlers.Remove(identifier);
        /// <summary>
        /// The handler is only stored: nothing in this stub ever reads connectionHandlers, so the
        /// reconnect callbacks are never invoked.
        /// </summary>
        public static void AddConnectionHandler(string identifier, ConnectionHandler handler) => connectionHandlers[identifier] = handler;
        public static void RemoveConnectionHandler(string identifier) => connectionHandlers.Remove(identifier);
    }

    public class BaseChannel
    {
        public delegate void SendUserMessageHandler(UserMessage message, SendBirdException e);
        public delegate void SendFileMessageHandler(FileMessage message, SendBirdException e);
        public delegate void DeleteMessageHandler(SendBirdException e);

        internal readonly ChatServer.ChannelState state;
        internal BaseChannel(ChatServer.ChannelState state) { this.state = state; }

        public string Url => state.Url;
        public string Name => state.Name;

        public PreviousMessageListQuery CreatePreviousMessageListQuery() => new PreviousMessageListQuery(state);

        public UserMessage SendUserMessage(string message, SendUserMessageHandler handler)
        {
            var e = SendBirdClient.NotConnected();
            var sent = e == null ? ChatServer.AddUserMessage(state, SendBirdClient.CurrentUserId, message) : new UserMessage { Message = message, ChannelUrl = Url };
            SendBirdClient.Reply(() => handler?.Invoke(e == null ? sent : null, e));
            return sent;
        }

        /// <summary>
        /// The data argument is ignored, and size is stored exactly as given rather than measured
        /// from the file. The resulting Url is a local path under Application.persistentDataPath,
        /// not the remote address the SDK gives an uploaded file.
        /// </summary>
        public FileMessage SendFileMessage(SBFile file, string name, string type, int size, string data, SendFileMessageHandler handler)
        {
            var e = SendBirdClient.NotConnected() ?? (File.Exists(file.Path) ? null : new SendBirdException(800110, "Invalid file: " + file.Path));
            FileMessage sent = null;
            if (e == null)
            {
                // The server keeps its own copy of the upload and serves it by its path.
                var store = Path.Combine(Application.persistentDataPath, "chat-files");
                Directory.CreateDirectory(store);
                var copy = Path.Combine(store, Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName));
                File.Copy(file.Path, copy);
                sent = ChatServer.AddFileMessage(state, SendBirdClient.CurrentUserId, copy, name ?? file.FileName, type, size);
            }
            SendBirdClient.Reply(() => handler?.Invoke(sent, e));
            return sent;
        }

        /// <summary>Only the sender may delete a message.</summary>
        public void DeleteMessage(BaseMessage message, DeleteMessageHandler handler)
        {
            var e = SendBirdClient.NotConnected();
            var stored = state.Messages.FirstOrDefault(m => m.MessageId == message.MessageId);
            var senderId = (stored as UserMessage)?.Sender.UserId ?? (stored as FileMessage)?.Sender.UserId;
            if (e == null && stored == null) e = new SendBirdException(400201, "Message not found.");
            if (e == null && senderId != SendBirdClient.CurrentUserId) e = new SendBirdException(400108, "Not authorized to delete this message.");
            if (e == null) state.Messages.Remove(stored);
            SendBirdClient.Reply(() => handler?.Invoke(e));
        }
    }

    public class GroupChannel : BaseChannel
    {
        public delegate void GroupChannelCreateHandler(GroupChannel channel, SendBirdException e);
        public delegate void GroupChannelHideHandler(SendBirdException e);
        public delegate void GroupChannelRefreshHandler(SendBirdException e);
        public delegate void GroupChannelSetPushPreferenceHandler(SendBirdException e);

        internal GroupChannel(ChatServer.ChannelState state) : base(state) { }

        private string Me => SendBirdClient.CurrentUserId;
        private long MyReadAt => state.ReadAt.TryGetValue(Me ?? string.Empty, out var t) ? t : 0;

        public List<Member> Members => state.Members.Select(id => new Member(ChatServer.UserOf(id))).ToList();
        public int MemberCount => state.Members.Count;
        public BaseMessage LastMessage => state.Messages.LastOrDefault();
        public int UnreadMessageCount => state.Messages.Count(m => m.CreatedAt > MyReadAt && SenderOf(m) != Me);
        public List<User> TypingMembers => state.Typing.Where(id => id != Me).Select(ChatServer.UserOf).ToList();
        public bool IsPushEnabled => !state.PushOn.TryGetValue(Me ?? string.Empty, out var on) || on;

        private static string SenderOf(BaseMessage m) => (m as UserMessage)?.Sender.UserId ?? (m as FileMessage)?.Sender.UserId;

        /// <summary>
        /// The coverUrl and data arguments are ignored and never stored on the channel, unlike the
        /// SDK, which keeps them with the channel.
        /// </summary>
        public static void CreateChannelWithUserIds(List<string> userIds, bool isDistinct, string name, string coverUrl, string data, GroupChannelCreateHandler handler)
        {
            var e = SendBirdClient.NotConnected();
            if (e != null) { SendBirdClient.Reply(() => handler?.Invoke(null, e)); return; }
            var members = userIds.Concat(new[] { SendBirdClient.CurrentUserId }).Distinct().ToList();
            var existing = isDistinct
                ? ChatServer.Channels.FirstOrDefault(c => c.Distinct && c.Members.Count == members.Count && !c.Members.Except(members).Any())
                : null;
            if (existing == null)
            {
                existing = new ChatServer.ChannelState { Url = "sendbird_group_channel_" + Guid.NewGuid().ToString("N"), Name = name, Distinct = isDistinct, CreatedAt = ChatServer.Now() };
                existing.Members.AddRange(members);
                foreach (var id in members) ChatServer.UserOf(id);
                ChatServer.Channels.Add(existing);
            }
            var channel = new GroupChannel(existing);
            SendBirdClient.Reply(() => handler?.Invoke(channel, null));
        }

        public static GroupChannelListQuery CreateMyGroupChannelListQuery() => new GroupChannelListQuery();

        public void StartTyping() => SetTyping(true);
        public void EndTyping() => SetTyping(false);

        private void SetTyping(bool typing)
        {
            if (Me == null) return;
            if (typing) state.Typing.Add(Me); else state.Typing.Remove(Me);
        }

        public bool IsTyping() => TypingMembers.Count > 0;

        /// <summary>How many members other than the sender have not read the message yet.</summary>
        public int GetReadReceipt(BaseMessage message) =>
            state.Members.Count(id => id != SenderOf(message) && (!state.ReadAt.TryGetValue(id, out var t) || t < message.CreatedAt));

        public void MarkAsRead()
        {
            if (Me == null) return;
            state.ReadAt[Me] = ChatServer.Now();
        }

        public void Hide(GroupChannelHideHandler handler)
        {
            var e = SendBirdClient.NotConnected();
            if (e == null) state.HiddenFor.Add(Me);
            SendBirdClient.Reply(() => handler?.Invoke(e));
        }

        /// <summary>
        /// This makes no fetch beyond the reply, unlike the SDK, which reloads the channel from the
        /// server. Here every GroupChannel reads the shared ChannelState live, so there is nothing
        /// newer to load.
        /// </summary>
        public void Refresh(GroupChannelRefreshHandler handler)
        {
            var e = SendBirdClient.NotConnected();
            SendBirdClient.Reply(() => handler?.Invoke(e));
        }

        public void SetPushPreference(bool pushOn, GroupChannelSetPushPreferenceHandler handler)
        {
            var e = SendBirdClient.NotConnected();
            if (e == null) state.PushOn[Me] = pushOn;
            SendBirdClient.Reply(() => handler?.Invoke(e));
        }
    }

    public class GroupChannelListQuery
    {
        public enum QueryType { AND, OR }
        public delegate void GroupChannelListQueryResultHandler(List<GroupChannel> list, SendBirdException e);

        private List<string> userIds;
        private QueryType queryType;
        private int offset;

        public int Limit { get; set; } = 20;
        public bool IncludeEmpty { get; set; }
        public bool HasNext { get; private set; } = true;

        public void SetUserIdsIncludeFilter(List<string> ids, QueryType type)
        {
            userIds = ids;
            queryType = type;
        }

        /// <summary>The next page of my channels, the most recently active first.</summary>
        public void Next(GroupChannelListQueryResultHandler handler)
        {
            var e = SendBirdClient.NotConnected();
            if (e != null) { SendBirdClient.Reply(() => handler?.Invoke(null, e)); return; }
            var me = SendBirdClient.CurrentUserId;
            var all = ChatServer.Channels
                .Where(c => c.Members.Contains(me) && !c.HiddenFor.Contains(me) && (IncludeEmpty || c.Messages.Count > 0))
                .Where(c => userIds == null || (queryType == QueryType.AND ? userIds.All(c.Members.Contains) : userIds.Any(c.Members.Contains)))
                .OrderByDescending(c => c.Messages.Count > 0 ? c.Messages.Last().CreatedAt : c.CreatedAt)
                .ToList();
            var page = all.Skip(offset).Take(Limit).Select(c => new GroupChannel(c)).ToList();
            offset += page.Count;
            HasNext = offset < all.Count;
            SendBirdClient.Reply(() => handler?.Invoke(page, null));
        }
    }

    public class PreviousMessageListQuery
    {
        public delegate void MessageListQueryResult(List<BaseMessage> queryResult, SendBirdException e);

        private readonly ChatServer.ChannelState state;
        private long before = long.MaxValue;

        internal PreviousMessageListQuery(ChatServer.ChannelState state) { this.state = state; }

        public bool HasMore { get; private set; } = true;

        /// <summary>The page of messages older than the last page; newest first when reverse.</summary>
        public void Load(int limit, bool reverse, MessageListQueryResult handler)
        {
            var e = SendBirdClient.NotConnected();
            if (e != null) { SendBirdClient.Reply(() => handler?.Invoke(null, e)); return; }
            var older = state.Messages.Where(m => m.CreatedAt < before).ToList();
            var page = older.Skip(Math.Max(0, older.Count - limit)).ToList();
            if (page.Count > 0) before = page[0].CreatedAt;
            HasMore = older.Count > page.Count;
            if (reverse) page.Reverse();
            SendBirdClient.Reply(() => handler?.Invoke(page, null));
        }
    }
}
