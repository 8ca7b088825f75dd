/*
 * Lets the user pick a time of day from three scrolling columns: hours, minutes and an AM/PM
 * choice. When a drag ends on any column, it snaps to an item and stores it as that column's pick.
 * SetValues moves all columns to a given time at once and then raises OnItemPicked. PickedTime
 * combines the three picks into a TimeSpan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils.Datepicker
{
    public class Timepicker : BasePicker
    {
        [SerializeField] private Transform hoursContainer;
        [SerializeField] private Transform minutesContainer;
        [SerializeField] private Transform amPmContainer;
        [SerializeField] private CustomScrollRect hourScroll;
        [SerializeField] private CustomScrollRect minutesScroll;
        [SerializeField] private CustomScrollRect amPmScroll;

        private List<PickerItem> hourItems;
        private List<PickerItem> minuteItems;
        private List<PickerItem> amPmItems;
        private PickerItem hour;
        private PickerItem minutes;
        private PickerItem amPm;

        public override void Initialize(bool isCollapsable = true)
        {
            hourItems = FillNumericPickerItems(hoursContainer, AppStrings.GetHours(), TextAnchor.MiddleCenter);
            minuteItems = FillNumericPickerItems(minutesContainer, AppStrings.GetMinutes(), TextAnchor.MiddleLeft);
            // Index 0 is AM and index 1 is PM. SetValues relies on this order when it indexes
            // amPmItems directly.
            amPmItems = FillTextPickerItems(amPmContainer, new [] { "AM", "PM" }, TextAnchor.MiddleCenter);

            // Snaps the column after a drag, collapses against the previous pick, then stores the
            // new item. The other two columns do the same.
            hourScroll.OnDragEndHandler = () => SnapAfterDragEnd(hourItems, hourScroll, item =>
            {
                CollapseInSelectedSame(hour, item);
                hour = item;
            });

            minutesScroll.OnDragEndHandler = () => SnapAfterDragEnd(minuteItems, minutesScroll, item =>
            {
                CollapseInSelectedSame(minutes, item);
                minutes = item;
            });

            amPmScroll.OnDragEndHandler = () => SnapAfterDragEnd(amPmItems, amPmScroll, item =>
            {
                CollapseInSelectedSame(amPm, item);
                amPm = item;
            });

            // Invoke is bound to the OnValueChanged delegate as it stands at this moment. Handlers
            // added to OnValueChanged later are not reached through OnItemPicked, and nothing is
            // wired if it is still null.
            if (OnValueChanged != null)
            {
                OnItemPicked += this.OnValueChanged.Invoke;
            }
            SetValues(System.DateTime.Now);
            base.Initialize(isCollapsable);
        }

        public override void SetValues(DateTime dt)
        {
            // Hours before 12 stay as they are and map to the first item; 12 to 23 subtract 12 and
            // map to the second item, e.g. 15:40 becomes 3, 40, second item, and noon 0, PM.
            var amPmModifier = dt.Hour < 12 ? 0 : 1;
            // First throws if nothing matches, so the lists must contain the mapped hour and every
            // minute a DateTime can produce.
            hour = hourItems.First(x => x.Value == dt.Hour - (12 * amPmModifier));
            minutes = minuteItems.First(x => x.Value == dt.Minute);
            amPm = amPmItems[amPmModifier];

            // All three columns are snapped immediately, even when a value is unchanged.
            SnapToConcreteItemImmediatly(hour, hourScroll);
            SnapToConcreteItemImmediatly(minutes, minutesScroll);
            SnapToConcreteItemImmediatly(amPm, amPmScroll);

            // Notifies pick listeners, including OnValueChanged when Initialize wired it.
            OnItemPicked?.Invoke();
        }

        /// <summary>
        /// Hours currently picked.
        /// </summary>
        public PickerItem PickedHours => hour;

        /// <summary>
        /// Minutes currently picked.
        /// </summary>
        public PickerItem PickedMinutes => minutes;

        /// <summary>
        /// AM or PM value picked.
        /// </summary>
        public PickerItem PickedAmPm => amPm;

        /// <summary>
        /// Time currently picked by this picker.
        /// </summary>
        public TimeSpan PickedTime => new TimeSpan(hour.Value + (amPm.Value - 1) * 12, minutes.Value, 0);
    }
}
