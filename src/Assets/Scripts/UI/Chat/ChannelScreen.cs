using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.ChatService;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Managers;
using Assets.Scripts.UI.Services;
using Assets.Scripts.UI.Utils.Extensions;
using Common;
using Common.Analytics;
using UnityEngine;
using SendBird;
using UnityEngine.UI;
using UniRx;
using AdvancedInputFieldPlugin;
using System;
using DG.Tweening;
using Assets.Scripts.Common.Services;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Enums;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI.Chat
{
    /// <summary>
    /// Chat screen for one group channel. Init must run before any broker event or send, since most
    /// handlers dereference currentChannel without a null check.
    /// </summary>
    public class ChannelScreen : BaseScreen
    {
        // top section
        [Header("Screen Top")]
        [SerializeField] private Text channelHeaderLabel;
        [SerializeField] private Text lastSeanLabel;
        [SerializeField] private UserAvatar avatar;
        [SerializeField] private FullScreenImagePreview imagePreview;


        // typing section
        [Header("Typing section")]
        [SerializeField] private LayoutElement keyboardPlaceholderLayout; // to push away typing section from the bottom of the screen to the top of the keyboard
        [SerializeField] private LayoutElement inputSectionLayout;      // to resize height of input element, based on number of lines
        [SerializeField] private RectTransform inputFieldContentRT;     // used for calculating input field resizing, based on number of lines
        [Space(5), SerializeField] private AdvancedInputField messageInputField;
        [SerializeField] private Text typingStatusLabel;
        [SerializeField] private GameObject sourcesPanel;
        [Space(5), SerializeField] private Button sendButton;
        [SerializeField] private Button galleryButton, cameraButton, openSourcesPanelButton, closeSourcesPanelButton;

        // messages section
        [Header("Messages section")]
        [SerializeField] private RectTransform messagesContainer; //to store message prefabs;
        [SerializeField] private CustomScrollRect messagesScroll; //used for scrolling to the last message when it appears
                                                                  // templates
        [SerializeField] private ChatTextMessage chatTextMessagePrefab;
        [SerializeField] private ChatImageMessage chatImageMessagePrefab;
        [SerializeField] private GameObject spinner;
        
        // private variables
        private int previewLength = 34, maxVisibleTextLines = 4, pageSize = 10;
        private float keyboardHeightWhenVisible;    // caching to avoid calculations overhead
        private float inputFieldContentDefaultHeigh;// used to calclulate typing section height automaticlly
        private float singleTextLineHeight;
        private ChatTextMessage lastChatMessage;
        // when opening chat - we are getting SendBird chat channel object
        private GroupChannel currentChannel;
        private PreviousMessageListQuery messagesQuery;

        private void Start()
        {
            SetupMessagesInputSection();
            
            // attach callbacks
            galleryButton.onClick.AddListener(() =>
            {
                GalleryService.Instance.GetImage().Then(SendImageMessage);
            });
            cameraButton.onClick.AddListener(() =>
            {
                var cameraPermissionResult = NativeCamera.CheckPermission();
                if (cameraPermissionResult != NativeCamera.Permission.Granted)
                {
                    cameraPermissionResult = NativeCamera.RequestPermission();
                }

                if (cameraPermissionResult != NativeCamera.Permission.Granted) return;
                
                NativeCamera.TakePicture(SendImageMessage, 500);
            });
            // when message container children changed, rebuild messagesContainer layout
            // (used to attach CustomHorizontalLayoutGroup to messages. Has to be called manually)
            messagesContainer.OnTransformChildrenChangedAsObservable().ObserveOnMainThread().Subscribe(_ =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(messagesContainer);
            });
            
            // subscribe to event manually to smouthly downscroll to prevent bug of invisible messages
            messagesScroll.OnDragEndHandler += () =>
            {
                // Normalized position goes above 1 only when the user overscrolls past the top, so
                // a pull beyond the oldest loaded message fetches the next older page.
                if (messagesScroll.verticalNormalizedPosition > 1.01f)
                {
                    LoadMessages();
                }
            };

            // These subscriptions end when the screen is destroyed; until then each handler guards
            // on activeInHierarchy and channel URL.
            MessageBroker.Default.Receive<ChatMessageReceived>().Subscribe(args => { OnMessageReceived(args.Channel, args.Message); }).AddTo(this);
            MessageBroker.Default.Receive<ChatMessageDeleted>().Subscribe(args => { OnMessageDeleted(args.Channel, args.MessageId); }).AddTo(this);
            MessageBroker.Default.Receive<ChatTypingStatusUpdated>().Subscribe(args => { OnTypingStatusUpdated(args.Channel as GroupChannel); }).AddTo(this);
            // Read receipt changes reuse the typing handler so the header and typing label refresh
            // together.
            MessageBroker.Default.Receive<ChatReadReceiptUpdated>().Subscribe(args => { OnTypingStatusUpdated(args.Channel as GroupChannel); }).AddTo(this);
            MessageBroker.Default.Receive<ShowSendbirdInAppNotificationMessage>().Subscribe(data =>
            {
                // Only a notification for the channel open on this screen, while it shows,
                // reloads it; a screen left behind does not mark messages read.
                if (!gameObject.activeInHierarchy || !currentChannel.Url.Equals(data.Payload.ChatChannel.Url))
                {
                    return;
                }

                ReloadAllMessages();
            }).AddTo(this);
        }

        private void OnApplicationFocus(bool focus)
        {
            // Reload only when regaining focus while visible, to pick up messages missed while in
            // background.
            if (!focus || !gameObject.activeInHierarchy)
            {
                return;
            }
            
            ReloadAllMessages();
        }

        private void SetupMessagesInputSection()
        {
            // caching of initial height of messages input object
            // required for later calculations of object height
            inputFieldContentDefaultHeigh = inputFieldContentRT.rect.height;
            // as height messages input will change according to numver of input lines, 
            // we have to track height changes to adjust typing input position above the keyboard when its opened;
            inputFieldContentRT.ObserveEveryValueChanged(rt => rt.rect.height).Subscribe(height =>
            {
                // Extra height above the single-line default; the first non-zero change is taken
                // as one line's height.
                var currentHeight = height - inputFieldContentDefaultHeigh;
                // If the first observed value is the default height itself, currentHeight is 0 and
                // stays the line height until a later change.
                if (singleTextLineHeight == 0)
                {
                    singleTextLineHeight = currentHeight;
                }

                // do not process, if current height more, then we decived in the inspector
                if (currentHeight > singleTextLineHeight * maxVisibleTextLines)
                {
                    return;
                }

                // set height to maching view
                inputSectionLayout.preferredHeight = inputSectionLayout.minHeight + currentHeight;
            });
            messageInputField.OnSelectionChanged.AddListener((isSelected) =>
            {
                if (isSelected) currentChannel.StartTyping();
                else currentChannel.EndTyping();
            });
            NativeKeyboardManager.AddKeyboardHeightChangedListener((value) =>
            {
                // The keyboard height in screen pixels is converted once to canvas units. Example:
                // 800px on a 2400px screen with canvas height 1200 and scale 1 gives 400.
                if (keyboardHeightWhenVisible == 0)
                {
                    // scale keyboard size according to resolution and canvas scale
                    var canvas = FindObjectOfType<Canvas>();
                    var k = (float)value / Screen.height;
                    keyboardHeightWhenVisible = k * (canvas.pixelRect.height / canvas.scaleFactor);
                }

                // The cached height is reused for every later non-zero value, so a keyboard that
                // changes height keeps the first size.
                keyboardPlaceholderLayout.preferredHeight = value > 0 ? keyboardHeightWhenVisible : 0;

                // downscroll messages when keyboard appears
                messagesScroll.DOVerticalNormalizedPos(0, 0.1f);
                
            });

            sendButton.OnClickAsObservable().Subscribe(_ =>
            {
                // The text box is cleared only in HandleSendingResult, so a failed send keeps the
                // typed text.
                DoWithConnactionCheck(() =>
                    currentChannel.SendUserMessage(messageInputField.GetText(), HandleSendingResult)
                );
            });
            
            openSourcesPanelButton.OnClickAsObservable().Subscribe(_ => sourcesPanel.SetActive(true));
            closeSourcesPanelButton.OnClickAsObservable().Subscribe(_ => sourcesPanel.SetActive(false));

            messageInputField.ObserveEveryValueChanged(x => x.RenderedText).Subscribe(val => { sendButton.interactable = !string.IsNullOrEmpty(val); });
        }

        private void SendImageMessage(string path)
        {
            DoWithConnactionCheck(() =>
            {
                SBFile file = new SBFile(path);

                // Length is in bytes; 10 MB here is 10 * 1024 * 1024 bytes.
                if (file.Length / 1024f / 1024f > 10f)
                {
                    ToastManager.Instance.ShowToast("File to large. Must be less then <b>10 MB</b>.");
                    return;
                }
                
                currentChannel.SendFileMessage(file, file.FileName, "image", (int) file.Length, string.Empty, HandleSendingResult);
                closeSourcesPanelButton.onClick.Invoke();
            });
        }
        
        /// <summary>
        /// Checks the connection, and on failure checks once more before giving up, so one
        /// transient failure does not drop the action.
        /// </summary>
        private void DoWithConnactionCheck(Action onHasConnection)
        {
            Action<Exception> handler = (error) =>
            {
                ChatService.Instance.CheckConnection().Then(onHasConnection).Catch(e =>
                {
                    print("Can't connect to chat server! Reason:\n" + e.Message);
                });
            };
            
            ChatService.Instance.CheckConnection().Then(onHasConnection).Catch(handler);
        }

        public void Init(GroupChannel channel)
        {
            currentChannel = channel;
            
            DoWithConnactionCheck(() =>
            {
                // The passed channel may be stale, so it is refreshed before the header is filled.
                currentChannel.Refresh(ex =>
                {
                    if (ex != null)
                    {
                        print("Chat Error during channel refresh: " + ex.Message);
                        return;
                    }

                    DisplayChannelInfo();
                });
            });
        }

        private void DisplayChannelInfo()
        {
            User opponent = GetOpponent();

            channelHeaderLabel.text = opponent.Nickname.CutIfGreaterThen(previewLength);

            FillLastSeenLabel(opponent);

            // Up to two characters of the nickname; a shorter one is taken whole.
            avatar.Init(opponent.ProfileUrl, opponent.Nickname.Substring(0, Math.Min(2, opponent.Nickname.Length)));

            // without this channel will not be updated (unread message count carshes)
            currentChannel.SetPushPreference(true, e =>
            {
                if (e == null) return;
                print("CHAT: " + e.Message);
            }); 
        }

        public override void ChangeState(ScreenStates newState, bool isReverse = false)
        {
            // clean all messages;
            messagesContainer.RemoveChildren();
            // invoke repeting hast to set up afrer each state change;
            // it's only possible here to call Base class of  BaseScreen
            CancelInvoke();
            
            // free unused assets
            Resources.UnloadUnusedAssets();
            
            closeSourcesPanelButton.onClick.Invoke(); // close sources panel if opened
            
            base.ChangeState(newState, isReverse);
        }

        protected override void OnNavigationComplete()
        {
            base.OnNavigationComplete();

            // fetch history from sendbird
            ReloadAllMessages();
            
            // update opponent's "last seen at" status while we are in this screen
            this.InvokeRepeatingAction(() =>
            {
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }
                
                currentChannel.Refresh(ex =>
                {
                    if (ex != null)
                    {
                        return;
                    }

                    FillLastSeenLabel(GetOpponent());
                });
            // 5 secounds repeat
            }, 5, 5);
        }

        private void ReloadAllMessages()
        {
            DoWithConnactionCheck(() =>
            {
                spinner.SetActive(true);
                
                // A new query restarts paging from the newest message.
                messagesQuery = currentChannel.CreatePreviousMessageListQuery();
                // remove existing messages
                messagesContainer.RemoveChildren();
                Resources.UnloadUnusedAssets();
                LoadMessages();
            });
        }

        private void LoadMessages()
        {
            spinner.SetActive(true);
            
            // Each page is pageSize messages, older than the previous page, in the order the query
            // returns them.
            messagesQuery.Load(pageSize, true, (messages, e) =>
            {
                if (e != null)
                {
                    // Code to handle the error.
                    print("Can't get messages. Reason: \n" + e.Message);
                }
                else if (messages != null && messages.Any())
                {
                    // display messages;
                    messages.ForEach(m => ShowMessage(m, false, messagesContainer.childCount < pageSize));

                    // setting open channel info
                    currentChannel.MarkAsRead();
                    MessageBroker.Default.Publish(new ChatMarkedAsRead(currentChannel));
                }

                spinner.SetActive(false);
            });
        }

        private User GetOpponent()
        {
            // Assumes a one-to-one channel; First throws if no other member is present.
            return currentChannel.Members.First(x => !x.UserId.Equals(SharedContent.Instance.UserProfile.Id.ToString()));
        }

        private void FillLastSeenLabel(User opponent)
        {
            if (opponent.ConnectionStatus == User.UserConnectionStatus.Offline)
            {
                // fetched from server, so it is in UTC:
                var lastLoginDt = opponent.LastSeenAt.UnixTimeStampToDateTime().ToLocalTime();
                lastSeanLabel.text = string.Format(LocalizationService.Instance.GetTextByKey("Chat_LastSeenAt"),
                    lastLoginDt.IsToday() ? LocalizationService.Instance.GetTextByKey("Today") : string.Format("{0:d MMM}", lastLoginDt),
                    string.Format("{0}:{1}",
                        lastLoginDt.Hour > 9 ? lastLoginDt.Hour.ToString() : "0" + lastLoginDt.Hour,
                        lastLoginDt.Minute > 9 ? lastLoginDt.Minute.ToString() : "0" + lastLoginDt.Minute));
            }
            else
            {
                lastSeanLabel.text = "Online";
            }
        }

        private void ShowMessage(BaseMessage mes, bool shouldPlaceBottom = true, bool shouldScroll = true)
        {
            RectTransform messageRT = null;
                
            // message could be text message, image message or admin message:
            if (mes is UserMessage)
            {
                UserMessage userMessage = (UserMessage)mes;
                messageRT = Instantiate(chatTextMessagePrefab, messagesContainer).Init(userMessage, DeleteMessage);
            }
            else if (mes is AdminMessage) { }
            
            else
            {
                // Anything not user or admin is treated as a file message; only image files are
                // shown.
                FileMessage message = (FileMessage) mes;
                if (message.Type.ToLower().Contains("image"))
                {
                    messageRT = Instantiate(chatImageMessagePrefab, messagesContainer).Init(message, imagePreview.Init, DeleteMessage);
                }
            }

            if (messageRT == null)
            {
                return;
            }

            if (shouldPlaceBottom)
            {
                // Live and sent messages go to the bottom; loaded history goes to the top.
                messageRT.SetAsLastSibling();
            }
            else
            {
                messageRT.SetAsFirstSibling();
            }
                
            if (shouldScroll)
            {
                messagesScroll.DOVerticalNormalizedPos(0, 0.2f);
            }
        }

        private void DeleteMessage(BaseChatMessage message)
        {
            currentChannel.DeleteMessage(message.BaseMessage, ex =>
            {
                if (ex != null)
                {
                    // Handle error.
                    print("CHAT: Can't DELETE message. Reason: \n" + ex.Message);
                    return;
                }
                // update view incase of success
                OnMessageDeleted(currentChannel, message.BaseMessage.MessageId);
            });
        }

        // handler for message delegate
        private void HandleSendingResult(BaseMessage m, SendBirdException e)
        {
            if (e != null)
            {
                // Code to handle the error.
                print("CHAT: Can't SEND message. Reason: \n" + e.Message);
                return;
            }

            messageInputField.SetText(string.Empty, true);
            ShowMessage(m);
        }

        private void OnMessageReceived(BaseChannel channel, BaseMessage message)
        {
            // prevent propogation, if we in other screen now
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // ! NOTE: this channel is not yet updated (wrong unread counts)!!
            // when receive message while in this screen - it will always display unread = 0
            if (!message.ChannelUrl.Equals(currentChannel.Url))
            {
                return;
            }
            
            DisplayChannelInfo();

            currentChannel.MarkAsRead();
            ShowMessage(message);
        }

        private void OnTypingStatusUpdated(GroupChannel channel)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (!channel.Url.Equals(currentChannel.Url))
            {
                return;
            }
            DisplayChannelInfo();
            
            typingStatusLabel.text = string.Empty;
            
            // "ACTUALLY updated channel by SendBird" call is here!
            currentChannel = channel;
            
            channel.TypingMembers.ForEach(u =>
            {
                // Typing texts are appended, so multiple typing members produce concatenated
                // lines.
                typingStatusLabel.text += string.Format(
                    LocalizationService.Instance.GetTextByKey("Chat_Typing"), u.Nickname);
                FillLastSeenLabel(u);
            });
        }

        private void OnMessageDeleted(BaseChannel channel, long msgid)
        {
            // prevent propogation, if we in other screen now
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (!channel.Url.Equals(currentChannel.Url))
            {
                return;
            }
            
            DisplayChannelInfo();
            // Removes every view whose message id matches, so duplicates of one message all go.
            messagesContainer.RemoveChildren<BaseChatMessage>(x => x.BaseMessage.MessageId == msgid);
        }
    }
}
