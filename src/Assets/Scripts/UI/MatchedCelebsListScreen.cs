/*
 * Shows the matchings of one celebrity bundle as a list that loads in batches. Init fills
 * Matchings from the shared cache or, when the cache holds none for the bundle, from an API
 * request. After navigation the Spawner coroutine waits out that request and instantiates up to
 * ten list items per batch. Dragging past the bottom starts another batch, and the number of
 * spawned items compared with Matchings decides both whether more remain and where the next batch
 * begins. Init relies on Start having created Matchings, and disabling the screen stops batches
 * and destroys the spawned items.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using Assets.Scripts.UI.Utils.Matching;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.UI
{
    public class MatchedCelebsListScreen : BaseScreen
    {
        [SerializeField]
        private RectTransform container;

        [SerializeField]
        private Text personsAmountLabel;

        [SerializeField]
        private Text titleLabel;

        [SerializeField]
        private RawImage headerImage;

        [SerializeField]
        private MatchingListItem itemPrefab;

        [SerializeField]
        private GameObject spinner;

        [SerializeField]
        private CustomScrollRect matchingsScroll;

        [SerializeField]
        private Text scrollLabel;

        /// <summary>
        /// Set for each bundle by Init; a null or empty value makes Share_Click show a toast
        /// instead of sharing.
        /// </summary>
        private string shareLink;
        /// <summary>True while the bundle's matchings are being fetched.</summary>
        private bool loadingMatchings;

        /// <summary>
        /// Matchings of the current bundle in display order; a spawned item's 1-based place minus
        /// one indexes into this list.
        /// </summary>
        public List<MatchingWithCelebretyModel> Matchings { get; private set; }

        /// <summary>
        /// Receives the zero-based index of the tapped item together with the whole Matchings list.
        /// </summary>
        public Action<int, List<MatchingWithCelebretyModel>> ShowMatchedCelebsDetailsScreen { get; set; }

        private void Start()
        {
            Matchings = new List<MatchingWithCelebretyModel>();

            matchingsScroll.OnDragEndHandler += () =>
            {
                // A negative vertical position means the list was dragged past its bottom edge;
                // load more only if some matchings are still unspawned and no load is showing its
                // spinner.
                if (matchingsScroll.verticalNormalizedPosition < -0.01f && container.CountChildren<MatchingListItem>() < Matchings.Count && !spinner.activeSelf)
                {
                    spinner.SetActive(true);
                    StartCoroutine(Spawner());
                }
            };

            scrollLabel.text = LocalizationService.Instance.GetTextByKey("Scroll_LoadMore");
        }

        public void Init(CelebretiesBundleModel bundleModel)
        {
            // The spinner stays on until Spawner has waited out any fetch, and while it is on the
            // drag handler will not start a second Spawner.
            spinner.SetActive(true);

            Matchings.Clear();

            shareLink = bundleModel.ShareUrl;
            personsAmountLabel.text = bundleModel.CelebretiesIds.Count + " " + LocalizationService.Instance.GetTextByKey("Persons");
            titleLabel.text = bundleModel.Name;

            ImageService.GetImage(bundleModel.ImageUrl).Then(cachedImage => headerImage.texture = cachedImage);

            // When the cache already holds matchings for this bundle they are shown from the cache
            // alone, with no request.
            Matchings.AddRange(SharedContent.Instance.MatchingWithCelebretyModels.Where(x => x.BundleId == bundleModel.Id).ToList());

            if (!Matchings.Any())
            {
                loadingMatchings = true;
                APIService.Instance.GetMatchingsForBundle(bundleModel.Id)
                     .Then(res =>
                     {
                         Matchings.AddRange(res);

                         // The fetched results also go into the shared cache, on the main thread
                         // like every read of it, so reopening this bundle skips the request.
                         SharedContent.Instance.MatchingWithCelebretyModels.AddRange(res);
                         loadingMatchings = false;
                     })
                     .Catch(e => loadingMatchings = false);
            }
        }

        protected override void OnNavigationComplete()
        {
            scrollLabel.gameObject.SetActive(false);
            StartCoroutine(Spawner());
        }

        private IEnumerator Spawner()
        {
            spinner.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            var waitBeforeNextSpawn = new WaitForSeconds(0.15f);

            // Waits for the fetch; a bundle with no matchings, or a failed fetch, spawns nothing.
            while (loadingMatchings) yield return waitBeforeNextSpawn;

            spinner.SetActive(false);

            // The offset treats one child of the container as a non-item: with 10 items spawned,
            // childCount is 11, so the items at indexes 10 to 19 are taken next, and a final batch
            // may hold fewer than ten.
            var items = Matchings.Skip(container.childCount - 1).Take(10).ToList();

            foreach (var matchingItem in items)
            {
                var item = Instantiate(itemPrefab, container);

                // Counted after Instantiate, so the place is 1-based and the first item in the
                // list gets 1.
                var currentPlace = container.CountChildren<MatchingListItem>();

                item.Init(currentPlace, matchingItem);

                // currentPlace is declared inside the loop, so each button captures its own value,
                // and subtracting one turns it back into that item's index in Matchings.
                item.GetComponent<Button>().onClick.AddListener(() => ShowMatchedCelebsDetailsScreen.Invoke(currentPlace - 1, Matchings));
            }

            //show scroll label
            scrollLabel.gameObject.SetActive(Matchings.Any() && container.CountChildren<MatchingListItem>() < Matchings.Count);
            // Moves the label after the items that were just added.
            scrollLabel.rectTransform.SetAsLastSibling();
        }

        public void Share_Click()
        {
            if (string.IsNullOrEmpty(shareLink))
            {
                ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("MatchedCelebsList_NothingShareMessage"));
                return;
            }

            NativeShare.Instance.ShareText(
                LocalizationService.Instance.GetTextByKey("ShareLink_Subject"),
                shareLink);
        }

        private void OnDisable()
        {
            // Stopping coroutines first keeps a pending Spawner from adding items to the container
            // after it has been emptied.
            StopAllCoroutines();

            container.RemoveChildren<MatchingListItem>();

            // Lets Unity release assets that no object references any longer.
            Resources.UnloadUnusedAssets();
        }
    }
}
