using Assets.Scripts.Common.Messages;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils.Enums;
using UniRx;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The bottom tab bar. A tab click highlights the tab and publishes DownbarTabClickedMessage.
    /// </summary>
    public class Downbar : BaseScreen
    {
        public void OnTab_Click(int index)
        {
            var tabs = GetComponentsInChildren<Toggle>(true);
            for (var i = 0; i < tabs.Length; i++)
            {
                tabs[i].isOn = i == index;
            }
            MessageBroker.Default.Publish(new DownbarTabClickedMessage((DownbarTabs)index));
        }
    }
}
