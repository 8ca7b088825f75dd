/*
 * Shows synastry details for a list of celebrity matches, selected from a horizontal row of
 * toggles. Init stores the matches and the first index, and OnNavigationComplete builds one toggle
 * per match with its own scroll position. Selecting a toggle scrolls to it, requests details
 * through GetMatchingDetailsWithCelebrety and rebuilds the header, banner, natal map, aspect list
 * and share action. After a drag ends, a 500 ms timer selects the toggle nearest to the scroll
 * position. OnDisable clears all of this, so Init has to be called again before the next visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.Common.Services.API.Models.Responses;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.ScriptableObjects;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using Assets.Scripts.UI.Utils.Matching;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class MatchedCelebsDetailsScreen : Base.BaseScreen
    {
        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private RectTransform celebsContainer;
        [SerializeField] private CustomScrollRect celebsTogglerScrollRect;
        [SerializeField] private NatalMap natalMap;
        [SerializeField] private Text headerText;
        [SerializeField] private SynastryBanner synastryBanner;
        [SerializeField] private RectTransform shareButton;
        [SerializeField] private MatchingAspect aspectPrefab;
        [SerializeField] private CelebToggle celebTogglePrefab;
        [SerializeField] private ToggleGroup celebToggleGroup;
        [SerializeField] private ToggleGroup aspectsToggleGroup;
        [SerializeField] private GameObject spinner;
        [SerializeField] private Button zodiacTouchButton;
        [SerializeField] private Button backButton;
        private List<CelebToggle> celebToggles = new List<CelebToggle>();
        private List<MatchingWithCelebretyModel> matchings = new List<MatchingWithCelebretyModel>();
        private long bundleId;
        /// <summary>
        /// Index of the match selected when the screen opens.
        /// </summary>
        private int celebWichDisplayedFirstIndex;
        /// <summary>The snap after a drag; it ends when the screen is disabled.</summary>
        private IDisposable snapTimer;
        /// <summary>
        /// Receives a match id and a callback that gets the details response for that match.
        /// </summary>
        public Action<long, Action<MatchingDetailsWithCelebretyResponse>> GetMatchingDetailsWithCelebrety { get; set; }

        private void Start()
        {
            backButton.onClick.AddListener(Navigator.Instance.GoBack);
            celebsTogglerScrollRect.OnDragEndHandler += () =>
            {
                snapTimer = Observable.Timer(TimeSpan.FromMilliseconds(500)).ObserveOnMainThread().Subscribe(_ =>
                {
                    celebsTogglerScrollRect.StopMovement();
                    // The search starts from index 0 at position 0 and keeps whichever toggle is
                    // closest. With positions 0, 0.5 and 1 and a scroll position of 0.7, index 1
                    // wins with a distance of 0.2.
                    int positionIndex = 0;
                    float position = 0f;
                    for (int i = 0; i < celebToggles.Count; i++)
                    {
                        if (Mathf.Abs(celebToggles[i].PositionInScroll - celebsTogglerScrollRect.horizontalNormalizedPosition) <
                            Mathf.Abs(position - celebsTogglerScrollRect.horizontalNormalizedPosition))
                        {
                            position = celebToggles[i].PositionInScroll;
                            positionIndex = i;
                        }
                    }

                    ShowFromIndex(positionIndex);
                });
            };
            zodiacTouchButton.onClick.AddListener(() => Application.OpenURL(SharedContent.Instance.UserProfile.TouchOnelinks.BundleMatchingDetailsLink));
        }

        protected override void OnNavigationComplete()
        {
            base.OnNavigationComplete();
            // The details list starts at its top on each visit.
            contentContainer.parent.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1f;
            for (var index = 0; index < matchings.Count; index++)
            {
                // Copied per iteration so that each selection callback keeps its own index.
                var localIndex = index;
                var match = matchings[localIndex];
                var toggle = Instantiate(celebTogglePrefab, celebsContainer);
                // The scroll position is spread evenly over 0 to 1. With 5 celebrities, index 2
                // gets 0.5. A single match sits at 0.
                toggle.Init(match.Person, localIndex, false, celebToggleGroup, matchings.Count > 1 ? Mathf.Clamp01(1f / (matchings.Count - 1) * localIndex) : 0);
                toggle.OnSelected = (avaImage, posInScroll) =>
                {
                    celebsTogglerScrollRect.DOHorizontalNormalizedPos(posInScroll, 0.3f).Play();
                    spinner.SetActive(true);
                    // The spinner stays on until the details callback runs.
                    GetMatchingDetailsWithCelebrety(match.Id, resp =>
                    {
                        spinner.SetActive(false);
                        headerText.text = resp.Details.Synastry.Description;
                        // The avatar passed by the toggle is stored on the person so that the
                        // banner can use it.
                        match.Person.AvatarImage = avaImage;
                        // Aspects from the previously selected match are removed before the new
                        // ones are added.
                        contentContainer.RemoveChildren<MatchingAspect>();
                        // The banner gets a 1-based rank, so the first match is shown as 1.
                        synastryBanner.Init(match, localIndex + 1);
                        natalMap.DrawCoupleMap(resp.Details.Synastry);
                        // Aspects are listed from the highest score down.
                        resp.Details.Synastry.Aspects = resp.Details.Synastry.Aspects.OrderByDescending(x => x.Score).ToList();
                        foreach (var aspect in resp.Details.Synastry.Aspects)
                        {
                            var instance = Instantiate(aspectPrefab, contentContainer);
                            instance.Init(new MatchingAspectModel
                            {
                                AspectTitle = aspect.Title,
                                PercentagesValue = aspect.Score,
                                FirstPlanetImage = SharedContent.Instance.Planets.First(x => x.name == aspect.PlanetOne).image,
                                SecondPlanetImage = SharedContent.Instance.Planets.First(x => x.name == aspect.PlanetTwo).image,
                                Description = aspect.Text,
                            }, aspectsToggleGroup);
                        }

                        // The map animation starts 50 ms later on the main thread, after
                        // DrawCoupleMap above.
                        Observable.Timer(TimeSpan.FromMilliseconds(50)).ObserveOnMainThread().Subscribe(_ =>
                        {
                            natalMap.AnimateMap();
                        });
                        // Moving the share button to the end places it after the newly added
                        // aspects.
                        shareButton.SetAsLastSibling();
                        var btn = shareButton.GetComponent<Button>();
                        // Old listeners are cleared so that a click shares only the latest
                        // response's link.
                        btn.onClick.RemoveAllListeners();
                        btn.onClick.AddListener(() =>
                                                NativeShare.Instance.ShareText(LocalizationService.Instance.GetTextByKey("ShareLink_Subject"),
                                                                               resp.ShareUrl));
                    });
                };
                celebToggles.Add(toggle);
            }

            ShowFromIndex(celebWichDisplayedFirstIndex);
        }

        /// <summary>
        /// Matches are appended, which relies on OnDisable having emptied the list after the
        /// previous visit.
        /// </summary>
        public void Init(List<MatchingWithCelebretyModel> srcMatchings, int index = 0)
        {
            matchings.AddRange(srcMatchings);
            celebWichDisplayedFirstIndex = index;
        }

        private void ShowFromIndex(int index)
        {
            // The match is selected by turning its toggle on, not by calling OnSelected directly.
            celebToggles[index].ToggleInstance.isOn = true;
        }

        private void OnDisable()
        {
            // Stops a pending snap so that it cannot run against the toggles destroyed below.
            snapTimer?.Dispose();
            synastryBanner.Reset();
            natalMap.ResetMap();
            celebToggles.Clear();
            celebsContainer.RemoveChildren();
            contentContainer.RemoveChildren<MatchingAspect>();
            matchings.Clear();
            // Asks Unity to free assets no longer referenced once the toggles and aspects are
            // gone.
            Resources.UnloadUnusedAssets();
        }
    }
}
