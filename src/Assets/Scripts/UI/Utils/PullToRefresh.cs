using System;
using UnityEngine;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// On a CustomScrollRect: a drag that ends pulled past the bottom asks for more once, until the
    /// refresh completes.
    /// </summary>
    [RequireComponent(typeof(CustomScrollRect))]
    public class PullToRefresh : MonoBehaviour
    {
        public Action OnPulledUp { get; set; }

        private bool isRefreshing;

        private void Awake()
        {
            var scroll = GetComponent<CustomScrollRect>();
            scroll.OnDragEndHandler += () =>
            {
                if (isRefreshing || scroll.verticalNormalizedPosition >= -0.01f)
                {
                    return;
                }
                isRefreshing = true;
                OnPulledUp?.Invoke();
            };
        }

        public void OnRefreshComplete()
        {
            isRefreshing = false;
        }
    }
}
