using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Enums;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.Common.Services.Navigation
{
    /// <summary>
    /// Shows one screen at a time. Screens announce themselves with RegisterScreenMessage; GoTo shows
    /// the target and hides the current one, which goes on the back stack unless the request says
    /// otherwise.
    /// </summary>
    public class Navigator : MonoBehaviour
    {
        public static Navigator Instance { get; private set; }

        private readonly Dictionary<Type, BaseScreen> screens = new Dictionary<Type, BaseScreen>();
        private readonly Stack<ScreenHistoryItem> history = new Stack<ScreenHistoryItem>();

        public BaseScreen CurrentScreen { get; private set; }
        public bool IsHistoryEmpty => history.Count == 0;

        private void Awake()
        {
            Instance = this;
            MessageBroker.Default.Receive<RegisterScreenMessage>().Subscribe(m => screens[m.Payload.GetType()] = m.Payload);
            MessageBroker.Default.Receive<ShowScreenMessage>().Subscribe(m => GoTo(m.Payload));
            MessageBroker.Default.Receive<GoBackMessage>().Subscribe(_ => GoBack());
            MessageBroker.Default.Receive<ClearHistoryMessage>().Subscribe(_ => ClearHistory());
            MessageBroker.Default.Receive<PushScreenToHistoryMessage>().Subscribe(m => AddToHistory(m.Payload));
        }

        public void GoTo(NavigationArgs args)
        {
            var target = Find(args.ScreenType);
            if (target == null)
            {
                return;
            }

            // The screen left goes on the back stack unless the request says otherwise; going to
            // the screen already shown enters it again, with no history entry.
            if (CurrentScreen != null && args.AddToHistory && target != CurrentScreen)
            {
                history.Push(new ScreenHistoryItem(CurrentScreen));
            }
            Show(target, args.IsReverse);
        }

        /// <summary>
        /// Returns to the last screen on the back stack; with an empty stack nothing happens.
        /// </summary>
        public void GoBack()
        {
            if (IsHistoryEmpty)
            {
                return;
            }

            Show(history.Pop().Screen, true);
        }

        public Navigator ClearHistory()
        {
            history.Clear();
            return this;
        }

        public void AddToHistory(Type screenType)
        {
            var screen = Find(screenType);
            if (screen != null)
            {
                history.Push(new ScreenHistoryItem(screen));
            }
        }

        private BaseScreen Find(Type screenType)
        {
            BaseScreen screen;
            return screens.TryGetValue(screenType, out screen) && screen != null ? screen : null;
        }

        private void Show(BaseScreen target, bool isReverse)
        {
            var previous = CurrentScreen;
            CurrentScreen = target;
            // Written before the screen shows, so a screen may clear it (the sign-up screen does).
            PlayerPrefs.SetString(AppStrings.LAST_SCREEN_KEY, target.name);
            if (previous != null && previous != target)
            {
                previous.ChangeState(ScreenStates.Hidden, isReverse);
            }
            target.ChangeState(ScreenStates.Visible, isReverse);

            MessageBroker.Default.Publish(new CurrentScreenMessage(target.GetType()));
            // OnNavigationComplete is protected, so it is reached by name.
            target.SendMessage("OnNavigationComplete");
        }
    }
}
