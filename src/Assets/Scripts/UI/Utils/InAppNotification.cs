using Assets.Scripts.Common.Services.API.Models.PushNotifications;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// A banner for a push that arrived while the app was open. A tap on an Astro push hands it on,
    /// as opening the push would; the banner removes itself after a few seconds.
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
                MessageBroker.Default.Publish(payload);
                Destroy(gameObject);
            });
            Destroy(gameObject, lifetime);
        }

        public void Init(SendbirdPushPayload payload)
        {
            titleLabel.text = payload.Sender != null ? payload.Sender.Name : string.Empty;
            messageLabel.text = payload.Message;
            button.onClick.AddListener(() => Destroy(gameObject));
            Destroy(gameObject, lifetime);
        }
    }
}
