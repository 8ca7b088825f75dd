using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// Recognises a horizontal swipe on a list row.
    /// </summary>
    public class TouchGesture : MonoBehaviour
    {
        public UnityEvent onLeftSwipe = new UnityEvent();
        public UnityEvent onRightSwipe = new UnityEvent();
    }
}
