/*
 * Shows a chat message's remove button for a short time, and only while the message is under 30
 * seconds old, then hides it through a delayed InvokeAction call.
 */
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using SendBird;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Chat
{
    public abstract class BaseChatMessage : LongPressHandler
    {
        public BaseMessage BaseMessage { get; protected set; }

        [SerializeField] protected Button removeButton;

        protected void ShowRemoveButton()
        {
            // CreatedAt is a Unix timestamp, converted to local time so that it can be compared
            // with DateTime.Now.
            TimeSpan oldness = DateTime.Now - BaseMessage.CreatedAt.UnixTimeStampToDateTime().ToLocalTime();

            if (removeButton == null || oldness.TotalSeconds > 30) return;

            removeButton.gameObject.SetActive(true);
            this.InvokeAction(() => removeButton.gameObject.SetActive(false), 5);
        }
    }
}
