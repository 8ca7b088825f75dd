using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// Tells a short tap (onClick) from a press held down (onLongPress).
    /// </summary>
    public class LongPressHandler : MonoBehaviour
    {
        public UnityEvent onLongPress = new UnityEvent();
        public UnityEvent onClick = new UnityEvent();
    }
}
