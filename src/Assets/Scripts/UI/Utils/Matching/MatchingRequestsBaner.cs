/*
 * Summarises pending matching requests in a banner. It shows the total count, a badge with the
 * number of new requests only when there are any, up to three avatars, and a click action. Init
 * can run again with fresh data because it resets the badge and the click listener each time.
 */
namespace Assets.Scripts.UI.Utils.Matching {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Scripts.Common.Services.API.Models;
    using UnityEngine;
    using UnityEngine.UI;

    public class MatchingRequestsBaner : MonoBehaviour {
        [SerializeField]
        private UserAvatar[] avatars;

        [SerializeField]
        private Text requestsAmountLabel;

        [SerializeField]
        private Text newRequestsAmountLabel;

        [SerializeField]
        private Button onClickHandler;

        public void Init(List<MatchingRequestModel> requests, Action onClickAction) {
            var newRequestsCount = requests.Count(x => x.IsNew);
            // The badge is hidden first, so a later Init with no new requests clears a badge shown
            // by an earlier call.
            this.newRequestsAmountLabel.transform.parent.gameObject.SetActive(false);

            this.requestsAmountLabel.text = requests.Count.ToString();

            if (newRequestsCount > 0) {
                this.newRequestsAmountLabel.text = newRequestsCount.ToString();
                this.newRequestsAmountLabel.transform.parent.gameObject.SetActive(true);
            }

            // Only the first three requests get avatars. The avatars array needs three entries,
            // and unused slots are hidden.
            for (var i = 0; i < 3; i++) {
                if (requests.Count > i) {
                    var matchingModel = requests[i];
                    var avatar = this.avatars[i];
                    avatar.gameObject.SetActive(true);

                    avatar.Init(matchingModel.Person.AvatarUrl, matchingModel.Person.Initials);
                }
                else {
                    this.avatars[i].gameObject.SetActive(false);
                }
            }

            // Earlier listeners are removed so that repeated Init calls do not make one click fire
            // several actions.
            this.onClickHandler.onClick.RemoveAllListeners();
            this.onClickHandler.onClick.AddListener(onClickAction.Invoke);
        }
    }
}
