/*
 * Shows one row of the chat channel list for a SendBird group channel: the other member's avatar,
 * nickname and online dot, a preview and time of the last message, sent or read markers for the
 * user's own last message, and an unread badge. Init first calls UpdateView, then wires the row's
 * click, remove and swipe listeners. UpdateView can be called again later to refresh the same row
 * from an updated channel object. A left swipe slides the row sideways to reveal the remove
 * button; a right swipe or the next UpdateView puts it back.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using DG.Tweening;
using SendBird;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Chat
{
    [RequireComponent(typeof(Button))]
    public class ChannelsListItem : MonoBehaviour
    {
        [SerializeField] private RectTransform rootTransform;
        [SerializeField] private Text channelNameLabel;
        [SerializeField] private Text LastMessageDatetimeLabel;
        [SerializeField] private Text LastMessageLabel;
        [SerializeField] private UserAvatar userAvatar;
        [SerializeField] private GameObject badge;      // unread messages counter
        [SerializeField] private Text badgeLabel;
        [SerializeField] private Button clickHandler;
        [SerializeField] private GameObject receivedMarker, readMarker;
        [SerializeField] private Button removeChatButton;
        [SerializeField] private TouchGesture swipeRecognizer;
        [SerializeField] private Image onlineIndicator;


        /// <summary>
        /// Maximum characters kept by CutIfGreaterThen for both the nickname and the last message
        /// preview.
        /// </summary>
        private int textPreviewLength = 34;
        /// <summary>
        /// Subtracted from both horizontal anchors on a left swipe, so the default anchors 0 and 1
        /// become -0.225 and 0.775 and the row moves left by 22.5% of its parent's width.
        /// </summary>
        private float moveOffset = 0.225f;          // anchor offset to place swipe button out of view
        
        // opponent user
        private User opponent;
        // channel instance
        private GroupChannel channel;
        public GroupChannel Channel
        {
            get => channel;
        }
        public bool IsOnline { get; private set; }
         public int UnreadMessagesCount { get; private set; }
        
        public void Init(GroupChannel chnl, Action<GroupChannel> onClickHandler, Action<ChannelsListItem> onRemoveChatClickHandler)
        {
            UpdateView(chnl);
            
            clickHandler.onClick.AddListener(() =>
            {
                // Uses the field rather than the Init argument, so after a later UpdateView a
                // click reports the newest channel object.
                onClickHandler(channel);
            });
            removeChatButton.onClick.AddListener(() =>
            {
                onRemoveChatClickHandler(this);
            });
            
            // use UI element for displaying "delete" button;
            swipeRecognizer.onLeftSwipe.AddListener(() =>
            {
                // A negative anchorMin.x means the row is already slid open, so a second left
                // swipe does not push it further.
                if (rootTransform.anchorMin.x < 0)
                {
                    return;
                }

                // Both anchor tweens run together over 0.1 s; y stays at 0 and 1 so the row keeps
                // its full height while sliding.
                DOTween.Sequence().Append(rootTransform.DOAnchorMin(new Vector2(rootTransform.anchorMin.x - moveOffset, 0), 0.1f))
                    .Join(rootTransform.DOAnchorMax(new Vector2(rootTransform.anchorMax.x - moveOffset, 1), 0.1f)).Play();
            });
            
            swipeRecognizer.onRightSwipe.AddListener(() =>
            {
                // Only a slid row moves back: -0.225 plus 0.225 returns the anchors to 0 and 1.
                if (rootTransform.anchorMin.x >= 0)
                {
                    return;
                }

                DOTween.Sequence().Append(rootTransform.DOAnchorMin(new Vector2(rootTransform.anchorMin.x + moveOffset, 0), 0.1f))
                    .Join(rootTransform.DOAnchorMax(new Vector2(rootTransform.anchorMax.x + moveOffset, 1), 0.1f)).Play();
            });
        }

        public void UpdateView(GroupChannel chnl)
        {
            channel = chnl;
            // The opponent is the first member whose id differs from the current profile id; with
            // no such member First throws.
            opponent = channel.Members.First(x => !x.UserId.Equals(SharedContent.Instance.UserProfile.Id.ToString()));
            
            // Avatar initials are up to two characters of the nickname, so a one-letter nickname
            // is used whole.
            userAvatar.Init(opponent.ProfileUrl, opponent.Nickname.Substring(0, Math.Min(2, opponent.Nickname.Length)));
            
            IsOnline = opponent.ConnectionStatus == User.UserConnectionStatus.Online;
            onlineIndicator.color = IsOnline ? Color.green : Color.white;
            channelNameLabel.text = opponent.Nickname.CutIfGreaterThen(textPreviewLength);
            
            if (channel.IsTyping())
            {
                // While the opponent types, the preview shows the typing text with an empty name,
                // and ProcessLastMessage is skipped, so the time label and markers keep their
                // earlier values.
                LastMessageLabel.text = string.Format(LocalizationService.Instance.GetTextByKey("Chat_Typing"), "");
            }
            else
            { 
                ProcessLastMessage();
            }

            UnreadMessagesCount = channel.UnreadMessageCount;
            // enable badge only if there is unread messages
            badge.SetActive(UnreadMessagesCount > 0);
            // Follows the badge's own state, so a row updated while inactive still gets its count.
            badgeLabel.text = badge.activeSelf ? UnreadMessagesCount + "" : string.Empty;
            
            // Resetting the anchors to full stretch snaps a swiped-open row shut without
            // animation.
            rootTransform.anchorMin = Vector2.zero;
            rootTransform.anchorMax = Vector2.one;
        }

        /// <summary>
        /// Refresh view for last message:
        /// 1. text - image label or text preview
        /// 2. datetime of message
        /// 3. IF LAST MESSAGE IS MINE - show marker if it is delivered and readed
        /// </summary>
        private void ProcessLastMessage()
        {
            if(channel.LastMessage == null)
            {
                // With no last message the preview, time and markers are left as they were.
                return;
            }

            if (channel.LastMessage is UserMessage)
            {
                UserMessage userMessage = (UserMessage) channel.LastMessage;
                string lastMessageText = string.Empty;
                if (LastMessageIsMine(userMessage))
                {
                    lastMessageText = string.Format("{0}: {1}", LocalizationService.Instance.GetTextByKey("You"), userMessage.Message);
                    // Exactly one marker shows, chosen by the read receipt count: above zero shows
                    // receivedMarker, zero shows readMarker.
                    receivedMarker.SetActive(channel.GetReadReceipt(channel.LastMessage) > 0);
                    readMarker.SetActive(channel.GetReadReceipt(channel.LastMessage) == 0);
                }
                else
                {
                    lastMessageText = userMessage.Message;
                    readMarker.SetActive(false);
                    receivedMarker.SetActive(false);
                }
                    
                LastMessageLabel.text = lastMessageText.CutIfGreaterThen(textPreviewLength);
            }
            // image files
            else if (channel.LastMessage is FileMessage)
            {
                // Every file message is previewed as italic "Image" whatever its type; other
                // kinds, such as admin messages, leave the text unchanged but still update the
                // time.
                LastMessageLabel.text = "<i>Image</i>";
            }

            var dtm = channel.LastMessage.CreatedAt.UnixTimeStampToDateTime().ToLocalTime();

            // Messages from today show a zero-padded hour and minute, so 9:05 becomes "09:05";
            // older ones show day and short month, such as "5 Mar".
            LastMessageDatetimeLabel.text = dtm.IsToday() ?
                string.Format("{0}:{1}",
                    dtm.Hour > 9 ? dtm.Hour.ToString() : "0" + dtm.Hour,
                    dtm.Minute > 9 ? dtm.Minute.ToString() : "0" + dtm.Minute)
                : string.Format("{0:d MMM}", dtm);
        }

        private bool LastMessageIsMine(UserMessage userMessage)
        {
            // Compares the sender id with the current profile id turned into a string.
            return userMessage.Sender.UserId.Equals(SharedContent.Instance.UserProfile.Id.ToString());
        }
    }
}
