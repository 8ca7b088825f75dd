/*
 * A ScrollRect that calls an optional OnDragEndHandler after the base end-of-drag handling. A null
 * handler is skipped.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils {
    public class CustomScrollRect : ScrollRect {
        public Action OnDragEndHandler { get; set; }
        
        public override void OnEndDrag(PointerEventData data)
        {
            base.OnEndDrag(data);
            OnDragEndHandler?.Invoke();
        }
    }
}
