using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// Tells a short tap (onClick) from a press held for holdTime seconds (onLongPress, raised while
    /// still held).
    /// </summary>
    public class LongPressHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private float holdTime = 0.5f;

        public UnityEvent onLongPress = new UnityEvent();
        public UnityEvent onClick = new UnityEvent();

        private bool isPressed;
        private bool isLongPressRaised;
        private float pressTime;

        public void OnPointerDown(PointerEventData eventData)
        {
            isPressed = true;
            isLongPressRaised = false;
            pressTime = Time.time;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (isPressed && !isLongPressRaised)
            {
                onClick.Invoke();
            }
            isPressed = false;
        }

        private void Update()
        {
            if (isPressed && !isLongPressRaised && Time.time - pressTime >= holdTime)
            {
                isLongPressRaised = true;
                onLongPress.Invoke();
            }
        }
    }
}
