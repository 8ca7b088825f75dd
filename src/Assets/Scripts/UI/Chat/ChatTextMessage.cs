/*
 * Fills a text chat bubble from a SendBird UserMessage, placing it on the left for other senders
 * and on the right for the current user.
 */
using Assets.Scripts.Common;
using SendBird;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Chat
{
    public class ChatTextMessage : BaseChatMessage
    {
        [SerializeField] private Image background;
        [SerializeField] private Text messageLabel;
        [SerializeField] private LayoutGroup parrentLayoutGroup;

        public RectTransform Init(UserMessage userMessage, System.Action<BaseChatMessage> deleteMessage)
        {
            removeButton.onClick.AddListener(() => deleteMessage(this));

            BaseMessage = userMessage;
            messageLabel.text = userMessage.Message;

            // The sender's id is compared with the profile id as a string; only the user's own
            // messages get the long-press remove button.
            var isIncoming = !userMessage.Sender.UserId.Equals(SharedContent.Instance.UserProfile.Id.ToString());
            // ReSharper disable once InvertIf
            if (!isIncoming)
            {
                onLongPress.AddListener(ShowRemoveButton);
            }

            messageLabel.alignment = TextAnchor.MiddleLeft;
            parrentLayoutGroup.childAlignment = isIncoming ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
            // Incoming bubbles get 100 units of right padding, a half-transparent background, and
            // a horizontally mirrored background through the negative x scale.
            parrentLayoutGroup.padding = new RectOffset(isIncoming ? 0 : 100, isIncoming ? 100 : 0, 0, 0);
            background.CrossFadeAlpha(isIncoming ? 0.5f : 1, 0, true);
            background.transform.localScale = new Vector3(isIncoming ? -1 : 1, 1, 1);

            return GetComponent<RectTransform>();
        }
    }
}
