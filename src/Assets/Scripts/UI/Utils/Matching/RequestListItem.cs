using System;
using Assets.Scripts.Common.Services.API.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils.Matching
{
    /// <summary>
    /// One incoming match request. A tap on accept or reject blocks input until the popup hears the
    /// result.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class RequestListItem : MonoBehaviour
    {
        [SerializeField] private UserAvatar avatar;
        [SerializeField] private Text nameLabel;
        [SerializeField] private Button acceptButton;
        [SerializeField] private Button rejectButton;

        public Action<long> AcceptRequest { get; set; }
        public Action<long> RejectRequest { get; set; }
        public MatchingRequestModel RequestModel { get; private set; }
        public CanvasGroup CanvasGroup => GetComponent<CanvasGroup>();

        public void Init(MatchingRequestModel model)
        {
            RequestModel = model;
            nameLabel.text = model.Person.FullName;
            avatar.Init(model.Person.AvatarUrl, model.Person.Initials);

            acceptButton.onClick.AddListener(() => Proceed(AcceptRequest));
            rejectButton.onClick.AddListener(() => Proceed(RejectRequest));
        }

        private void Proceed(Action<long> action)
        {
            CanvasGroup.blocksRaycasts = false;
            action?.Invoke(RequestModel.Id);
        }
    }
}
