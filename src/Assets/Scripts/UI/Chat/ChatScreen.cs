/*
 * Shows the user's SendBird group channels as ChannelsListItem rows and keeps the list up to date.
 * A refetch runs on chat message, delete, typing, read-receipt and channel-property messages from
 * MessageBroker. One also runs after CheckConnection when the screen is navigated to or the app
 * regains focus. FetchChannels removes rows whose channel is no longer returned, then creates or
 * updates a row for each channel and reorders the list. A channel URL stored as a PlayerPrefs key
 * marks a channel the user hid. Such channels are skipped until a new message in them deletes the
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.ChatService;
using Assets.Scripts.UI.Base;
using SendBird;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Chat
{
    public class ChatScreen : BaseScreen
    {
        [SerializeField] private ChannelsListItem channelsListItem;
        [SerializeField] private RectTransform channelsContainer;
        [SerializeField] private Button createChatButton;
        [SerializeField] private GameObject spinner;
        [SerializeField] private Text dontHaveChatsLabel;

        /// <summary>
        /// The rows currently shown; every create or destroy of a row also adds it to or removes it
        /// from this list.
        /// </summary>
        private readonly List<ChannelsListItem> existsChannels = new List<ChannelsListItem>();

        public Action<GroupChannel> ShowChannelScreen { get; set; }
        public Action ShowFindFriendsScreen { get; set; }

        private void Start()
        {
            spinner.SetActive(false);
            // The delegate is read here, so ShowFindFriendsScreen must be assigned before Start;
            // assigning it later does not change the button.
            createChatButton.onClick.AddListener(ShowFindFriendsScreen.Invoke);

            MessageBroker.Default.Receive<ChatMessageReceived>().Subscribe(args =>
            {
                // A new message un-hides its channel by deleting the hidden marker before the
                // refetch.
                PlayerPrefs.DeleteKey(args.Channel.Url);
                FetchChannels();
            }).AddTo(this);
            // Each subscription ends when the screen is destroyed.
            MessageBroker.Default.Receive<ChatMessageDeleted>().Subscribe(args => FetchChannels()).AddTo(this);
            MessageBroker.Default.Receive<ChatTypingStatusUpdated>().Subscribe(args => FetchChannels()).AddTo(this);
            MessageBroker.Default.Receive<ChatReadReceiptUpdated>().Subscribe(args => FetchChannels()).AddTo(this);
            MessageBroker.Default.Receive<ChatChannelPropertiesChanged>().Subscribe(args => FetchChannels()).AddTo(this);
        }

        private void OnApplicationFocus(bool focus)
        {
            if (focus)
            {
                spinner.SetActive(true);
                // The spinner stays on until the FetchChannels callback turns it off.
                ChatService.Instance.CheckConnection().Then(FetchChannels);
            }
        }

        protected override void OnNavigationComplete()
        {
            dontHaveChatsLabel.gameObject.SetActive(false);
            spinner.SetActive(true);
            base.OnNavigationComplete();
            ChatService.Instance.CheckConnection().Then(FetchChannels);
        }

        private void FetchChannels()
        {
            ChatService.Instance.GetChannelsList(null).Then((List<GroupChannel> channels) =>
            {
                spinner.SetActive(false);

                var urls = channels.Select(x => x.Url).ToList();
                // ToList copies the matches first, so removing from existsChannels inside ForEach
                // does not change the sequence being enumerated.
                existsChannels.Where(x => !urls.Contains(x.Channel.Url)).ToList().ForEach(x =>
                {
                    Destroy(x.gameObject);
                    existsChannels.Remove(x);
                });

                // Rows are created inside Refresh callbacks, so a row whose callback has not yet
                // run is not part of the sort that follows.
                channels.ForEach(ProcessChannel);
                SortExistsInListChannels();
                // Based on the server's list, counted before hidden or single-member channels are
                // filtered out.
                dontHaveChatsLabel.gameObject.SetActive(!channels.Any());
            });
        }

        private void ProcessChannel(GroupChannel chnl)
        {
            // Skips a channel while the screen is inactive, or when its URL is stored as a hidden
            // marker.
            if (!gameObject.activeInHierarchy || PlayerPrefs.HasKey(chnl.Url))
            {
                return;
            }

            chnl.Refresh(ex =>
            {
                if (ex != null)
                {
                    ToastManager.Instance.ShowToast("Chat Error during channel refresh: " + ex.Message);
                    return;
                }

                var existingItem = existsChannels.FirstOrDefault(x => x.Channel.Url.Equals(chnl.Url));
                if (existingItem == null)
                {
                    // A channel with fewer than two members gets no row; if it already has one,
                    // that row is hidden through HideChannel below.
                    if (chnl.MemberCount < 2)
                    {
                        return;
                    }

                    var newItem = Instantiate(channelsListItem, channelsContainer);
                    newItem.Init(chnl, ShowChannelScreen, HideChannel);
                    existsChannels.Add(newItem);
                    return;
                }

                if (chnl.MemberCount < 2)
                {
                    HideChannel(existingItem);
                    return;
                }

                existingItem.UpdateView(chnl);
            });
        }

        private void HideChannel(ChannelsListItem item)
        {
            item.Channel.Hide(ex =>
            {
                if (ex == null)
                {
                    // The stored value is an empty string; only the key's presence matters to the
                    // HasKey check in ProcessChannel.
                    PlayerPrefs.SetString(item.Channel.Url, string.Empty);
                    Destroy(item.gameObject);
                    existsChannels.Remove(item);
                    return;
                }

                ToastManager.Instance.ShowToast(ex.Message);
            });
        }

        private void SortExistsInListChannels()
        {
            // Each row is moved to the top in ascending order, so the last one moved ends up
            // first. The screen therefore shows most unread first, and among equal counts online
            // rows come before offline ones. For example, unread counts 0, 3 and 1 sort to 0, 1, 3
            // and are displayed as 3, 1, 0.
            existsChannels
                .OrderBy(c => c.UnreadMessagesCount)
                .ThenBy(c => c.IsOnline)
                .ToList()
                .ForEach(c => c.transform.SetAsFirstSibling());
        }
    }
}
