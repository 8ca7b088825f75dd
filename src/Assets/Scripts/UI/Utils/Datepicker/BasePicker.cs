using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.UI.Utils.Datepicker
{
    /// <summary>
    /// The wheel engine of the date and time pickers: it fills the wheels with PickerItems, snaps a
    /// wheel to the nearest item when a drag ends, and expands or collapses the panel.
    /// </summary>
    public abstract class BasePicker : MonoBehaviour
    {
        [SerializeField] private PickerItem pickerItemPrefab;
        [SerializeField] private RectTransform panel;
        [SerializeField] private float expandedHeight = 500;
        [SerializeField] private float collapsedHeight = 100;

        private bool isCollapsable;

        public Action OnValueChanged;
        protected Action OnItemPicked;

        public bool IsInitialized { get; private set; }
        public bool IsExpanded { get; private set; } = true;

        public virtual void Initialize(bool isCollapsable = true)
        {
            this.isCollapsable = isCollapsable;
            IsInitialized = true;
        }

        public abstract void SetValues(DateTime dt);

        public void Expand()
        {
            IsExpanded = true;
            panel.DOSizeDelta(new Vector2(panel.sizeDelta.x, expandedHeight), 0.3f);
        }

        public void Collapse()
        {
            IsExpanded = false;
            panel.DOSizeDelta(new Vector2(panel.sizeDelta.x, collapsedHeight), 0.3f);
        }

        protected List<PickerItem> FillNumericPickerItems(Transform container, int[] values, TextAnchor alignment) =>
            Fill(container, values.Select(v => new KeyValuePair<string, int>(v.ToString("00"), v)).ToList(), alignment);

        /// <summary>
        /// A text item's value is its place from 1, so months come out as their numbers.
        /// </summary>
        protected List<PickerItem> FillTextPickerItems(Transform container, string[] values, TextAnchor alignment) =>
            Fill(container, values.Select((v, i) => new KeyValuePair<string, int>(v, i + 1)).ToList(), alignment);

        private List<PickerItem> Fill(Transform container, List<KeyValuePair<string, int>> values, TextAnchor alignment)
        {
            var scroll = container.GetComponentInParent<CustomScrollRect>();
            var items = new List<PickerItem>();
            for (var i = 0; i < values.Count; i++)
            {
                var item = Instantiate(pickerItemPrefab, container);
                item.Init(values[i].Key, values[i].Value, CalculatePositionInScroll(values.Count, i), scroll, alignment);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// The first item sits at the top (1) and the last at the bottom (0).
        /// </summary>
        protected float CalculatePositionInScroll(int itemCount, int index) =>
            itemCount <= 1 ? 1 : 1 - (float)index / (itemCount - 1);

        protected void SnapAfterDragEnd(List<PickerItem> items, CustomScrollRect scroll, Action<PickerItem> onSnapped)
        {
            var position = scroll.verticalNormalizedPosition;
            var nearest = items.Where(i => i.gameObject.activeSelf)
                .OrderBy(i => Math.Abs(i.PositionInScroll - position)).First();
            scroll.StopMovement();
            scroll.verticalNormalizedPosition = nearest.PositionInScroll;
            onSnapped(nearest);
            OnItemPicked?.Invoke();
        }

        protected void CollapseInSelectedSame(PickerItem previous, PickerItem current)
        {
            if (isCollapsable && previous == current)
            {
                Collapse();
            }
        }

        protected void SnapToConcreteItemImmediatly(PickerItem item, CustomScrollRect scroll)
        {
            scroll.StopMovement();
            scroll.verticalNormalizedPosition = item.PositionInScroll;
        }
    }
}
