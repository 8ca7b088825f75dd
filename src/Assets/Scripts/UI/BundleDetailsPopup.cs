using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using Assets.Scripts.UI.Utils.Enums;
using DG.Tweening;
using RSG;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Popup listing the members of one bundle. Members are added ten at a time, and "match all"
    /// uses only the items that have been spawned so far.
    /// </summary>
    public class BundleDetailsPopup : BaseScreen
    {
#pragma warning disable 0649
        [SerializeField] private CelebretiesBundle bundle;
        [SerializeField] private CelebrityInBundleItem celebrityInBundleItemPrefab;
        [SerializeField] private RectTransform itemsContainer;
        [SerializeField] private CustomScrollRect itemsContainerScrollRect;
        [SerializeField] private Text matchButtonLabel;
        [SerializeField] private GameObject spinner;
        [SerializeField] private Text scrollLabel;
#pragma warning restore 0649

        /// <summary>
        /// All members of the bundle. The spawned items in itemsContainer are always a prefix of
        /// this list, so their count is the index of the next one to show.
        /// </summary>
        private readonly List<PersonModel> celebreties = new List<PersonModel>();

        private Sequence spawnSequence;

        public Action<CelebretiesBundleModel, List<PersonModel>> MakeMatchingWithAllBundle { get; set; }

        private void Start()
        {
            itemsContainerScrollRect.OnDragEndHandler += () =>
            {
                // Pulling past the bottom gives a normalized position below zero. Nothing loads
                // while every member already has an item, or while the spinner shows a load.
                if (itemsContainerScrollRect.verticalNormalizedPosition < -0.01f && itemsContainer.CountChildren<CelebrityInBundleItem>() < celebreties.Count && !spinner.activeSelf)
                {
                    spinner.SetActive(true);
                    ShowCelebreties();
                }
            };
            scrollLabel.text = LocalizationService.Instance.GetTextByKey("Scroll_LoadMore");
        }

        public void Init(CelebretiesBundleModel bundleModel)
        {
            spinner.SetActive(true);
            bundle.Init(bundleModel);
            scrollLabel.gameObject.SetActive(false);
        }

        public override void ChangeState(ScreenStates newState, bool isReverse = false)
        {
            if (newState == ScreenStates.Visible)
            {
                // Cached members are reused, so reopening the same bundle makes no request.
                if (SharedContent.Instance.CelebretiesInBundles.ContainsKey(bundle.BundleModel.Id))
                {
                    celebreties.AddRange(SharedContent.Instance.CelebretiesInBundles[bundle.BundleModel.Id]);
                    ShowCelebreties();
                }
                else
                {
                    APIService.Instance.GetCelebretiesList(bundle.BundleModel.Id)
                        .Then
                        (
                            celebs =>
                            {
                                // Another request for this bundle (the popup was reopened while
                                // both ran) may have filled the cache and shown the members
                                // already; this answer then adds nothing.
                                if (SharedContent.Instance.CelebretiesInBundles.ContainsKey(bundle.BundleModel.Id))
                                    return;
                                SharedContent.Instance.CelebretiesInBundles.Add(bundle.BundleModel.Id, celebs);
                                // An answer that comes after the popup was closed is only cached.
                                if (CurrentState != ScreenStates.Visible)
                                    return;
                                celebreties.AddRange(celebs);
                                ShowCelebreties();
                            }
                        ).Catch
                        (
                            e =>
                            {
                                print("Error! " + e.Message);
                                spinner.SetActive(false);
                            }
                        );
                }
            }
            else
            {
                // Clearing on hide lets the next Visible state start from an empty list. Without
                // it, AddRange would duplicate every member.
                celebreties.Clear();
                itemsContainer.RemoveChildren<CelebrityInBundleItem>();
                Resources.UnloadUnusedAssets();
            }

            base.ChangeState(newState, isReverse);
        }

        private void ShowCelebreties()
        {
            // The half-second delay lets the spinner show before items are spawned. A drag made
            // during the delay loads nothing, since the spinner is on.
            Observable.Timer(TimeSpan.FromSeconds(0.5)).ObserveOnMainThread().Subscribe(_ =>
            {
                // Example: with 25 members and 20 items already spawned, this takes members 21 to
                // 25.
                celebreties.Skip(itemsContainer.CountChildren<CelebrityInBundleItem>()).Take(10).ToList()
                .ForEach(celebrety =>
                    Instantiate(celebrityInBundleItemPrefab, itemsContainer).Init(celebrety));

                spinner.SetActive(false);
                // The load-more label shows only while some members are still unspawned. The label
                // is then moved below the newest items.
                scrollLabel.gameObject.SetActive(celebreties.Any() && itemsContainer.CountChildren<CelebrityInBundleItem>() < celebreties.Count);
                scrollLabel.rectTransform.SetAsLastSibling();
            });
        }

        public void Close()
        {
            ChangeState(ScreenStates.Hidden);
        }

        public void MatchAll()
        {
            // Only members that have been scrolled into view are passed. Members not yet loaded
            // are left out.
            MakeMatchingWithAllBundle(bundle.BundleModel, itemsContainer.GetComponentsInChildren<CelebrityInBundleItem>().Select(x => x.CurrentProfile).ToList());
        }
    }
}
