/*
 * Popup listing incoming match requests. Init adds one list item per model and wires it to the
 * accept and reject actions. When the caller reports the outcome, OnRequestProceed removes the
 * item on success or lets it take input again on failure. Close hides the popup, clears the items
 * and the list, unloads unused assets and raises OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils.Enums;
using Assets.Scripts.UI.Utils.Extensions;
using Assets.Scripts.UI.Utils.Matching;
using UnityEngine;
using UnityEngine.UI;

public class MatchingRequestsPopup : BaseScreen
{
    [SerializeField] private Text matchingsAmountLabel;
    [SerializeField] private Transform requestsListContainer;
    [SerializeField] private ScrollRect itemsContainerScrollRect;

    [SerializeField] private RequestListItem requestsListItemPrefab;

    public Action ShowInviteFriends { get; set; }
    public Action<long> AcceptMatchRequest { get; set; }
    public Action<long> RejectMatchRequest { get; set; }

    List<MatchingRequestModel> requests = new List<MatchingRequestModel>();

    public event Action OnClose;

    public void Init(List<MatchingRequestModel> requestModels)
    {
        // 1 is the top of a vertical ScrollRect, so each Init starts at the first request.
        itemsContainerScrollRect.verticalNormalizedPosition = 1;

        foreach (var model in requestModels)
        {
            var obj = Instantiate(requestsListItemPrefab, requestsListContainer);
            obj.Init(model);
            // Each item gets a copy of the delegates as they are when it is created. The actions
            // must therefore be set before Init, since later assignments do not reach existing
            // items.
            obj.AcceptRequest = AcceptMatchRequest;
            obj.RejectRequest = RejectMatchRequest;
        }

        requests.AddRange(requestModels);
    }

    public void OnRequestProceed(bool isSuccess, long requestId)
    {
        // First throws if no item has this id, so requestId must belong to a listed request.
        var obj = requestsListContainer.GetComponentsInChildren<RequestListItem>()
                           .First(i => i.RequestModel.Id == requestId);
        
        if (isSuccess)
        {
            requests.Remove(obj.RequestModel);
            DestroyImmediate(obj.gameObject);
        }
        else
        {
            obj.CanvasGroup.blocksRaycasts = true;
        } 
    }

    public void Close()
    {
        ChangeState(ScreenStates.Hidden);
        
        requestsListContainer.RemoveChildren();
        requests.Clear();

        Resources.UnloadUnusedAssets();

        OnClose?.Invoke();
    }

    public void InviteFriends_Click ()
    {
        ShowInviteFriends();
    }
}
