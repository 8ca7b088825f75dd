/*
 * Shows one image message in the chat. Incoming images are aligned left and the user's own images
 * right, and only own images get a long-press that reveals the remove button. A tap passes the
 * loaded texture to the full-screen callback, and the remove button passes this item to the delete
 * callback. Init returns the RectTransform so the screen can place it first or last, while the
 * texture loads asynchronously and SetupImage fits the aspect ratio.
 */
using System;
using System.Net.Http;
using AdvancedInputFieldPlugin;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services;
using Assets.Scripts.UI.Managers;
using Assets.Scripts.UI.Utils;
using Common;
using Common.Enums;
using Common.Messages;
using Common.Services.TrackingService;
using SendBird;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Chat
{
    public class ChatImageMessage : BaseChatMessage
    {
        [SerializeField] private RawImage image;
        [SerializeField] private LayoutGroup parrentLayoutGroup;
        
        // return RectTransform for messages placing control in the ChatScreen
        public RectTransform Init(FileMessage message, System.Action<Texture> showFullScreen, System.Action<BaseChatMessage> deleteMessage)
        {
            onClick.AddListener(() => showFullScreen(image.texture));
            removeButton.onClick.AddListener(() => deleteMessage(this));
            // Stored so the channel screen can later find and remove this item by its MessageId.
            BaseMessage = message;

            bool isIncomingImage = !message.Sender.UserId.Equals(SharedContent.Instance.UserProfile.Id.ToString());
            // attach context menu if image is mine (lond press)
            if (!isIncomingImage)
            {
                onLongPress.AddListener(ShowRemoveButton);
            }
            // update UI aligmment
            parrentLayoutGroup.childAlignment = isIncomingImage ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
                
            // Cleared so the view stays empty until the download resolves.
            image.texture = null;
            
            Resources.UnloadUnusedAssets();
            ImageService.GetImage(message.Url).Then(t =>
            {
                SetupImage(t);
            });
                

			return GetComponent<RectTransform>();
		}

        private void SetupImage(Texture2D tex)
        {
            // Width over height as a float, so an 800x600 texture gives 1.333.
            image.GetComponent<AspectRatioFitter>().aspectRatio = tex.width / (float)tex.height;
            image.texture = tex;
        }
	}
}
