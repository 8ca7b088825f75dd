/*
 * A Unity screen that lists the user's matchings, fetched page by page from the API, and lets them
 * be sorted, filtered by name and removed; it also shows pending matching requests and a banner of
 * celebrity bundles not yet matched. Each navigation resets paging and calls FillMatchings, which
 * replaces or extends the list, re-sorts it and rebuilds the celebrity banner from two parallel
 * bundle requests. While the screen is enabled and focused, FillMatchRequests polls on a repeating
 * timer. TogglePromoSection derives the layout from the list count, the request banner and
 * notmatchedBundles, so it is rerun after each fetch.
 */
namespace Assets.Scripts.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Scripts.Common;
    using Assets.Scripts.Common.Messages;
    using Assets.Scripts.Common.Services.API;
    using Assets.Scripts.Common.Services.API.Helpers;
    using Assets.Scripts.Common.Services.API.Models;
    using Assets.Scripts.Common.Services.API.Models.Comparers;
    using Assets.Scripts.UI.Base;
    using Assets.Scripts.UI.Utils;
    using Assets.Scripts.UI.Utils.Enums;
    using Assets.Scripts.UI.Utils.Extensions;
    using Assets.Scripts.UI.Utils.Matching;

    using RSG;

    using UniRx;

    using UnityEngine;
    using UnityEngine.UI;

    public class MatchingScreen : BaseScreen
    {
        [Space(5f)]
        [Header("Prefabs")]
        [SerializeField] private MatchingListItem matchingListItemPrefab;

        [SerializeField] private CelebretiesBundle celebretiesBannerItemPrefab;
        [SerializeField] private MatchingRequestsPopup matchingRequestsPopup;
        [SerializeField] private Button inviteFriendsButton;
        [SerializeField] private Button zodiacTouchPromoButton;
        [SerializeField] private Button zodiacTouchButton;
        [SerializeField] private GameObject zodiacTouchPromoLabel;
        [SerializeField] private GameObject spinner;
        [SerializeField] private Dropdown sortingTypeDropdown;
        [SerializeField] private MatchingRequestsBaner matchingRequestsBaner;

        [Space(5f)]
        [Header("Search section")]
        [SerializeField] private RectTransform searchSection;

        [SerializeField] private global::AdvancedInputFieldPlugin.AdvancedInputField searchInputField;
        [SerializeField] private GameObject searchIcon;

        [Space(5f)]
        [Header("Containers")]
        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private GameObject promoSection;
        [SerializeField] private ScrollRect celebretiesBannerScrollPromoSection;
        [SerializeField] private ScrollRect celebretiesBannerScroll;
        [SerializeField] private CustomScrollRect rootScroll;

        [SerializeField] private Button celebretiesBannerScrollPromoSectionClickHandler;
        [SerializeField] private Button celebretiesBannerScrollClickHandler;

        /// <summary>
        /// Items in display order; SortItems replaces this list with a new sorted one rather than
        /// reordering it in place.
        /// </summary>
        private List<MatchingListItem> matchingList = new List<MatchingListItem>();
        private List<CelebretiesBundleModel> notmatchedBundles = new List<CelebretiesBundleModel>();
        /// <summary>
        /// Paging cursor taken from the last response; empty means the next fetch starts at the
        /// first page and replaces every item.
        /// </summary>
        private string nextPage = string.Empty;
        /// <summary>
        /// Total reported by the server; until the first response arrives, the large starting value
        /// lets the drag and focus checks request more items.
        /// </summary>
        private int matchingsAtServer = 9999;

        /// <summary>
        /// Polling interval for FillMatchRequests: 15 when the target frame rate is above 10,
        /// otherwise 30.
        /// </summary>
        private int MatchingRequestsFetchRepeatRate => Application.targetFrameRate > 10 ? 15 : 30;
        /// <summary>
        /// True with two or more items, or with one item while the request banner is shown; for
        /// example, one item and no banner still shows the promo layout.
        /// </summary>
        private bool ShouldHidePromo => matchingList.Count > 1 || (matchingList.Count == 1 && matchingRequestsBaner.gameObject.activeInHierarchy);

        public Action ShowFindFriendsScreen { get; set; }
        public Action ShowAddPersonManuallyScreen { get; set; }
        public Action<long, int, bool> ShowMatchingWithPersonScreen { get; set; }

        public Action<long> RemoveMatching { get; set; }

        private void Start()
        {
            rootScroll.OnDragEndHandler += () =>
                {
                    // A vertical position below 0 means the list was dragged past its bottom edge,
                    // so releasing there loads the next page if the server holds more.
                    if (rootScroll.verticalNormalizedPosition < -0.01f && matchingList.Count < matchingsAtServer)
                    {
                        this.FillMatchings();
                    }
                };

            searchInputField.OnValueChanged.AddListener(
                value =>
                {
                    this.searchIcon.SetActive(string.IsNullOrEmpty(value));

                    foreach (var item in this.matchingList)
                    {
                        // Only the typed text is lowercased before the Contains check; an empty
                        // value shows every item again.
                        item.gameObject.SetActive(string.IsNullOrEmpty(value) ||
                            item.UserName.Contains(value.ToLower()));
                    }
                });

            searchInputField.OnSelectionChanged.AddListener(
                selected =>
                {
                    // The icon returns only when the field loses selection while empty.
                    this.searchIcon.SetActive(!selected && string.IsNullOrEmpty(this.searchInputField.GetText()));
                });

            // Undoes the banner callback in FillMatchRequests: input is unblocked and every item
            // is shown again, whatever the current search filter.
            matchingRequestsPopup.OnClose += () =>
                {
                    this.CanvasGroup.blocksRaycasts = true;
                    matchingList.ForEach(m => m.gameObject.SetActive(true));
                };

            // Both banner overlays publish the same message, which switches to the celebrities
            // tab.
            celebretiesBannerScrollClickHandler.onClick.AddListener(() =>
                MessageBroker.Default.Publish(new DownbarTabClickedMessage(DownbarTabs.Celebs)));

            celebretiesBannerScrollPromoSectionClickHandler.onClick.AddListener(() =>
                MessageBroker.Default.Publish(new DownbarTabClickedMessage(DownbarTabs.Celebs)));

            inviteFriendsButton.onClick.AddListener(this.InviteFriends_Click);
            zodiacTouchButton.onClick.AddListener(OpenLink);
            zodiacTouchPromoButton.onClick.AddListener(OpenLink);
        }

        private void OpenLink()
            => Application.OpenURL(SharedContent.Instance.UserProfile.TouchOnelinks.DashboardLink);

        /// <summary>
        /// Leaving the screen clears and hides the search and stops request polling, which OnEnable
        /// restarts.
        /// </summary>
        private void OnDisable()
        {
            this.searchSection.gameObject.SetActive(false);
            this.searchInputField.SetText(string.Empty, false);
            this.CancelInvokeAction(this.FillMatchRequests);
        }

        protected override void OnNavigationComplete()
        {
            nextPage = string.Empty;
            // int.MaxValue keeps the count checks from blocking loads until the response sets the
            // real total.
            matchingsAtServer = int.MaxValue;
            celebretiesBannerScroll.horizontalNormalizedPosition = 0;
            celebretiesBannerScrollPromoSection.horizontalNormalizedPosition = 0;
            StopAllCoroutines();
            TogglePromoSection();
            FillMatchings();
        }

        private void OnApplicationFocus(bool focus)
        {
            if (focus)
            {
                // Regaining focus restarts polling and, if items remain on the server, loads the
                // next page; losing focus stops polling.
                this.InvokeRepeatingAction(this.FillMatchRequests, 5f, MatchingRequestsFetchRepeatRate);
                if (matchingList.Count < matchingsAtServer)
                {
                    this.FillMatchings();
                }
            }
            else
            {
                this.CancelInvokeAction(this.FillMatchRequests);
            }
        }

        private void OnEnable()
        {
            this.InvokeRepeatingAction(this.FillMatchRequests, 5f, MatchingRequestsFetchRepeatRate);
        }

        private void FillMatchRequests()
        {
            // The timer can still fire while the object is inactive, so no request is sent then.
            if (this.gameObject.activeInHierarchy)
            {
                APIService.Instance.GetMatchingRequestsList().Then(requests =>
                {
                    this.matchingRequestsBaner.gameObject.SetActive(requests.Any());

                    if (requests.Any())
                    {
                        // The callback captures this fetch's requests: it blocks input on the
                        // screen, hides the list items and opens the popup with them.
                        matchingRequestsBaner.Init(requests, () =>
                            {
                                this.CanvasGroup.blocksRaycasts = false;
                                matchingList.ForEach(m => m.gameObject.SetActive(false));

                                matchingRequestsPopup.ChangeState(ScreenStates.Visible, false);
                                matchingRequestsPopup.Init(requests);
                            });
                            // The banner goes first, then the search section goes in front of it,
                            // so an open search stays at the top.
                            matchingRequestsBaner.transform.SetAsFirstSibling();
                            this.searchSection.SetAsFirstSibling();
                            
                        }

                    // Banner visibility feeds ShouldHidePromo, so the layout is recomputed after
                    // each poll.
                    TogglePromoSection();
                                
                });
            }
        }

        private void FillMatchings()
        {
            spinner.SetActive(true);
            APIService.Instance.GetMatchingsWithUsers(this.nextPage).Then(resp =>
            {
                matchingsAtServer = resp.Count;
                // nextPage still holds the cursor used for this request, so empty means a
                // first-page load and the old items are destroyed first.
                if (string.IsNullOrEmpty(this.nextPage))
                {
                    matchingList.Clear();
                    contentContainer.RemoveChildren<MatchingListItem>();
                    Resources.UnloadUnusedAssets();
                }

                // A null Next becomes empty, so a later load would restart from page one; the
                // count checks in the drag and focus handlers stop that once everything is loaded.
                this.nextPage = resp.Next ?? string.Empty;

                var storedMatchingsCount = matchingList.Count;
                for (var i = 0; i < resp.Results.Count; i++)
                {
                    // Numbering continues after stored items: with 20 stored, the third result
                    // gets place 23; SortItems then renumbers every item.
                    var place = i + 1 + storedMatchingsCount;
                    var matching = resp.Results[i];
                    var item = Instantiate(matchingListItemPrefab, contentContainer);
                    item.Init(place, matching, true);

                    item.GetComponent<Button>().onClick.AddListener(() => { this.ShowMatchingWithPersonScreen(matching.Id, place, false); });
                    // Removal reports the id through RemoveMatching, drops the item from the list
                    // and destroys it at once.
                    item.RemoveAction = match =>
                    {
                        this.RemoveMatching(match.Id);
                        this.matchingList.Remove(item);
                        DestroyImmediate(item.gameObject);
                    };
                    matchingList.Add(item);
                }

                // The whole list, old and new items, is re-sorted by the dropdown's current
                // choice.
                SortItems(sortingTypeDropdown.value);
                celebretiesBannerScroll.transform.SetAsLastSibling();

                // Both bundle lists are requested together; All resolves them in argument order,
                // so element 0 holds all bundles and element 1 the matched ones.
                Promise<List<CelebretiesBundleModel>>.All(
                    APIService.Instance.GetCelebretiesBundles(),
                    APIService.Instance.GetMatchedBundles())
                    .Then(lists =>
                {
                    var celebsList = lists.ElementAt(0);
                    var matchedList = lists.ElementAt(1);
                    notmatchedBundles.Clear();
                    // Except keeps the distinct bundles that the comparer finds in no matched
                    // bundle.
                    notmatchedBundles.AddRange(celebsList.Except(matchedList, new CelebretiesBundleModelComparer()).ToList());
                    FillCelebsBanner();
                }).Catch(exception =>
                {
                    ToastManager.Instance.ShowToast(exception.Message);
                });
                // Runs without waiting for the bundle requests, so banner visibility here uses the
                // previous notmatchedBundles; FillCelebsBanner later shows or hides its own
                // container.
                TogglePromoSection();
                spinner.SetActive(false);
            })
            // The error itself reaches the user as a toast through APIService.ErrorCatched.
            .Catch(e => spinner.SetActive(false));
        }

        private void TogglePromoSection()
        {
            // The promo layout and the list layout are complementary: exactly one set of these
            // objects is active for a given ShouldHidePromo.
            this.promoSection.SetActive(!ShouldHidePromo);
            this.celebretiesBannerScrollPromoSection.gameObject
                .SetActive(!ShouldHidePromo && notmatchedBundles.Any());

            this.inviteFriendsButton.gameObject.SetActive(ShouldHidePromo);
            this.zodiacTouchButton.gameObject.SetActive(ShouldHidePromo);

            this.celebretiesBannerScroll.gameObject
                .SetActive(ShouldHidePromo && notmatchedBundles.Any());

            // The label appears only with no items and no request banner.
            this.zodiacTouchPromoLabel.SetActive(matchingList.Count == 0 && !matchingRequestsBaner.gameObject.activeInHierarchy);
        }

        private void FillCelebsBanner()
        {
            // The container follows the current layout; the other layout's banner items are left
            // untouched.
            var container = ShouldHidePromo ? celebretiesBannerScroll.content : celebretiesBannerScrollPromoSection.content;
            var exists = container.GetComponentsInChildren<CelebretiesBundle>();

            // Existing banner items whose bundle is no longer unmatched are destroyed first.
            RemoveUselessBundles(notmatchedBundles, exists);
            if (!notmatchedBundles.Any())
            {
                // The container's grandparent is toggled as the whole banner when no bundle
                // remains.
                container.parent.parent.gameObject.SetActive(false);
            }
            else
            {
                container.parent.parent.gameObject.SetActive(true);
                // Only bundles without an existing item are instantiated, so current items keep
                // their places and new ones are appended in ascending price order.
                var sorted = notmatchedBundles.OrderBy(x => x.Price).ToList();
                foreach (var bundle in sorted)
                {
                    if (exists.FirstOrDefault(bi => bi.BundleModel.Id == bundle.Id) == null)
                    {
                        Instantiate(celebretiesBannerItemPrefab, container).Init(bundle);
                    }
                }
            }
            // The click overlays are moved last so they sit above the bundle items and catch taps
            // over them.
            celebretiesBannerScrollPromoSectionClickHandler.transform.SetAsLastSibling();
            celebretiesBannerScrollClickHandler.transform.SetAsLastSibling();
        }

        public void Plus_Click()
        {
            this.ShowAddPersonManuallyScreen();
        }

        public void InviteFriends_Click()
        {
            this.ShowFindFriendsScreen();
        }

        public void ToggleSearchInputField()
        {
            // Search can be toggled only in the list layout.
            if (ShouldHidePromo)
            {
                this.searchSection.gameObject.SetActive(!this.searchSection.gameObject.activeInHierarchy);

                if (this.searchSection.gameObject.activeInHierarchy)
                {
                    this.searchSection.SetAsFirstSibling();
                }
            }
        }

        public void SortItems(int sortType)
        {
            // 0 sorts by score and 1 by creation time, both descending; any other value keeps the
            // order but still repositions the banners.
            switch (sortType)
            {
                // Sort by score
                case 0:
                    this.matchingList = this.matchingList.OrderByDescending(x => x.Score).ToList();
                    this.UpdateItemsPositionsInList();
                    break;

                // Sort by date
                case 1:
                    this.matchingList = this.matchingList.OrderByDescending(x => x.CreatedAt).ToList();
                    this.UpdateItemsPositionsInList();
                    break;
            }

            // Reordering items moves them after the banners, so the celebrity banner is put back
            // at the bottom and the request banner at the top.
            this.celebretiesBannerScroll.transform.SetAsLastSibling();
            this.matchingRequestsBaner.transform.SetAsFirstSibling();
        }

        private void UpdateItemsPositionsInList()
        {
            for (var i = 0; i < this.matchingList.Count; i++)
            {
                // Moving each item last in list order rebuilds the sibling order to match the
                // list, and places are renumbered from 1.
                this.matchingList[i].transform.SetAsLastSibling();
                this.matchingList[i].UpdatedPlaceNumber(i + 1);
            }
        }

        /// <summary>
        /// Destroys every instantiated bundle item whose id is not found in the given list of
        /// models.
        /// </summary>
        private void RemoveUselessBundles(List<CelebretiesBundleModel> bundles, CelebretiesBundle[] exists)
        {
            var useless = new List<CelebretiesBundle>();
            foreach (var instance in exists)
            {
                if (bundles.FirstOrDefault(b => instance.BundleModel.Id == b.Id) == null)
                {
                    useless.Add(instance);
                }
            }

            foreach (var bundle in useless)
            {
                DestroyImmediate(bundle.gameObject);
            }
            // Called after the destroys so assets used only by the removed items can be released.
            Resources.UnloadUnusedAssets();
        }

    }
}
