/*
 * Lets the user pick a calendar date from three scrolling columns of day, month and year items,
 * with the current pick of each column held in the fields below. When a drag ends, the column
 * snaps to an item and stores it as its pick. Each pick then runs ValidatePickedDate, which hides
 * days the month lacks, pulls the day back into range, resets a future date to now and raises
 * OnValueChanged. SetValues moves every column to a given date and ends with the same check.
 * Initialize must run first, because it builds the item lists that SetValues searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils.Datepicker
{
    public class Datepicker : BasePicker
    {
        [SerializeField] private Transform daysContainer;
        [SerializeField] private Transform monthsContainer;
        [SerializeField] private Transform yearsContainer;
        [SerializeField] private CustomScrollRect daysScroll;
        [SerializeField] private CustomScrollRect monthsScroll;
        [SerializeField] private CustomScrollRect yearsScroll;

        private List<PickerItem> dayItems;
        private List<PickerItem> monthItems;
        private List<PickerItem> yearItems;
        private PickerItem day;
        private PickerItem month;
        private PickerItem year;

        public override void Initialize(bool isCollapsable = true)
        {
            yearItems = FillNumericPickerItems(yearsContainer, AppStrings.GetYears(), TextAnchor.MiddleCenter);
            monthItems = FillTextPickerItems(monthsContainer, AppStrings.GetMonthsNames(), TextAnchor.MiddleCenter);
            dayItems = FillNumericPickerItems(daysContainer, AppStrings.GetDays(), TextAnchor.MiddleCenter);

            // After a drag, the column snaps and the callback collapses against the previous pick
            // before replacing it. The month and year handlers below work the same way.
            daysScroll.OnDragEndHandler = () => SnapAfterDragEnd(dayItems, daysScroll, item =>
            {
                CollapseInSelectedSame(day, item);
                day = item;
            });

            monthsScroll.OnDragEndHandler = () => SnapAfterDragEnd(monthItems, monthsScroll, item =>
            {
                CollapseInSelectedSame(month, item);
                month = item;
            });

            yearsScroll.OnDragEndHandler = () => SnapAfterDragEnd(yearItems, yearsScroll, item =>
            {
                CollapseInSelectedSame(year, item);
                year = item;
            });

            // Every picked item triggers the day-range and future-date checks.
            OnItemPicked += ValidatePickedDate;

            // Starts on today's date. This needs the lists filled above, because SetValues looks
            // items up in them.
            SetValues(System.DateTime.Now);
            base.Initialize(isCollapsable);
        }

        /// <summary>
        /// Hides days that doesn't suit to selected month and year, then move selection to the nearest available. 
        /// </summary>
        private void ValidatePickedDate()
        {
            // These are the months with 30 days. For example, day 31 with month 4 hides item 31
            // and moves the pick to the last visible day, 30. The clamp has to happen before
            // PickedDate is read, because DateTime throws for a day past the month's end.
            if (month.Value == 4 || month.Value == 6 || month.Value == 9 || month.Value == 11)
            {
                dayItems.ForEach(i => i.gameObject.SetActive(i.Value <= 30));
                if (day.Value > 30)
                {
                    day = dayItems.Last(i => i.gameObject.activeInHierarchy);
                }
            }
            else if (month.Value == 2)
            {
                // This reads the current year pick, so changing only the year also rechecks
                // February.
                var lastDay = DateTime.IsLeapYear(year.Value) ? 29 : 28;
                dayItems.ForEach(i => i.gameObject.SetActive(i.Value <= lastDay));
                if (day.Value > lastDay)
                {
                    day = dayItems.Last(i => i.gameObject.activeInHierarchy);
                }
            }
            else
            {
                // The remaining months have 31 days, so every day item is shown again.
                dayItems.ForEach(item => item.gameObject.SetActive(true));
            }


            // Scroll positions are recomputed from the number of visible days, so that snapping
            // matches the shortened list.
            for (int i = 0; i < dayItems.Count; i++)
            {
                var active = dayItems.Count(x => x.gameObject.activeInHierarchy);
                dayItems[i].PositionInScroll = CalculatePositionInScroll(active, i);
            }

            // A future pick falls back to now. SetValues calls this method again, so
            // OnValueChanged is raised in that nested call as well as below.
            if (PickedDate > DateTime.Now)
            {
                SetValues(System.DateTime.Now);
            }

            OnValueChanged?.Invoke();
        }

        public override void SetValues(DateTime dt)
        {
            // Only columns whose value differs are looked up and snapped. On the first call all
            // picks are null, so all three are set. First throws if the date's value has no item,
            // for example a year outside AppStrings.GetYears.
            if (day == null || day.Value != dt.Day)
            {
                day = dayItems.First(x => x.Value == dt.Day);
                SnapToConcreteItemImmediatly(day, daysScroll);
            }
            if (month == null || month.Value != dt.Month)
            {
                month = monthItems.First(x => x.Value == dt.Month);
                SnapToConcreteItemImmediatly(month, monthsScroll);
            }
            if (year == null || year.Value != dt.Year)
            {
                year = yearItems.First(x => x.Value == dt.Year);
                SnapToConcreteItemImmediatly(year, yearsScroll);
            }

            ValidatePickedDate();
        }

        /// <summary>
        /// Day of month currently picked.
        /// </summary>
        public PickerItem PickedDay => day;

        /// <summary>
        /// Month currently picked.
        /// </summary>
        public PickerItem PickedMonth => month;

        /// <summary>
        /// Year currently picked.
        /// </summary>
        public PickerItem PickedYear => year;

        /// <summary>
        /// Date currently picked by this picker.
        /// </summary>
        public DateTime PickedDate => new System.DateTime(year.Value, month.Value, day.Value);
    }
}
