/*
 * Builds one CelebrityInCalculation row per matching, each given a later delay, and then hands the
 * bundle and its matchings to ShowMatchedCelebsListScreen. Init carries the whole flow: it stores
 * the data that ShowResults later passes on, and schedules that call.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils.Extensions;
using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Shows each celebrity of a bundle being matched, one after another, then hands the results on.
    /// </summary>
    public class CelebsMatchingCalculationScreen : BaseScreen
    {
        [SerializeField] private RectTransform container;
        [SerializeField] private CelebrityInCalculation celebrityPrefab;
        /// <summary>
        /// The step between rows; the final hand-off waits one step past the last row.
        /// </summary>
        [SerializeField] private float delayPerCelebrity = 0.5f;

        /// <summary>
        /// If this is left null, the results are not passed anywhere.
        /// </summary>
        public Action<CelebretiesBundleModel, List<MatchingWithCelebretyModel>> ShowMatchedCelebsListScreen { get; set; }

        private CelebretiesBundleModel bundle;
        private List<MatchingWithCelebretyModel> matchings;

        public void Init(CelebretiesBundleModel bundle, List<MatchingWithCelebretyModel> matchings)
        {
            this.bundle = bundle;
            this.matchings = matchings;
            container.RemoveChildren();

            for (var i = 0; i < matchings.Count; i++)
            {
                // Row i waits delayPerCelebrity * (i + 1), so three rows get 0.5, 1.0 and 1.5 s
                // and the hand-off gets 2.0 s. An empty list still hands off, after 0.5 s.
                Instantiate(celebrityPrefab, container).Init(matchings[i], delayPerCelebrity * (i + 1));
            }

            // The next screen follows once the last score is shown.
            this.InvokeAction(ShowResults, delayPerCelebrity * (matchings.Count + 1));
        }

        private void ShowResults()
        {
            ShowMatchedCelebsListScreen?.Invoke(bundle, matchings);
        }
    }
}
