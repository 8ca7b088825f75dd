/*
 * Lists the celebrity bundles the user has not matched yet. Each time navigation completes it
 * requests all bundles and the matched ones together, then Setup shows the matched-earlier button
 * if any were matched, keeps only unmatched bundles ordered by price, destroys items whose bundle
 * left the list and creates items for new ones. Items are kept between visits in bundleInstances
 * and found again by bundle Id. Taps are passed on through ShowBundleAction and
 * ShowMatchedEarlierBundlesAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Comparers;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class CelebretiesScreen : BaseScreen
    {
#pragma warning disable 0649
        [SerializeField] private CelebretiesBundle bundlePrefab;
        [SerializeField] private Transform bundlesContainer;
        [SerializeField] private Button matchedEarlierButton;
        [SerializeField] private Text zeroBundlesLabel;
        [SerializeField] private GameObject spinner;
#pragma warning restore 0649

        /// <summary>
        /// Spawned bundle items kept between visits; after Setup each one matches a bundle Id in
        /// the current list.
        /// </summary>
        private readonly List<CelebretiesBundle> bundleInstances = new List<CelebretiesBundle>();

        public Action<CelebretiesBundleModel> ShowBundleAction { get; set; }
        public Action<List<CelebretiesBundleModel>> ShowMatchedEarlierBundlesAction { get; set; }

        protected override void OnNavigationComplete()
        {
            spinner.SetActive(true);
            // Each visit starts scrolled to the top (normalized position 1).
            bundlesContainer.parent.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1f;
            Promise<List<CelebretiesBundleModel>>.All(
                APIService.Instance.GetCelebretiesBundles(),
                APIService.Instance.GetMatchedBundles()
            ).Then
            (
                lists =>
                {
                    // The results come in the order the promises were passed: index 0 holds all
                    // bundles, index 1 the matched ones.
                    Setup(lists.ElementAtOrDefault(0), lists.ElementAtOrDefault(1));
                    spinner.SetActive(false);
                }
            ).Catch
            (
                exception =>
                {
                    spinner.SetActive(false);
                    ToastManager.Instance.ShowToast(exception.Message);
                }
            );
        }

        private void Setup(List<CelebretiesBundleModel> allBundles, List<CelebretiesBundleModel> matched)
        {
            matchedEarlierButton.gameObject.SetActive(matched.Any());
            // Cleared before adding so repeated visits leave one handler, bound to this visit's
            // matched list.
            matchedEarlierButton.onClick.RemoveAllListeners();
            matchedEarlierButton.onClick.AddListener(() => ShowMatchedEarlierBundlesAction(matched));
            // Bundles the comparer finds equal to a matched one are dropped, the rest sorted by
            // ascending Price; e.g. prices 5, 2, 8 with the 2 matched leave 5 then 8.
            var current = allBundles.Except(matched, new CelebretiesBundleModelComparer()).OrderBy(x => x.Price).ToList();
            RemoveUselessBundles(current);
            zeroBundlesLabel.gameObject.SetActive(!current.Any());
            foreach (var bundle in current)
            {
                CelebretiesBundle instance;
                // A bundle that already has an item keeps it, moved to the end like a new item, so
                // the on-screen order follows price on every build.
                var existing = bundleInstances.FirstOrDefault(bi => bi.BundleModel.Id == bundle.Id);
                if (existing != null)
                {
                    existing.transform.SetAsLastSibling();
                    continue;
                }
                instance = Instantiate(bundlePrefab, bundlesContainer);
                instance.Init(bundle);
                instance.GetComponent<Button>().onClick.AddListener(() => ShowBundleAction(instance.BundleModel));
                bundleInstances.Add(instance);
            }
        }

        /// <summary>
        /// Items are collected first and removed afterwards, because bundleInstances cannot change
        /// while the foreach walks it.
        /// </summary>
        private void RemoveUselessBundles(List<CelebretiesBundleModel> bundles)
        {
            var removing = new List<CelebretiesBundle>();
            foreach (var instance in bundleInstances)
                if (bundles.FirstOrDefault(b => instance.BundleModel.Id == b.Id) == null)
                    removing.Add(instance);

            foreach (var item in removing)
            {
                bundleInstances.Remove(item);
                Destroy(item.gameObject);
            }
            // Run after the destroys so assets used only by removed items can be freed.
            Resources.UnloadUnusedAssets();
        }
    }
}
