using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// Recognises a horizontal swipe on a list row. A drag that starts mostly vertical belongs to
    /// the scroll view around the row, and is passed on to it.
    /// </summary>
    public class TouchGesture : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private float minSwipeDistance = 50;

        public UnityEvent onLeftSwipe = new UnityEvent();
        public UnityEvent onRightSwipe = new UnityEvent();

        private bool isHorizontal;
        /// <summary>The scroll view a vertical drag is passed on to, found once when it begins.</summary>
        private ScrollRect parentScroll;

        public void OnBeginDrag(PointerEventData eventData)
        {
            isHorizontal = Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y);
            parentScroll = isHorizontal ? null : ParentScroll();
            parentScroll?.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            parentScroll?.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!isHorizontal)
            {
                parentScroll?.OnEndDrag(eventData);
                return;
            }

            var distance = eventData.position.x - eventData.pressPosition.x;
            if (Mathf.Abs(distance) >= minSwipeDistance)
            {
                (distance < 0 ? onLeftSwipe : onRightSwipe).Invoke();
            }
        }

        private ScrollRect ParentScroll()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var scrolls = t.GetComponents<ScrollRect>();
                if (scrolls.Length > 0) return scrolls[0];
            }
            return null;
        }
    }
}
