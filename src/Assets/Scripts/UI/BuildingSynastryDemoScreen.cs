/*
 * Draws the couple's synastry chart on the natal map and starts its animation 100 ms later. After
 * 10 seconds it passes the same matching to ShowNextScreen. Both timers call back on Unity's main
 * thread, and ShowNextScreen must be set before the second one fires.
 */
using System;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI
{
    public class BuildingSynastryDemoScreen : BaseScreen
    {
        [SerializeField]
        private NatalMap natalMap;

        public Action<MatchingWithUserModel> ShowNextScreen { get; set; }

        public void Init(MatchingWithUserModel matching)
        {
            natalMap.DrawCoupleMap(matching.Synastry);

            Observable
                .Timer(TimeSpan.FromMilliseconds(100))
                .ObserveOnMainThread()
                .Subscribe(_ => { natalMap.AnimateMap(); }
                );

            Observable
                .Timer(TimeSpan.FromSeconds(10))
                .ObserveOnMainThread()
                .Subscribe(_ => ShowNextScreen(matching));
        }
    }
}
