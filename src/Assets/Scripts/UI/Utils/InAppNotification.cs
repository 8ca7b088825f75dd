using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.API.Models.PushNotifications;
using Assets.Scripts.UI.Utils.Enums;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// A banner for a push that arrived while the app was open. A tap on an Astro push opens it as
    /// opening the push would, a tap on a chat push opens the chat list; the banner removes itself
    /// after a few seconds.
    /// </summary>
    public class InAppNotification : MonoBehaviour
    {
        [SerializeField] private Text titleLabel;
        [SerializeField] private Text messageLabel;
        [SerializeField] private Button button;
        [SerializeField] private float lifetime = 4;

        public void Init(AstroPushPayload payload)
        {
            titleLabel.text = payload.Title;
            messageLabel.text = payload.Message;
            button.onClick.AddListener(() =>
            {
                // Stored as an opened push, which the Matching tab then opens.
                MessageBroker.Default.Publish(payload);
                MessageBroker.Default.Publish(new DownbarTabClickedMessage(DownbarTabs.Matching));
                Destroy(gameObject);
            });
            Destroy(gameObject, lifetime);
        }

        public void Init(SendbirdPushPayload payload)
        {
            titleLabel.text = payload.Sender != null ? payload.Sender.Name : string.Empty;
            messageLabel.text = payload.Message;
            button.onClick.AddListener(() =>
            {
                MessageBroker.Default.Publish(new DownbarTabClickedMessage(DownbarTabs.Chat));
                Destroy(gameObject);
            });
            Destroy(gameObject, lifetime);
        }
    }
}
