/*
 * Pairs a screen with a Direction for navigation history; only the screen is set, so Direction
 * keeps its default value.
 */
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils.Enums;

namespace Assets.Scripts.UI.Utils
{
    public class ScreenHistoryItem
    {
        public BaseScreen Screen { get; private set; }
        public Direction Direction { get; private set; }

        public ScreenHistoryItem(BaseScreen screen)
        {
            Screen = screen;
        }
    }
}
