/*
 * Keeps a set of bundle items in step with the list handed to Init. Init only stores a copy of the
 * models, and the rebuild happens once navigation finishes. At that point, instances whose bundle
 * id is missing from the list are destroyed, and each model without an instance gets a new one.
 * Existing instances are reused, so new ones land after them, and tapping an instance passes its
 * model to ShowBundleAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class MatchedEarlierCelebretiesScreen : BaseScreen
    {
        [SerializeField]
        private CelebretiesBundle bundlePrefab;

        [SerializeField]
        private RectTransform bundlesContainer;

        public Action<CelebretiesBundleModel> ShowBundleAction { get; set; }

        /// <summary>
        /// Holds one instance per bundle id; instances are matched to models by Id, not by
        /// reference.
        /// </summary>
        private readonly List<CelebretiesBundle> bundleInstances = new List<CelebretiesBundle>();
        private List<CelebretiesBundleModel> bundles = new List<CelebretiesBundleModel>();

        protected override void OnNavigationComplete()
        {
            //move scroll view to top position
            bundlesContainer.parent.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;

            //first delete all irrelevant bundle instances no matter what
            RemoveUselessBundles(bundles);

            //add new ones
            foreach (var bundle in bundles)
            {
                // Each new instance is added to bundleInstances inside this loop, so a duplicate
                // id in bundles yields only one instance.
                if (bundleInstances.FirstOrDefault(bi => bi.BundleModel.Id == bundle.Id) == null) //doesnt exists
                {
                    var instance = Instantiate(bundlePrefab, bundlesContainer);
                    instance.Init(bundle);

                    instance.GetComponent<Button>().onClick.AddListener(() => ShowBundleAction(instance.BundleModel));
                    bundleInstances.Add(instance);
                }
            }
        }

        private void RemoveUselessBundles(List<CelebretiesBundleModel> allBundles)
        {
            // Instances are gathered first and removed afterwards, because removing from
            // bundleInstances while enumerating it would throw.
            var uselessBundleInstances = new List<CelebretiesBundle>();

            foreach (var instance in bundleInstances)
            {
                if (allBundles.FirstOrDefault(b => instance.BundleModel.Id == b.Id) == null) //became irrelevant for account
                    uselessBundleInstances.Add(instance);
            }

            foreach (var bundleInstance in uselessBundleInstances)
            {
                bundleInstances.Remove(bundleInstance);
                Destroy(bundleInstance.gameObject);
            }

            Resources.UnloadUnusedAssets();
        }

        public void Init(List<CelebretiesBundleModel> matched)
        {
            // Copying the list keeps later changes to the caller's list from affecting bundles.
            bundles.Clear();
            bundles.AddRange(matched);
        }
    }
}
