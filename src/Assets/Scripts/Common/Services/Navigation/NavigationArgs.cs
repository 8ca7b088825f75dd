using System;

namespace Assets.Scripts.Common.Services.Navigation
{
    /// <summary>
    /// One navigation request. AddToHistory false keeps the target off the back stack; IsReverse
    /// plays the reverse transition.
    /// </summary>
    public class NavigationArgs
    {
        public Type ScreenType { get; private set; }
        public bool AddToHistory { get; private set; }
        public bool IsReverse { get; private set; }

        public NavigationArgs(Type screenType, bool addToHistory, bool isReverse)
        {
            ScreenType = screenType;
            AddToHistory = addToHistory;
            IsReverse = isReverse;
        }
    }
}
