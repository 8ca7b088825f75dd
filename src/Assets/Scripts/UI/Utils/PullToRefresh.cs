using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// On a scroll view: a drag that ends pulled past the bottom asks for more once, until the
    /// refresh completes.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class PullToRefresh : MonoBehaviour, IEndDragHandler
    {
        public Action OnPulledUp { get; set; }

        private bool isRefreshing;

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isRefreshing || GetComponent<ScrollRect>().verticalNormalizedPosition >= -0.01f)
            {
                return;
            }
            isRefreshing = true;
            OnPulledUp?.Invoke();
        }

        public void OnRefreshComplete()
        {
            isRefreshing = false;
        }
    }
}
